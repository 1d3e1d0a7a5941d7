// Stand-in for Syncfusion's licence registration (Syncfusion.Licensing). No key is valid for it: each
// registration is refused, and the text screen says so once, as the real controls do when they run
// unlicensed. The controls go on working.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("[licence] Syncfusion: the licence key is not valid; the controls run unlicensed.");
        }
    }
}
