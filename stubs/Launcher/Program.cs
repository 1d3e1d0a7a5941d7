// Stand-in for the Android system starting the app: loads the app's Android assembly, finds the activity
// marked [Activity(MainLauncher = true)], creates it and starts it (OnCreate) on this, the main, thread.
// The activity's LoadApplication runs the text screen until `quit` or the end of standard input.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace Launcher
{
    public static class Program
    {
        public static int Main()
        {
            Assembly app = Assembly.Load(new AssemblyName("AppCalatori.Droid"));
            Type launcher = app.GetTypes().SingleOrDefault(type =>
                typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.Error.WriteLine("AppCalatori.Droid has no activity with MainLauncher = true.");
                return 1;
            }
            var activity = (Activity)Activator.CreateInstance(launcher);
            activity.PerformCreate(new Bundle());
            // The activity has finished: Android ends the app's process, whatever threads it still has.
            Environment.Exit(0);
            return 0;
        }
    }
}
