// Stand-in for Syncfusion's licence registration (Syncfusion.Licensing): keeps the key it is given.
// Nothing checks the key and nothing depends on it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
