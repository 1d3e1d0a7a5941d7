// Stand-in for Mono.Android's Android.Content.PM.PackageInfo: an installed package's information.
namespace Android.Content.PM
{
    public class PackageInfo
    {
        internal PackageInfo(string versionName)
        {
            VersionName = versionName;
        }

        public string VersionName { get; }
    }
}
