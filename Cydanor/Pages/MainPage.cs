/*
 * Shows the home menu: a large ride tile, a two-by-two grid of section tiles that each open a web
 * page, and a bottom strip with an emergency call button, an SMS help request and sign-out. Ride
 * and sign-out both depend on App.TOKEN_USER. A missing token sends Ride to LoginPage instead of
 * TracksPage and hides sign-out. OnAppearing re-checks the token each time the page shows, so
 * coming back from a successful login reveals sign-out.
 */
using System;
using System.Threading.Tasks;
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using Plugin.Geolocator;
using Plugin.Messaging;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    public class MainPage : _GenericPage
    {
        Button btn_SignOut;
        /// <summary>
        /// Each pair is a tile caption and a key; the key builds the image names and is passed to
        /// WebViewPage, so "tours" gives bg_tours.jpg, icon_tours.png and WebViewPage("tours").
        /// </summary>
        static readonly Tuple<string, string>[] buttons = new[]
        {
            new Tuple<string, string>(AppResources.Alugueres, "alugueres"),
            new Tuple<string, string>(AppResources.Tours, "tours"),
            new Tuple<string, string>(AppResources.Oficina, "oficina"),
            new Tuple<string, string>(AppResources.Loja, "loja"),
        };
        static readonly int N_COLUMNS = 2;

        protected override bool HasHeader => true;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Dereferences btn_SignOut, which only GetLayout assigns, so GetLayout must have run
            // before the page appears.
            UpdateBtnSignOut();
        }

        public override Layout GetLayout()
        {
            
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };

            // rows
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }); // first button
            // One star row per full pair of tiles: integer division 4 / 2 gives two rows, numbered
            // 1 and 2.
            for (int i = 0; i < buttons.Length / N_COLUMNS; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Row 3 sizes to the emergency strip's content; the strip is placed there by a
            // hard-coded row index that lines up only while there are four tiles.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); // last
            // columns
            for (int i = 0; i < N_COLUMNS; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // ride
            var btn_ride = new ImageIconButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = AppResources.Ride, 
                Overlay = ColorFactory.MainRed,
                Background = "bg_ride.jpg", 
                Icon = "icon_ride.png"
            };
            btn_ride.Clicked += async (s, e) => await Ride();

            // Spans every column and row 0, the double-height first row.
            grid.Children.Add(btn_ride, 0, N_COLUMNS, 0, 1);

            // emergencia
            var btnEmergencia = new CustomRenderer.CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.TextoEmergencia + " " + AppResources.NumeroEmergencia,
                BackgroundColor = ColorFactory.MainRed,
                TextColor = ColorFactory.White
            };
            // A tel: URI cannot hold spaces, so they are removed; the same cleaned number is the
            // SMS recipient below.
            btnEmergencia.Clicked += (s, e) => Xamarin.Forms.Device.OpenUri(new Uri("tel:" + AppResources.NumeroEmergencia.Replace(" ", "")));
            // Pedir ajuda
            var btnPedirAjudaMecanica = new CustomRenderer.CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.SendSMSBtn, //It enables you to send your location for mechanical support with SMS
                BackgroundColor = ColorFactory.MainRed,
                TextColor = ColorFactory.White
            };
            // Gerar sms de pedido de auxilio com localizaçao
            btnPedirAjudaMecanica.Clicked += async (s, e) =>
              {
                  // When SMS sending is unavailable or geolocation is unavailable or switched off,
                  // the click does nothing and shows no message.
                  var msg = CrossMessaging.Current.SmsMessenger;
                  var location = CrossGeolocator.Current;

                  // Se é possivel enviar sms e está ativa a localizacao no dispositivo
                  if (msg.CanSendSms && location.IsGeolocationAvailable && location.IsGeolocationEnabled)
                  {
                      // confirmar condições do serviço
                      if (await this.DisplayAlert(AppResources.Aviso, "EXCLUSIVO AO SERVIÇO TOURS & RENTALS. Envio de localização para assistência mecânica / pedido de auxílio.Sujeito a confirmação e aos termos e condições Cydanor.", "OK", AppResources.Cancel))
                      {
                          // Send sms with current location
                          try
                          {

                              // IsBusy is cleared on the normal path and in the catch, so the busy
                              // indicator ends whether or not a position arrives.
                              ViewModel.IsBusy = true;

                              // Waits up to 20 seconds; a timeout or failure throws and is handled
                              // by the catch, which sends no SMS and tells the user.
                              var position = await location.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);

                              // A null position skips the SMS without telling the user.
                              if (position != null)
                              {
                                  // Latitude and Longitude are converted with ToString() under the
                                  // device's current culture, so the decimal separator follows its
                                  // locale.
                                  var bodySMS = "Situação de assistência mecânica - pedido de auxílio. / Rental assistance - aid request. My location:\n"
                                          + "Latitude: " + position.Latitude.ToString() + " "
                                          + "\nLongitude: " + position.Longitude.ToString();

                                  msg.SendSms(AppResources.NumeroEmergencia.Replace(" ", ""), bodySMS);
                              }

                              ViewModel.IsBusy = false;
                          }
                          catch (Exception)
                          {
                              ViewModel.IsBusy = false;
                              await this.DisplayAlert(AppResources.Erro, AppResources.OcorreuErro, AppResources.OK);
                          }
                      }
                  }
              };
            // sign out
            btn_SignOut = new CustomRenderer.CustomButton
            {
                HorizontalOptions = LayoutOptions.End,
                Image = "sign_out.png",
                WidthRequest = 50
            };
            btn_SignOut.Clicked += async (s, e) =>
            {
                // DisplayAlert returns true only for the accept button, here AppResources.Sim.
                if (await this.DisplayAlert(AppResources.Aviso, AppResources.ConfirmaLogout, AppResources.Sim, AppResources.Nao))
                {
                    // Clears the persisted token and copies Settings.Token back into
                    // App.TOKEN_USER, then re-evaluates the button at once, since OnAppearing does
                    // not run again while the page stays shown.
                    Settings.Token = "";
                    App.TOKEN_USER = Settings.Token;
                    UpdateBtnSignOut();
                }
            };


            var emg_container = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = { btnEmergencia, btnPedirAjudaMecanica, btn_SignOut }
            };
            // Arguments are left, right, top, bottom: columns 0 to 2 and row 3 only, spanning the
            // full width below the tiles.
            grid.Children.Add(emg_container, 0, N_COLUMNS, 3, 4);

            // others
            int row = 1, col = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                var btn = new ImageIconButton
                {
                    HorizontalOptions = LayoutOptions.End,
                    Text = buttons[i].Item1,
                    Overlay = ColorFactory.MainRed,
                    Background = "bg_" + buttons[i].Item2 + ".jpg",
                    Icon = "icon_" + buttons[i].Item2 + ".png"
                };
                // A C# for loop shares one i, so capturing it directly would make every handler
                // see 4 after the loop and index past the array; the copy gives each tile its own
                // index.
                int i_copy = i;
                btn.Clicked += async (s, e) => await this.Navigation.PushAsync(new WebViewPage(buttons[i_copy].Item2));
                // Traced: i=0 lands at column 0 row 1, i=1 at column 1 row 1, i=2 at column 0 row
                // 2, i=3 at column 1 row 2.
                grid.Children.Add(btn, col, row);

                col++;
                if (col == N_COLUMNS)
                {
                    row++;
                    col = 0;
                }
            }

            return grid;
        }

        private void UpdateBtnSignOut()
        {
            // Se esta logado aparece o botao logout caso contrario nao aparece
            btn_SignOut.IsVisible = !string.IsNullOrEmpty(App.TOKEN_USER);
        }

        /// <summary>
        /// Chooses the target from the in-memory token only; after a successful login LoginPage
        /// replaces itself with TracksPage, so both routes end on TracksPage.
        /// </summary>
        async Task Ride()
        {
            // Se nao existe token user -> nao esta logado, é necessario login
            if (string.IsNullOrEmpty(App.TOKEN_USER))
            {
                await this.Navigation.PushAsync(new LoginPage());
            }
            else
            {
                await this.Navigation.PushAsync(new TracksPage());
            }
        }
    }
}
