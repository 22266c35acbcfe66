/*
 * Registers a new user from name, email, password, repeated password and a terms-acceptance
 * switch. GetLayout builds the form, makes the terms label open a WebViewPage, and wires the
 * register and back buttons. Register checks the inputs in a fixed order and stops at the first
 * failure with a message in the status label. It then calls WebApiHttpClient.RegisterUser and maps
 * the returned code: 1 shows an alert and goes back, 2 reports a duplicate registration, and any
 * other value shows a generic error.
 */
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using System;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    public class RegisterPage : _GenericPage
    {
        /// <summary>
        /// Assigned in GetLayout and read only in Register, so the layout must be built before the
        /// button can be clicked.
        /// </summary>
        Entry nomeEntry;
        Entry emailEntry;
        Entry passwordEntry;
        Entry passwordRepeatEntry;
        Button btnRegister;
        Label statusLabel;
        Switch sw_aceitoTermos;

        /// <summary>
        /// Shows the header, unlike the password recovery page, which uses the same background.
        /// </summary>
        protected override bool HasHeader
        {
            get { return true; }
        }

        public override Layout GetLayout()
        {

            nomeEntry = new Entry
            {
                Placeholder = AppResources.Nome,
                FontFamily = FontFactory.RegularFont,
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Plain,
            };

            emailEntry = new Entry
            {
                Placeholder = AppResources.Email,
                FontFamily = FontFactory.RegularFont,
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Plain,
            };

            // IsPassword masks the typed characters; Keyboard.Plain asks for a plain keyboard
            // without text suggestions.
            passwordEntry = new Entry
            {
                Placeholder = AppResources.Password,
                IsPassword = true,
                FontFamily = FontFactory.RegularFont,
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Plain,
            };

            // Its text is compared with passwordEntry in Register to catch typing mistakes.
            passwordRepeatEntry = new Entry
            {
                Placeholder = AppResources.RepitaPassword,
                IsPassword = true,
                FontFamily = FontFactory.RegularFont,
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Plain,
            };

            btnRegister = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.Registar,
                FontSize = 15,
                BackgroundColor = ColorFactory.MainRed,
                TextColor = ColorFactory.White
            };

            statusLabel = new CustomLabel
            {
                Tipo = CustomLabel.Tipo_Label.Regular,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
            };

            // Its state is read only when Register runs; toggling it triggers nothing on its own.
            sw_aceitoTermos = new Switch
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,

            };

            var lbl_termos = new CustomLabel
            {
                Tipo = CustomLabel.Tipo_Label.Regular,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.AceitoTermosECondicoes,
                TextColor = Color.White
            };
            // The tap only opens the terms page; it does not flip sw_aceitoTermos, so accepting
            // still needs the switch.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                // The relative path is passed to WebViewPage, which is left to resolve it into a
                // full address.
                await Navigation.PushAsync(new WebViewPage("client/skins/app/termos-condicoes.php"));
            };
            lbl_termos.GestureRecognizers.Add(tap);

            // Lays the switch and its label out side by side so the label reads as the switch's
            // caption.
            StackLayout termos = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    sw_aceitoTermos,
                    lbl_termos
                }
            };

            btnRegister.Clicked += Register;
            ViewModel.BackgroundImage = "bg_login.jpg";

            // Children are listed top to bottom, so validation messages appear above the first
            // field.
            var registoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    statusLabel,
                    nomeEntry,
                    emailEntry,
                    passwordEntry,
                    passwordRepeatEntry,
                    termos,
                    btnRegister
                }
            };

            var btnBack = new CustomButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Back,
            };

            // The back navigation is fired without being awaited.
            btnBack.Clicked += (s, e) =>
            {
                Navigation.PopAsync();
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                   registoLayout,
                   btnBack
                }
            };
        }

        /// <summary>
        /// Example: with nome "Ana", an empty email and empty passwords, only IntroduzaEmail is
        /// shown, because the password checks are never reached.
        /// </summary>
        async void Register(object sender, System.EventArgs e)
        {
            var nome = nomeEntry.Text;
            var email = emailEntry.Text;
            var password = passwordEntry.Text;
            var passwordRepeat = passwordRepeatEntry.Text;
            var termos = sw_aceitoTermos.IsToggled;

            // IsNullOrEmpty rejects null and "" but lets a whitespace-only name through.
            if (String.IsNullOrEmpty(nome))
            {
                statusLabel.Text = AppResources.IntroduzaNome;
                return;
            }

            if (String.IsNullOrEmpty(email))
            {
                statusLabel.Text = AppResources.IntroduzaEmail;
                return;
            }



            if (String.IsNullOrEmpty(password))
            {
                statusLabel.Text = AppResources.IntroduzaPassword;
                return;
            }


            // An empty repeat field reuses the same IntroduzaPassword message as an empty first
            // field.
            if (String.IsNullOrEmpty(passwordRepeat))
            {
                statusLabel.Text = AppResources.IntroduzaPassword;
                return;
            }

            // The comparison is ordinal and case-sensitive, so "abc" against "ABC" is rejected.
            if (password != passwordRepeat)
            {
                statusLabel.Text = AppResources.PasswordsNaoCoincidem;
                return;
            }

            // Checked last, so the user sees any missing-field error before the terms reminder.
            if (!termos)
            {
                statusLabel.Text = AppResources.AceiteTermos;
                return;
            }

            // Busy is set only after all the checks pass; every early return above leaves it
            // unchanged.
            ViewModel.IsBusy = true;
            statusLabel.Text = AppResources.ARegistarUtilizador;
            // The numeric result picks the outcome: 1 is success, 2 is a duplicate, and any other
            // value is treated as an error.
            var result = await Helpers.WebApiHttpClient.RegisterUser(nome, email, password);
            if (result == 1)
            {
                await DisplayAlert(AppResources.Sucesso, AppResources.UtilizadorRegistado, AppResources.OK);
                await Navigation.PopAsync();
            }
            else if (result == 2)
            {
                // The page stays open so the user can change the email and try again.
                statusLabel.Text = AppResources.ErroRegistoDuplicado;
            }
            else
            {
                // Covers every code other than 1 and 2, such as 0 or a negative value.
                statusLabel.Text = AppResources.ErroRegisto;
            }
            // Runs on every outcome, including after the page has been popped on success.
            ViewModel.IsBusy = false;
        }
    }
}
