using Cydanor.Helpers;
using Cydanor.ViewModels;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    /// <summary>
    /// Base of every page: the header, the page's own layout, the background image and the busy
    /// indicator, all bound to ViewModel. Each page has its own back button, so the navigation bar
    /// is hidden.
    /// </summary>
    public abstract class _GenericPage : ContentPage
    {
        protected abstract bool HasHeader { get; }

        public BusyViewModel ViewModel { get; }

        public abstract Layout GetLayout();

        protected _GenericPage()
        {
            ViewModel = new BusyViewModel();
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);

            var background = new Image { Aspect = Aspect.AspectFill };
            background.SetBinding(Image.SourceProperty, nameof(BusyViewModel.BackgroundImage));

            var page = new StackLayout { Spacing = 0 };
            if (HasHeader)
            {
                page.Children.Add(new Image { Source = "logo.png", HeightRequest = 50, Margin = new Thickness(0, 5) });
            }
            var layout = GetLayout();
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            page.Children.Add(layout);

            var busy = new ActivityIndicator
            {
                Color = ColorFactory.MainRed,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, nameof(BusyViewModel.IsBusy));
            busy.SetBinding(IsVisibleProperty, nameof(BusyViewModel.IsBusy));

            Content = new Grid { Children = { background, page, busy } };
        }
    }
}
