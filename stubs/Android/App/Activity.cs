// Stand-in for Mono.Android's Android.App.Activity: the system (here stubs/Launcher) creates the activity
// and calls OnCreate with a bundle.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What the system calls to start the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.ActivityStarted(this);
            OnCreate(savedInstanceState);
        }
    }
}
