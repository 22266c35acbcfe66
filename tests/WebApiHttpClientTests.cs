using System.Linq;
using System.Threading.Tasks;
using Cydanor.Helpers;
using Xunit;

namespace Cydanor.Tests
{
    public class WebApiHttpClientTests
    {
        [Fact]
        public async Task RegisterLoginAndRecoverFollowTheServersUsers()
        {
            using (new TestServer())
            {
                // RegisterUser returns 1 for a new email and 2 when that email is already
                // registered, even with a different password.
                Assert.Equal(1, await WebApiHttpClient.RegisterUser("Ana", "ana@example.pt", "segredo"));
                Assert.Equal(2, await WebApiHttpClient.RegisterUser("Ana", "ana@example.pt", "outro"));

                // Login gives a non-empty token for the right password and null for a wrong one;
                // Recover is true only for a registered email.
                Assert.False(string.IsNullOrEmpty(await WebApiHttpClient.Login("ana@example.pt", "segredo")));
                Assert.Null(await WebApiHttpClient.Login("ana@example.pt", "errada"));

                Assert.True(await WebApiHttpClient.Recover("ana@example.pt"));
                Assert.False(await WebApiHttpClient.Recover("ninguem@example.pt"));
            }
        }

        [Fact]
        public async Task TrackListParsesWithHighlightsAndInfos()
        {
            using (new TestServer())
            {
                App.TOKEN_USER = await WebApiHttpClient.Login(WebApi.Server.SeedEmail, WebApi.Server.SeedPassword);
                var tracks = await WebApiHttpClient.GetTracks();

                // The seeded server offers three tracks, and the first must carry a reference, a
                // distance, highlights and infos.
                Assert.Equal(3, tracks.Count);
                var first = tracks.First();
                Assert.False(string.IsNullOrEmpty(first.Referencia));
                Assert.False(string.IsNullOrEmpty(first.Distancia));
                Assert.NotEmpty(first.Highlights);
                Assert.NotEmpty(first.Infos);
            }
        }

        [Fact]
        public async Task CallsToAServerThatIsNotRunningReturnTheirFailureValue()
        {
            // Starting and disposing a server at once leaves basePath aimed at a loopback port
            // where nothing listens.
            using (new TestServer())
            {
            }

            // With nothing listening, each call returns its failure value instead of throwing:
            // null, false, a code other than 1, and an empty list.
            Assert.Null(await WebApiHttpClient.Login(WebApi.Server.SeedEmail, WebApi.Server.SeedPassword));
            Assert.False(await WebApiHttpClient.Recover(WebApi.Server.SeedEmail));
            Assert.NotEqual(1, await WebApiHttpClient.RegisterUser("Ana", "ana@example.pt", "segredo"));
            Assert.Empty(await WebApiHttpClient.GetTracks());
        }
    }
}
