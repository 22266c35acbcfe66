using System;

using Xamarin.Forms;
using Cydanor.Services;
using Plugin.Connectivity;
using Cydanor.Data;
using Cydanor.Pages;

namespace Cydanor
{
	public partial class App : Application
	{
		public static IFileManager FileManager;
	    public static string TOKEN_USER;
	    public static double ScreenHeight;
	    public static double ScreenWidth;
	    static TrackDB database;
	    static Plugin.Connectivity.Abstractions.ConnectivityChangedEventHandler connectivityChanged;
	    public App()
		{
			InitializeComponent();
		    TOKEN_USER = Helpers.Settings.Token;


            FileManager = DependencyService.Get<IFileManager>();
            MainPage = new NavigationPage(new MainPage());

		    // Only a lost connection raises an alert; regaining it shows nothing. The alert
		    // appears on whichever page is MainPage at that moment. An App made again in the same
		    // process replaces the last one's handler.
		    CrossConnectivity.Current.ConnectivityChanged -= connectivityChanged;
		    connectivityChanged = async (s, e) =>
			{
				if(!e.IsConnected)
				{
					await MainPage.DisplayAlert(AppResources.NoInternet, AppResources.CheckInternetConnection, AppResources.OK);
				}
			};
		    CrossConnectivity.Current.ConnectivityChanged += connectivityChanged;
		}

		public static TrackDB Database
        {
            get
            {
                if (database == null)
                {
                    // Opened lazily on first access; later reads return the same instance.
                    database = new TrackDB(DependencyService.Get<IFileManager>().GetPath("Tracks.db3"));
                }
                return database;
            }
        }

        protected override void OnStart ()
		{
			// Handle when your app starts

		}
	
		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
