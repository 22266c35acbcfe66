/*
 * A launcher activity shown with the splash theme that immediately opens the main activity.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Cydanor.Droid
{
    /// <summary>
    /// NoHistory removes the splash from the back stack, so pressing back from the main screen does
    /// not return to it.
    /// </summary>
    [Activity(Label = "Cydanor", MainLauncher = true, NoHistory = true, 
              Theme = "@style/MainTheme.Splash", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Intent mainActivity = new Intent(this, typeof(MainActivity));
            StartActivity(mainActivity);
        }
    }
}
