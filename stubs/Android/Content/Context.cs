// Stand-in for Mono.Android's Android.Content.Context: what the app reads of its context. A context belongs to
// the app package of its class's assembly (an activity: the app assembly that declares it).
using System;
using System.IO;
using System.Reflection;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        readonly Assembly package;

        public Context()
        {
            package = GetType().Assembly;
        }

        internal Context(Assembly package)
        {
            this.package = package;
        }

        /// <summary>The app package's name: the app assembly's name.</summary>
        public virtual string PackageName => package.GetName().Name;

        public virtual PackageManager PackageManager => new PackageManager();

        /// <summary>The app's assets: the `Assets` folder beside the app assembly.</summary>
        public virtual AssetManager Assets
        {
            get
            {
                var folder = string.IsNullOrEmpty(package.Location) ? AppContext.BaseDirectory : Path.GetDirectoryName(package.Location);
                return new AssetManager(Path.Combine(folder, "Assets"));
            }
        }
    }
}
