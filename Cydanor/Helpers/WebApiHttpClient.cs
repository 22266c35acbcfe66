using Cydanor.Model;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cydanor.Helpers
{
    /// <summary>
    /// Calls to the app's server: form posts under api/, answers as plain text or JSON. A call
    /// that the server refuses, or that cannot reach it, returns its failure value (null, false,
    /// 0 or an empty list) instead of throwing.
    /// </summary>
    public static class WebApiHttpClient
    {
        /// <summary>
        /// The stand-in server's address (stubs/WebApi); the real server's is not known. Tests set
        /// it to their own server.
        /// </summary>
        public static string basePath = "http://localhost:5080/";

        /// <summary>
        /// Where the KML files are. A property, so it follows basePath.
        /// </summary>
        public static string baseFiles => basePath + "client/files/";

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// The session token, or null for a wrong email or password.
        /// </summary>
        public static async Task<string> Login(string email, string password)
        {
            var token = await Post("api/login", ("email", email), ("password", password));
            return string.IsNullOrEmpty(token) ? null : token;
        }

        /// <summary>
        /// True when the server knows the email and sends it the recovery mail.
        /// </summary>
        public static async Task<bool> Recover(string email)
        {
            return await Post("api/recover", ("email", email)) != null;
        }

        /// <summary>
        /// 1 registered, 2 the email is already registered, any other value an error.
        /// </summary>
        public static async Task<int> RegisterUser(string nome, string email, string password)
        {
            var answer = await Post("api/register", ("nome", nome), ("email", email), ("password", password));
            return int.TryParse(answer, out var result) ? result : 0;
        }

        /// <summary>
        /// Sends the position for the signed-in user (App.TOKEN_USER).
        /// </summary>
        public static async Task<bool> SendLocation(Position position)
        {
            if (position == null)
            {
                return false;
            }

            return await Post("api/location", ("token", App.TOKEN_USER),
                ("latitude", position.Latitude.ToString(CultureInfo.InvariantCulture)),
                ("longitude", position.Longitude.ToString(CultureInfo.InvariantCulture))) != null;
        }

        /// <summary>
        /// The tracks of the signed-in user (App.TOKEN_USER); an empty list on any failure.
        /// </summary>
        public static async Task<List<Track>> GetTracks()
        {
            try
            {
                var url = basePath + "api/tracks?token=" + Uri.EscapeDataString(App.TOKEN_USER ?? "");
                using (var response = await client.GetAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return new List<Track>();
                    }
                    var json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<Track>>(json) ?? new List<Track>();
                }
            }
            catch (Exception)
            {
                return new List<Track>();
            }
        }

        /// <summary>
        /// Posts the fields as a form; the answer's text on success, null otherwise.
        /// </summary>
        static async Task<string> Post(string path, params (string Name, string Value)[] fields)
        {
            try
            {
                var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value ?? "")));
                using (var response = await client.PostAsync(basePath + path, form))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
