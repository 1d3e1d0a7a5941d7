// Stand-in for Mono.Android's Android.Content.PM.PackageManager: what the system knows of installed packages.
// A package here is a loaded app assembly, named by its assembly name.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Content.PM
{
    public class PackageManager
    {
        /// <summary>The installed package's information; flags asks for extra parts, none of which are kept here.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == packageName)
                ?? throw new NameNotFoundException(packageName);
            return new PackageInfo(VersionOf(assembly));
        }

        /// <summary>The app's version name: its project's Version (the informational version without a
        /// source revision suffix), else the assembly version.</summary>
        static string VersionOf(Assembly assembly)
        {
            var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrEmpty(informational))
                return informational.Split('+')[0];
            return assembly.GetName().Version?.ToString();
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
