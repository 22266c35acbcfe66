/*
 * Keeps the session token in Application.Current.Properties, so a current Application must exist
 * before either accessor runs.
 */
using Xamarin.Forms;

namespace Cydanor.Helpers
{
    /// <summary>
    /// Values kept across restarts in the application's properties.
    /// </summary>
    public static class Settings
    {
        const string TokenKey = "Token";

        public static string Token
        {
            get
            {
                // A missing key gives an empty string, while a stored null or a non-string value
                // gives null.
                return Application.Current.Properties.TryGetValue(TokenKey, out var token) ? token as string : "";
            }
            set
            {
                Application.Current.Properties[TokenKey] = value;
                Application.Current.SavePropertiesAsync();
            }
        }
    }
}
