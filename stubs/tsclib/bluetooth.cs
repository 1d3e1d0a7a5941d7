// Stand-in for TSC's tsclib (tsclib.bluetooth): the Bluetooth port to a TSC label printer, driven with TSPL
// command strings. The printer at each address is a spool file, <address with ':' as '-'>.prn, in the folder
// named by APPCALATORI_SPOOL (unset: "spool" under the system temp folder); the commands are appended to it
// as sent (UTF-8 text).
using System;
using System.IO;
using System.Text;

namespace tsclib
{
    public class bluetooth
    {
        string address;

        public void openport(string address)
        {
            if (string.IsNullOrEmpty(address))
                throw new ArgumentException("No printer address.", nameof(address));
            this.address = address;
        }

        /// <summary>Asks the printer for its status; the printers here are always ready.</summary>
        public void printerstatus()
        {
            Port();
        }

        public void sendcommand(string command)
        {
            var folder = Environment.GetEnvironmentVariable("APPCALATORI_SPOOL");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "spool");
            Directory.CreateDirectory(folder);
            var data = Encoding.UTF8.GetBytes(command);
            using (var file = new FileStream(Path.Combine(folder, Port().Replace(':', '-') + ".prn"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                file.Write(data, 0, data.Length);
        }

        /// <summary>Closes the port; the delay is the time a real port waits for the printer to take the
        /// last data, which the spool file has already taken.</summary>
        public void closeport(int delay)
        {
            Port();
            address = null;
        }

        string Port()
        {
            return address ?? throw new InvalidOperationException("The port is not open.");
        }
    }
}
