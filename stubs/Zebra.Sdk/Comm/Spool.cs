// Part of the Zebra SDK stand-in (no SDK counterpart): the printers themselves. Each printer address has a
// spool file, <address with ':' as '-'>.prn, in the folder named by APPCALATORI_SPOOL (unset: "spool" under
// the system temp folder); everything the printer receives is appended to it.
using System;
using System.IO;

namespace Zebra.Sdk.Comm
{
    internal static class Spool
    {
        internal static void Append(string address, byte[] data)
        {
            var folder = Environment.GetEnvironmentVariable("APPCALATORI_SPOOL");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "spool");
            Directory.CreateDirectory(folder);
            using (var file = new FileStream(Path.Combine(folder, address.Replace(':', '-') + ".prn"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                file.Write(data, 0, data.Length);
        }
    }
}
