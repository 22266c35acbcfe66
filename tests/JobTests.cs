/*
 * Drives the app as a user would, through a fresh PhoneSession per test whose Run takes script
 * commands such as "tap X", "type Field text", "gps lat lon", "compass deg", "offline", "online"
 * and "wait N" and returns the screen as text lines. Assertions match those lines by prefix, for
 * example "label:", "page:", "alert: title / message [buttons]", "web:", "marker:", "route:" and
 * "camera:". Some tests also check what the session leaves behind: files in its Downloads folder,
 * the Tracks.db3 database there, or the locations kept in WebApi.Server.Locations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cydanor.Data;
using Cydanor.Droid.Services;
using Cydanor.Helpers;
using Cydanor.Model;
using Cydanor.Pages;
using Cydanor.Views;
using Xamarin.Forms;
using Xunit;

namespace Cydanor.Tests
{
    /// <summary>
    /// Each job of the app, used from the phone as a user would, against the web API stand-in.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Splits the screen on '\n' and counts the lines that contain text; three track rows, each
        /// showing a download icon, give 3 for "image: download.png".
        /// </summary>
        static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        /// <summary>
        /// Reads the non-public PositionChanged event field of the current geolocator by reflection
        /// and returns how many handlers its delegate holds, or 0 when the field is null because
        /// nobody is subscribed.
        /// </summary>
        static int PositionHandlers() => (typeof(Plugin.Geolocator.GeolocatorImplementation)
            .GetField("PositionChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Plugin.Geolocator.CrossGeolocator.Current) as System.Delegate)?.GetInvocationList().Length ?? 0;

        [Fact]
        public void StartShowsTheMainMenuFromTheLauncherActivity()
        {
            // Disposing the session at the end of the using block tears down whatever the session
            // set up for this test.
            using (var s = new PhoneSession())
            {
                var screen = s.Phone.Screen();

                var nav = Assert.IsType<NavigationPage>(s.Phone.Application.MainPage);
                Assert.IsType<MainPage>(nav.CurrentPage);
                Assert.IsType<FileManagerService>(App.FileManager);
                Assert.Equal(Path.Combine(s.Downloads, "a.kml"), App.FileManager.GetPath("http://host/files/a.kml"));
                foreach (var button in new[] { "Ride", "Alugueres", "Percursos", "Reparação", "Loja" })
                    Assert.Contains("image button: " + button + " (", screen);
                Assert.Contains("Número de emergência", screen);
                Assert.Contains("button: Pedir Ajuda", screen);
                // A fresh session is not signed in, so the sign-out button must be absent from the
                // menu.
                Assert.DoesNotContain("sign_out.png", screen);
                Assert.DoesNotContain("MISSING", screen);
            }
        }

        [Fact]
        public void GoingOfflineShowsTheNoInternetAlertOnTheCurrentPage()
        {
            using (var s = new PhoneSession())
            {
                // Loja opens a WebViewPage first, so the alert checked below is the one shown
                // while that page is current.
                var screen = s.Run("tap Loja", "offline");

                Assert.Contains("alert: Verifique a sua ligação à internet. / Verifique a ligação à internet. [Ok]", screen);
                Assert.Contains("page: WebViewPage", screen);
                // After the alert is dismissed and the connection comes back, no new alert may
                // appear.
                Assert.DoesNotContain("alert:", s.Run("tap Ok", "online"));
            }
        }

        [Fact]
        public void MenuButtonsOpenTheServersPageForTheirKey()
        {
            using (var s = new PhoneSession())
            {
                // Each menu button is paired with the server path it must open, for example
                // Percursos with "tours".
                foreach (var (button, key) in new[] { ("Alugueres", "alugueres"), ("Percursos", "tours"), ("Reparação", "oficina"), ("Loja", "loja") })
                {
                    var screen = s.Run("tap " + button);
                    // The trailing "\n" makes the check match the whole URL, so a longer path that
                    // merely starts with basePath + key would fail.
                    Assert.Contains("web: " + Helpers.WebApiHttpClient.basePath + key + "\n", screen);
                    // Everything after the first "web:" marker must also contain the key, ignoring
                    // case.
                    Assert.Contains(key, screen.Split("web:")[1], System.StringComparison.OrdinalIgnoreCase);
                    // "<<" must bring the app back to MainPage before the next button is tried.
                    Assert.Contains("page: MainPage", s.Run("tap <<"));
                }
            }
        }

        [Fact]
        public void EmergencyButtonOpensTheTelUri()
        {
            using (var s = new PhoneSession())
            {
                // The expected tel: URI is the button's text with its spaces removed.
                Assert.Contains("opened: tel:Númerodeemergência", s.Run("tap Número de emergência"));
            }
        }

        [Fact]
        public void AskForHelpSendsTheCurrentLocationBySmsAfterTheConfirmation()
        {
            using (var s = new PhoneSession())
            {
                // No GPS fix has been given yet, so confirming the help request must show the
                // error alert and send no SMS.
                var noFix = s.Run("tap Pedir Ajuda", "tap OK");
                Assert.Contains("alert: Erro / Ocorreu um erro. Tente mais tarde. [Ok]", noFix);
                Assert.DoesNotContain("sms", noFix);

                // Dismisses the error, then gives the GPS fix that the later SMS reports.
                s.Run("tap Ok", "gps 41.15 -8.61");
                // Cancelling the confirmation must send nothing, even though a fix is now
                // available.
                Assert.DoesNotContain("sms", s.Run("tap Pedir Ajuda", "tap Cancelar"));

                var screen = s.Run("tap Pedir Ajuda", "tap OK");

                Assert.Contains("sms to Númerodeemergência: ", screen);
                // The SMS body carries the fix given above, written with '.' as the decimal
                // separator.
                Assert.Contains("Latitude: 41.15 Longitude: -8.61", screen);
            }
        }

        [Fact]
        public void SignInChecksItsFieldsThenShowsTheTracksAndRemembersTheToken()
        {
            using (var s = new PhoneSession())
            {
                // Fields are checked in order: an empty email gives the username message before
                // the password is looked at.
                Assert.Contains("label: Introduza o seu username.", s.Run("tap Ride", "tap Iniciar sessão"));
                Assert.Contains("label: Introduza a sua password.", s.Run("type Email demo@cydanor.pt", "tap Iniciar sessão"));
                // A wrong password is refused by the login, and the refusal shows as the generic
                // sign-in error label.
                Assert.Contains("label: Ocorreu um erro ao entrar com os seus dados.", s.Run("type Password errada", "tap Iniciar sessão"));

                // "tap switch" turns on the remember option, and that is what lets the page
                // survive the Restart below.
                var screen = s.Run("type Password demo", "tap switch", "tap Iniciar sessão");
                Assert.Contains("page: TracksPage", screen);
                Assert.Contains("list: 3 rows", screen);

                s.Restart();
                // After the restart, Ride goes straight to the track list because the token was
                // kept.
                Assert.Contains("page: TracksPage", s.Run("tap Ride"));
            }
        }

        [Fact]
        public void WithoutTheRememberSwitchARestartAsksToSignInAgain()
        {
            using (var s = new PhoneSession())
            {
                Assert.Contains("page: TracksPage", s.SignIn());
                // Within one run the sign-in still holds, so going back and tapping Ride skips the
                // login.
                Assert.Contains("page: TracksPage", s.Run("tap <<", "tap Ride"));

                s.Restart();
                // Without the remember switch the token does not outlive a restart.
                Assert.Contains("page: LoginPage", s.Run("tap Ride"));
            }
        }

        [Fact]
        public void PasswordRecoveryChecksTheEmailAndAnswersKnownAndUnknownOnes()
        {
            using (var s = new PhoneSession())
            {
                s.Run("tap Ride", "tap Recuperar password");
                Assert.Contains("label: Introduza o seu email.", s.Run("tap Recuperar password"));
                // An address the server does not know gives the error label and leaves the user on
                // the recovery page.
                var screen = s.Run("type Email ninguem@example.pt", "tap Recuperar password");
                Assert.Contains("label: Ocorreu um erro ao tentar recuperar a sua password", screen);
                Assert.Contains("page: PasswordRecoverPage", screen);

                screen = s.Run("type Email demo@cydanor.pt", "tap Recuperar password");
                // A known address gives the success alert, and its Ok returns to the login page.
                Assert.Contains("alert: Sucesso / Introduza o seu email, e receberá a password por email. [Ok]", screen);
                Assert.Contains("page: LoginPage", s.Run("tap Ok"));
            }
        }

        [Fact]
        public void RegisterValidatesInFieldOrderAndReportsTheServersAnswer()
        {
            using (var s = new PhoneSession())
            {
                s.Run("tap Ride", "tap Novo utilizador");
                // An empty form fails first on the name, whose message is the one shown here.
                Assert.Contains("label: Introduza o email a que pertence o seu perfil.", s.Run("tap Registar"));
                Assert.Contains("label: Introduza o seu email.", s.Run("type Nome Ana", "tap Registar"));
                Assert.Contains("label: Introduza a sua password.", s.Run("type Email ana@example.pt", "tap Registar"));
                // With the repeated password still empty, the message stays "Introduza a sua
                // password."
                Assert.Contains("label: Introduza a sua password.", s.Run("type Password segredo", "tap Registar"));
                Assert.Contains("label: As passwords não coincidem", s.Run("type Repita a password outra", "tap Registar"));
                // Matching passwords move validation on to the terms switch, which is still off.
                Assert.Contains("label: Aceitar", s.Run("type Repita a password segredo", "tap Registar"));

                // With every field valid and the switch on, the server's success answer shows as
                // this alert.
                Assert.Contains("alert: Sucesso / Utilizador registado com sucesso. [Ok]", s.Run("tap switch", "tap Registar"));
                Assert.Contains("page: LoginPage", s.Run("tap Ok"));

                s.Run("tap Novo utilizador", "type Nome Ana", "type Email ana@example.pt", "type Password segredo",
                    "type Repita a password segredo", "tap switch");
                // The same email again is answered as a duplicate, and that answer becomes this
                // label.
                Assert.Contains("label: Já existe um utilizador registado com o mesmo email.", s.Run("tap Registar"));

                s.Server.Dispose();
                // Once the server is disposed the request itself fails, and the generic
                // registration error is shown.
                Assert.Contains("label: Ocorreu um erro ao tentar registar o utilizador", s.Run("tap Registar"));
            }
        }

        [Fact]
        public void TermsLinkOpensTheTermsPage()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.Run("tap Ride", "tap Novo utilizador", "tap Aceito os termos e condições");

                Assert.Contains("web: " + Helpers.WebApiHttpClient.basePath + "client/skins/app/termos-condicoes.php", screen);
                // The opened terms page must show this title text on screen.
                Assert.Contains("Termos e Condições", screen);
            }
        }

        [Fact]
        public void SignOutAfterTheConfirmationForgetsTheToken()
        {
            using (var s = new PhoneSession())
            {
                s.SignIn(remember: true);
                // Signing in with remember makes the main menu show the sign-out button.
                Assert.Contains("button: sign_out.png", s.Run("tap <<"));
                // Answering Não to the confirmation keeps the user signed in.
                Assert.Contains("button: sign_out.png", s.Run("tap sign_out.png", "tap Não"));

                Assert.DoesNotContain("sign_out.png", s.Run("tap sign_out.png", "tap Sim"));
                Assert.Contains("page: LoginPage", s.Run("tap Ride"));

                // Sign-out also clears the remembered token, so the menu stays signed out after a
                // restart.
                Assert.DoesNotContain("sign_out.png", s.Restart());
                Assert.Contains("page: LoginPage", s.Run("tap Ride"));
            }
        }

        [Fact]
        public void TrackListShowsTheServersTracksOnlineAndTheDownloadedOnesOffline()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.SignIn();
                Assert.Contains("label: RIBEIRA E FOZ DO DOURO", screen);
                // Distances are shown with a comma as the decimal separator, as in "7,5 km".
                Assert.Contains("label: 7,5 km", screen);
                Assert.Contains("label: 35 m", screen);
                Assert.Contains("label: Citadina", screen);
                Assert.Contains("label: Intermédio", screen);
                // Row images come through the imagegen path at 80x80.
                Assert.Contains("imagegen/client/files/gaia.png/80x80/2/80x80", screen);
                Assert.Equal(3, Count(screen, "image: download.png"));

                // Downloads RIBEIRA from its page and comes back to the list; "tap Ok" closes the
                // "download finished" alert before "<" leaves.
                screen = s.Run("tap RIBEIRA", "tap Download", "tap Sim", "tap Ok", "tap <");
                Assert.Contains("image: go.png", screen);
                // A downloaded row shows its image from the local Downloads folder instead of the
                // server URL.
                Assert.Contains(Path.Combine(s.Downloads, "ribeira-foz.png"), screen);

                screen = s.Run("offline", "tap Ok", "tap <<", "tap Ride");
                // Offline, the list holds only the one downloaded track, and tapping it still
                // opens its ride page.
                Assert.Contains("list: 1 rows", screen);
                Assert.Contains("label: RIBEIRA E FOZ DO DOURO", screen);
                Assert.Contains("page: RidePage", s.Run("tap RIBEIRA"));
            }
        }

        [Fact]
        public void TrackRowsShowEachLevelInItsColour()
        {
            // The session is not used by name; the cells are built while it is open.
            using (new PhoneSession())
            {
                // Each level name is paired with the colour its label must get; the unknown
                // "Outro" must fall back to DarkGray.
                foreach (var (nivel, colour) in new[] { ("Fácil", ColorFactory.Nivel_Facil), ("Intermédio", ColorFactory.Nivel_Intermedio),
                    ("Difícil", ColorFactory.Nivel_Dificil), ("Muito Difícil", ColorFactory.Nivel_MuitoDificil), ("Outro", ColorFactory.DarkGray) })
                {
                    var cell = new TrackCell { BindingContext = new Track { Nome = "Douro", Referencia = "T1", Nivel = nivel } };
                    // Single also fails the test if the level text appears in more or fewer than
                    // one label.
                    Assert.Equal(colour, Labels(cell.View).Single(l => l.Text == nivel).TextColor);
                }
            }
        }

        /// <summary>
        /// Flattens a view into its labels: a Layout&lt;View&gt; recurses into its children, a
        /// Label yields itself, and any other view yields nothing.
        /// </summary>
        static IEnumerable<Label> Labels(View view) => view is Layout<View> layout
            ? layout.Children.SelectMany(Labels)
            : view is Label label ? new[] { label } : Enumerable.Empty<Label>();

        [Fact]
        public void RidePageShowsTheTrackAndOffersMoreInfoOnlyWithDetailsOrInfos()
        {
            using (var s = new PhoneSession())
            {
                s.SignIn();
                var screen = s.Run("tap RIBEIRA");
                foreach (var text in new[] { "Citadina", "Passeio", "Fácil", "7,5 km", "Cais da Ribeira", "Farol da Foz" })
                    Assert.Contains("label: " + text, screen);
                Assert.Contains("button: Carregue para mais informção.", screen);
                Assert.Contains("button: Download", screen);

                // PARQUE must offer the more-info button as well.
                Assert.Contains("button: Carregue para mais informção.", s.Run("tap <", "tap PARQUE"));
                // SERRA's page must not offer it.
                Assert.DoesNotContain("Carregue para mais informção.", s.Run("tap <", "tap SERRA"));
            }
        }

        [Fact]
        public void MoreInfoPageShowsTheDetailsAndTheInfoList()
        {
            using (var s = new PhoneSession())
            {
                s.SignIn();
                var screen = s.Run("tap RIBEIRA", "tap Carregue para mais informção.");

                Assert.Contains("page: MoreInfoPage", screen);
                Assert.Contains("label: RIBEIRA E FOZ DO DOURO", screen);
                Assert.Contains("Percurso plano junto ao rio Douro", screen);
                // The info list of RIBEIRA must have two rows.
                Assert.Contains("list: 2 rows", screen);
                Assert.Contains("label: Partida no Cais da Ribeira", screen);
            }
        }

        [Fact]
        public void DownloadSavesTheImagesKmlAndTrackThenShowsTheMap()
        {
            using (var s = new PhoneSession())
            {
                s.SignIn();
                // Answering Não to the download question leaves the Download button in place.
                Assert.Contains("button: Download", s.Run("tap RIBEIRA", "tap Download", "tap Não"));

                Assert.Contains("alert: Aviso / O download do mapa acabou. [Ok]", s.Run("tap Download", "tap Sim"));
                var screen = s.Run("tap Ok");

                Assert.Contains("map:", screen);
                Assert.Contains("button: Iniciar Percurso", screen);
                foreach (var file in new[] { "ribeira-foz.kml", "ribeira-foz.png", "hl-ribeira.png", "hl-farol.png", "info-partida.png" })
                    Assert.True(File.Exists(Path.Combine(s.Downloads, file)), file);
                // The saved track must be CYD-001, stored together with its three highlights.
                Assert.Single(new TrackDB(Path.Combine(s.Downloads, "Tracks.db3")).GetItems(), t => t.Referencia == "CYD-001" && t.Highlights.Count == 3);
            }
        }

        [Fact]
        public void FailedKmlDownloadSaysSoAndSavesNothing()
        {
            using (var s = new PhoneSession())
            {
                s.SignIn();
                var screen = s.Run("tap SERRA", "tap Download", "tap Sim");
                // SERRA's download must fail with this alert.
                Assert.Contains("alert: Aviso / Falhou o download do trilho selecionado. [Ok]", screen);

                screen = s.Run("tap Ok");
                Assert.Contains("button: Download", screen);
                Assert.DoesNotContain("map:", screen);
                // After the failure neither gaia.kml nor track CYD-003 may exist locally.
                Assert.False(File.Exists(Path.Combine(s.Downloads, "gaia.kml")));
                Assert.False(new TrackDB(Path.Combine(s.Downloads, "Tracks.db3")).TrackExists("CYD-003"));
            }
        }

        [Fact]
        public void MapShowsTheKmlPinsAndRouteFittedToTheRouteOnce()
        {
            using (var s = new PhoneSession())
            {
                // Signs in, downloads RIBEIRA and opens its map, returning the screen that shows
                // it.
                var screen = s.DownloadRibeira();

                Assert.Contains("marker: Cais da Ribeira (41.1406, -8.613)", screen);
                Assert.Contains("marker: Ponte da Arrábida (41.1476, -8.64)", screen);
                Assert.Contains("marker: Farol da Foz (41.1496, -8.6759)", screen);
                Assert.Contains("route: 6 points from 41.1406, -8.613 to 41.1496, -8.6759", screen);
                // The camera centre is the middle of the marker extremes: (41.1406 + 41.1496) / 2
                // = 41.1451 and (-8.613 + -8.6759) / 2 = -8.64445.
                Assert.Contains("camera: 41.1451, -8.64445 zoom 12.3 bearing 0", screen);

                screen = s.Run("tap Carregue para mais informção.", "tap <<");
                // Coming back from the info page must not add markers or routes a second time:
                // still 3 markers and 1 route.
                Assert.Equal(3, Count(screen, "marker:"));
                Assert.Equal(1, Count(screen, "route:"));

                // This KML is indented with tabs, so its coordinates block ends in tabs.
                screen = s.Run("tap <", "tap PARQUE", "tap Download", "tap Sim", "tap Ok");
                Assert.Contains("route: 5 points from 41.166, -8.69 to 41.179, -8.689", screen);
                // The latitude is again the midpoint, (41.166 + 41.179) / 2 = 41.1725.
                Assert.Contains("camera: 41.1725, -8.684 zoom 13.9 bearing 0", screen);
            }
        }

        [Fact]
        public void RideTurnsTheMapWithTheCompassFollowsTheGpsAndSendsTheLocationEveryMinute()
        {
            using (var s = new PhoneSession())
            {
                s.DownloadRibeira();
                // Starting a ride first asks to share the location, and Sim accepts.
                Assert.Contains("alert: Aviso / A sua localização vai ser partilhada automaticamente", s.Run("tap Iniciar Percurso"));
                s.Run("tap Sim");

                // During the ride a GPS fix moves the camera onto that position at zoom 16.6.
                Assert.Contains("camera: 41.147, -8.62 zoom 16.6 bearing 0", s.Run("gps 41.147 -8.62"));
                var screen = s.Run("compass 90");
                Assert.Contains("camera: 41.147, -8.62 zoom 16.6 bearing 90", screen);
                // Turning the compass changes only the bearing; the route is still drawn once.
                Assert.Equal(1, Count(screen, "route:"));

                s.Run("wait 61");
                // Locations is filled from the server side, so it is read under its lock.
                lock (WebApi.Server.Locations)
                    Assert.Contains(WebApi.Server.Locations, l => l.Email == "demo@cydanor.pt" && l.Latitude == 41.147 && l.Longitude == -8.62);

                // Pausar puts the camera back on the fitted view of the route, and after that the
                // compass no longer turns it.
                Assert.Contains("camera: 41.1451, -8.64445 zoom 12.3 bearing 0", s.Run("tap Pausar"));
                Assert.Contains("bearing 0", s.Run("compass 180"));
                var sent = WebApi.Server.Locations.Count;
                s.Run("wait 61");
                // While paused, a further minute must post no new location.
                Assert.Equal(sent, WebApi.Server.Locations.Count);

                s.Run("tap Iniciar Percurso", "tap Não");
                // Declining a new start must not add a second position subscription: exactly one
                // handler remains.
                Assert.Equal(1, PositionHandlers());
                s.Run("tap Pausar", "tap <");
                // Pausing and leaving the page must leave no position handler subscribed.
                Assert.Equal(0, PositionHandlers());
            }
        }
    }
}
