/*
 * Builds a sign-in form with email and password fields, a remember switch, and buttons for
 * password recovery and registration, laid out centred above a back button. GetLayout creates the
 * controls and stores the ones Login later reads in fields, so it must run before any login
 * attempt. Login checks both fields and asks WebApiHttpClient for a token. It keeps the token in
 * App.TOKEN_USER, also saves it to Settings when the switch is on, and swaps this page for
 * TracksPage on success.
 */
using System;
using Xamarin.Forms;
using Cydanor.Helpers;

namespace Cydanor.Pages
{
	public class LoginPage : _GenericPage
	{
		Entry emailEntry;
		Entry passwordEntry;

		Button btnLogin;
		Label statusLabel;

		/// <summary>
		/// When toggled at the moment Login succeeds, the token is also written to Settings.Token;
		/// otherwise it is held only in App.TOKEN_USER.
		/// </summary>
		Switch sw_memorizar;

		protected override bool HasHeader => true;

		public override Layout GetLayout()
		{
			emailEntry = new Entry
			{
				Placeholder = AppResources.Email,
				FontFamily = FontFactory.RegularFont,
				TextColor = Color.White,
				PlaceholderColor = Color.White,
				BackgroundColor = Color.Transparent,
				Keyboard = Keyboard.Plain
			};

			passwordEntry = new Entry
			{
				Placeholder = AppResources.Password,
				IsPassword = true,
				FontFamily = FontFactory.RegularFont,
				TextColor = Color.White,
				PlaceholderColor = Color.White,
				BackgroundColor = Color.Transparent,
				Keyboard = Keyboard.Plain
			};

			btnLogin = new CustomRenderer.CustomButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = AppResources.Login,
				FontSize = 15,
				BackgroundColor = ColorFactory.MainRed,
				TextColor = ColorFactory.White,
			};

			var btnRecPassword = new CustomRenderer.CustomButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = AppResources.RecuperarPassword,
				FontSize = 15,
				BackgroundColor = ColorFactory.MainRed,
				TextColor = ColorFactory.White,
			};

			var btnRegist = new CustomRenderer.CustomButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = AppResources.NovoUtilizador,
				FontSize = 15,
				BackgroundColor = ColorFactory.MainRed,
				TextColor = ColorFactory.White,
			};

			btnRecPassword.Clicked += async (s, e) => await this.Navigation.PushAsync(new PasswordRecoverPage());
			btnRegist.Clicked += async (s, e) => await this.Navigation.PushAsync(new RegisterPage());

			statusLabel = new CustomRenderer.CustomLabel
			{
				Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White
			};

			sw_memorizar = new Switch
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			var l_memorizar = new CustomRenderer.CustomLabel
			{
				Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Text = AppResources.MemorizarDadosLogin,
				TextColor = Color.White
			};
			var tap_memorizar = new TapGestureRecognizer();
			// Tapping the caption flips the switch, so the whole label works as a hit target
			// rather than only the small switch control.
			tap_memorizar.Tapped += (s, e) => sw_memorizar.IsToggled = !sw_memorizar.IsToggled;
			l_memorizar.GestureRecognizers.Add(tap_memorizar);
			var l_container = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { sw_memorizar, l_memorizar }
			};

			btnLogin.Clicked += Login;

			ViewModel.BackgroundImage = "bg_login.jpg";

			var btnBack = new CustomRenderer.CustomButton
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Text = AppResources.Back
			};
			btnBack.Clicked += (s, e) => this.Navigation.PopAsync();

			return new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							statusLabel,
							emailEntry,
							passwordEntry,
							l_container,
							btnLogin,
							btnRecPassword,
							btnRegist
						}
					},
					btnBack
				}
			};
		}

		async void Login(object sender, EventArgs e)
		{
			// Entry.Text can be null when nothing has been typed, which the checks below treat the
			// same as an empty string; text made only of spaces passes them.
			var email = emailEntry.Text;
			var password = passwordEntry.Text;

			// Validar campos de preenchimento obrigatorios
			if (email == null || email == "")
			{
				// Only the first empty field is reported, and the method returns before the busy
				// flag is touched.
				statusLabel.Text = AppResources.IntroduzaUsername;
				return;
			}
			else if (password == null || password == "")
			{
				statusLabel.Text = AppResources.IntroduzaPassword;
				return;
			}

			// Todos os campos foram preenchidos
			ViewModel.IsBusy = true;
			// The busy flag and status text are set before the awaited request so the user sees
			// progress while the WebApi call runs.
			statusLabel.Text = AppResources.AIniciarSessao;

			// Login na WebApi
			var token = await WebApiHttpClient.Login(email, password);

			// A null or empty token is the only failure signal used here; it shows the login error
			// and leaves both fields as typed.
			if (!string.IsNullOrEmpty(token))
			{
				App.TOKEN_USER = token;
				if (sw_memorizar.IsToggled)
				{
					Settings.Token = token;
				}
				// TracksPage is pushed first and this page removed afterwards, so Back from
				// TracksPage returns to whatever was below the login form, such as MainPage when
				// opened through Ride.
				await this.Navigation.PushAsync(new TracksPage());
				this.Navigation.RemovePage(this);
			}
			else
			{
				statusLabel.Text = AppResources.ErroLogin;
			}

			// Reached on both outcomes; on success this page has already been taken off the
			// navigation stack.
			ViewModel.IsBusy = false;
		}		
	}
}
