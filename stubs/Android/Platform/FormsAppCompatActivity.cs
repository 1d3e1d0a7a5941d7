// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: LoadApplication hands the application to
// the text screen (the renderer's stand-in), which runs on this (the main) thread until `quit` or end of input.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            TextScreen.Run(application);
        }
    }
}
