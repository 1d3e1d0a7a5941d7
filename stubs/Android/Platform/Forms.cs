// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): Init sets Xamarin.Forms up without a
// renderer (platform services, device info, system resources) and makes the calling thread the main thread;
// Context is the activity given to Init.
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;

            // The activity's assembly and everything it references are loaded now, as Android loads an
            // app's assemblies at start, so DependencyService finds every [assembly: Dependency].
            if (activity != null)
                LoadReferences(activity.GetType().Assembly, new HashSet<string>());

            // The calling thread is the UI thread from here on.
            MainThread.Install();

            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            if (!seen.Add(assembly.FullName))
                return;
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                try
                {
                    LoadReferences(Assembly.Load(reference), seen);
                }
                catch (Exception)
                {
                    // A reference that isn't shipped is not loaded on a phone either.
                }
            }
        }
    }
}
