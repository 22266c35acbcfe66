/*
 * Lets a user request password recovery for an email address. GetLayout builds the email field,
 * the recover button and a status label, and it sets the login background. Recover runs when the
 * button is clicked: it rejects an empty address, marks the view model busy, awaits
 * WebApiHttpClient.Recover, and on success shows an alert and goes back, while on failure it
 * writes an error into the status label.
 */
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using System;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    public class PasswordRecoverPage : _GenericPage
    {
        Entry emailEntry;
        Button btnRecover;
        Label statusLabel;

        /// <summary>
        /// No header, so the page shows only the login background and the form.
        /// </summary>
        protected override bool HasHeader
        {
            get { return false; }
        }

        public override Layout GetLayout()
        {

            emailEntry = new Entry
            {
                Placeholder = AppResources.Email,
                FontFamily = FontFactory.RegularFont,
                TextColor = Color.White,
                PlaceholderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Keyboard = Keyboard.Plain,
            };

            // Clicking this runs Recover, which is wired up below once the status label it writes
            // to exists.
            btnRecover = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.RecuperarPassword,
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

            btnRecover.Clicked += Recover;
            // Gives this page the same background image as the registration page.
            ViewModel.BackgroundImage = "bg_login.jpg";

            // The status label sits above the entry, so messages appear directly over the field
            // they concern.
            var recoveryLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                    statusLabel,
                    emailEntry,
                    btnRecover
                }
            };

            var btnBack = new CustomButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Back,
            };

            // The returned task is not awaited, so any failure while popping is not observed here.
            btnBack.Clicked += (s, e) =>
            {
                Navigation.PopAsync();
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                   recoveryLayout,
                   btnBack
                }
            };
        }

        /// <summary>
        /// Async void because it serves as an event handler; the page stays interactive while the
        /// request is pending.
        /// </summary>
        async void Recover(object sender, System.EventArgs e)
        {
            var email = emailEntry.Text;
            // Only null and "" are rejected; "  " passes and is sent as it is.
            if (email == null || email == "")
            {
                statusLabel.Text = AppResources.IntroduzaEmail;
                return;
            }

            // Busy is set only after validation, so an early return never leaves the page stuck in
            // the busy state.
            ViewModel.IsBusy = true;
            statusLabel.Text = AppResources.ARecuperarPassword;
            // Recover returns a bool, so the page cannot tell a refused address apart from a
            // failed request; both show ErroRecuperarPassword.
            if (await Helpers.WebApiHttpClient.Recover(email))
            {
                await DisplayAlert(AppResources.Sucesso, AppResources.RecuperarPasswordMensagem, AppResources.OK);
                // The page pops only after the user dismisses the alert.
                await Navigation.PopAsync();
            }
            else
            {
                statusLabel.Text = AppResources.ErroRecuperarPassword;
            }
            // Reached on both branches, including after the pop, so the busy flag is always
            // cleared.
            ViewModel.IsBusy = false;
        }
    }
}
