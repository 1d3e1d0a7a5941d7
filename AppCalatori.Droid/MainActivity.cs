/*
 * Launches the app on Android: the launcher activity sets up Xamarin.Forms with itself and its
 * saved state before loading the shared App.
 */
using Android.App;
using Android.OS;

namespace AppCalatori.Droid
{
    [Activity(Label = "AppCalatori", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
