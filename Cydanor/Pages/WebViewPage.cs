/*
 * Builds a WebView page for a server path. The base constructor calls GetLayout, which creates
 * webView, before this class's constructor body runs, so webView already exists when its Source is
 * set.
 */
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    /// <summary>
    /// Shows a page of the server, given by its path under WebApiHttpClient.basePath.
    /// </summary>
    public class WebViewPage : _GenericPage
    {
        WebView webView;

        protected override bool HasHeader => true;

        public WebViewPage(string path)
        {
            webView.Source = WebApiHttpClient.basePath + path;
        }

        public override Layout GetLayout()
        {
            webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var btnBack = new CustomButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Back
            };
            btnBack.Clicked += (s, e) => Navigation.PopAsync();

            return new StackLayout { Children = { webView, btnBack } };
        }
    }
}
