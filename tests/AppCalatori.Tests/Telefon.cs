using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppCalatori.Tests
{
    /// <summary>
    /// The phone of a test: its own data folder (the app's SQLite file, the printers' spool files) and a
    /// server stand-in with a fresh store. Ruleaza starts the app as the launcher starts it, in a process
    /// of its own, types the commands into the text screen and returns what the screen printed.
    /// </summary>
    public sealed class Telefon : IAsyncDisposable
    {
        static readonly string Radacina = GasesteRadacina();

        readonly ServerHost server;
        readonly string adrese;
        public string Folder { get; }
        public Store Date => server.Store;
        public string Bluetooth { get; set; } = "ZEBRA ZQ520=AC:3F:A4:11:22:33";
        /// <summary>The phone's position, "latitude,longitude"; null keeps the GPS stand-in's own.</summary>
        public string Gps { get; set; }

        Telefon(ServerHost server, string adrese, string folder)
        {
            this.server = server;
            this.adrese = adrese;
            Folder = folder;
        }

        public static async Task<Telefon> Porneste()
        {
            var folder = Path.Combine(Path.GetTempPath(), "telefon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "date"));
            var adrese = "http://127.0.0.1:" + PortLiber() + ";https://127.0.0.1:" + PortLiber();
            return new Telefon(await ServerHost.StartAsync(adrese), adrese, folder);
        }

        public string Ruleaza(params string[] comenzi)
        {
            var launcher = Path.Combine(Radacina, "stubs", "Launcher", "bin", Configuratie(), "net10.0", "Launcher.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + launcher + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Folder,
            };
            start.Environment["HOME"] = Folder;
            start.Environment["XDG_DATA_HOME"] = Path.Combine(Folder, "date");
            start.Environment["APPCALATORI_SERVER"] = adrese;
            start.Environment["APPCALATORI_SPOOL"] = Path.Combine(Folder, "spool");
            start.Environment["APPCALATORI_BT"] = Bluetooth;
            if (Gps != null)
                start.Environment["APPCALATORI_GPS"] = Gps;
            start.Environment["SSL_CERT_FILE"] = Path.Combine(Radacina, "stubs", "Server", "localhost.pem");
            using var proces = Process.Start(start);
            var iesire = proces.StandardOutput.ReadToEndAsync();
            var erori = proces.StandardError.ReadToEndAsync();
            foreach (var comanda in comenzi.Append("quit"))
            {
                proces.StandardInput.WriteLine(comanda);
            }
            proces.StandardInput.Close();
            if (!proces.WaitForExit(180000))
            {
                proces.Kill(true);
                throw new TimeoutException("the app did not end: " + iesire.Result);
            }
            return iesire.Result;
        }

        /// <summary>The app's local store on this phone, as the app left it.</summary>
        public AppCalatori.Helpers.DataBase BazaDeDate() =>
            new AppCalatori.Helpers.DataBase(Path.Combine(Folder, "date", "CalatoriSmart.db"));

        /// <summary>What the printer of this address received (its spool file), or "" when nothing.</summary>
        public string Imprimanta(string adresa = "AC:3F:A4:11:22:33")
        {
            var fisier = Path.Combine(Folder, "spool", adresa.Replace(':', '-') + ".prn");
            return File.Exists(fisier) ? File.ReadAllText(fisier) : "";
        }

        /// <summary>The last screen a transcript printed: from its last "== Page" header on.</summary>
        public static string UltimulEcran(string transcript)
        {
            var i = transcript.LastIndexOf("\n== ", StringComparison.Ordinal);
            return i < 0 ? transcript : transcript.Substring(i + 1);
        }

        public async ValueTask DisposeAsync()
        {
            await server.DisposeAsync();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        static int PortLiber()
        {
            var ascultator = new TcpListener(IPAddress.Loopback, 0);
            ascultator.Start();
            var port = ((IPEndPoint)ascultator.LocalEndpoint).Port;
            ascultator.Stop();
            return port;
        }

        static string Configuratie() => new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        static string GasesteRadacina()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "AppCalatori.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
