// Stand-in for Mono.Android's Android.App.Application: the app's application object, here only its context.
using System.Reflection;
using Android.Content;

namespace Android.App
{
    public class Application
    {
        static Context context;

        /// <summary>The app's context: the package of the first activity the system started (before any, the
        /// entry assembly's).</summary>
        public static Context Context => context ?? new Context(Assembly.GetEntryAssembly());

        internal static void ActivityStarted(Activity activity)
        {
            if (context == null)
                context = new Context(activity.GetType().Assembly);
        }
    }
}
