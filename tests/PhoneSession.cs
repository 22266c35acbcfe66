using System;
using System.IO;

namespace Cydanor.Tests
{
    /// <summary>
    /// The web API stand-in and the phone, with the app started from its launcher activity on a
    /// fresh storage folder.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public readonly TestServer Server = new TestServer();
        public readonly string Storage = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid());
        public global::Phone.Phone Phone;

        public PhoneSession()
        {
            Phone = global::Phone.Phone.Start(Storage);
        }

        public string Downloads => Path.Combine(Storage, "external", "Download");

        /// <summary>
        /// Runs the commands in turn and returns the last screen.
        /// </summary>
        public string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = Phone.Run(command);
            return screen;
        }

        public string Restart()
        {
            Phone = global::Phone.Phone.Start(Storage);
            return Phone.Screen();
        }

        public string SignIn(bool remember = false)
        {
            Run("tap Ride", "type Email demo@cydanor.pt", "type Password demo");
            if (remember)
                Run("tap switch");
            return Run("tap Iniciar sessão");
        }

        /// <summary>
        /// Signs in, opens the Ribeira track and downloads it.
        /// </summary>
        public string DownloadRibeira()
        {
            SignIn();
            return Run("tap RIBEIRA", "tap Download", "tap Sim", "tap Ok");
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
        }
    }
}
