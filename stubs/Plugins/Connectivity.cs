// Stand-in for Plugin.Connectivity (not served here): the phone sets the state through
// ConnectivityImplementation.SetConnected.
namespace Plugin.Connectivity.Abstractions
{
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : System.EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        /// <summary>Settable so that a fresh phone can start from a fresh state.</summary>
        public static IConnectivity Current { get; set; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected { get; private set; } = true;
        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public void SetConnected(bool connected)
        {
            if (connected == IsConnected)
                return;
            IsConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}
