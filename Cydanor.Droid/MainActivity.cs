using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Cydanor.Droid
{
    /// <summary>
    /// Started by SplashActivity: brings up Xamarin.Forms and the maps, then loads the shared app.
    /// </summary>
    [Activity(Label = "Cydanor", Theme = "@style/MainTheme",
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::Xamarin.FormsMaps.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
