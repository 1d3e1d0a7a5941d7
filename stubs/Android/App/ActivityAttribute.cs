// Stand-in for Mono.Android's Android.App.ActivityAttribute: marks an activity; the launcher looks for
// the one with MainLauncher = true.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}
