/*
 * Lists tracks and opens a RidePage for the one tapped. The base page constructor calls GetLayout,
 * which creates tracksList, so OnAppearing can fill that list each time the page shows. The list
 * comes from the server while the phone is connected and from the local database otherwise.
 */
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using Cydanor.Model;
using Cydanor.Views;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    /// <summary>
    /// The signed-in user's tracks from the server, or the downloaded ones while offline.
    /// </summary>
    public class TracksPage : _GenericPage
    {
        ListView tracksList;

        protected override bool HasHeader => true;

        public override Layout GetLayout()
        {
            var titulo = new CustomLabel
            {
                Tipo = CustomLabel.Tipo_Label.Bold,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                Text = AppResources.EscolheTrilho
            };

            tracksList = new ListView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(TrackCell)),
                HasUnevenRows = true
            };
            // Clearing the selection removes the row highlight, so the list looks unselected when
            // the user comes back from the ride.
            tracksList.ItemTapped += async (s, e) =>
            {
                tracksList.SelectedItem = null;
                await Navigation.PushAsync(new RidePage((Track)e.Item));
            };

            var btnBack = new CustomButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Back
            };
            btnBack.Clicked += (s, e) => Navigation.PopAsync();

            return new StackLayout { Children = { titulo, tracksList, btnBack } };
        }

        /// <summary>
        /// Reloaded on every appearance, so a track downloaded meanwhile shows its go icon.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // IsBusy is bound to the base page's activity indicator, which stays visible until the
            // list has been set.
            ViewModel.IsBusy = true;
            // When the phone is connected, a failed server call gives an empty list rather than
            // the downloaded tracks, because GetTracks returns an empty list on any failure.
            tracksList.ItemsSource = CrossConnectivity.Current.IsConnected
                ? await WebApiHttpClient.GetTracks()
                : App.Database.GetItems();
            ViewModel.IsBusy = false;
        }
    }
}
