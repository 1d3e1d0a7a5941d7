// Stand-in for the company's three servers (the REST service at csp/dm/rest/, the parcel service at
// api/ and the booking SOAP service): an ASP.NET Core host on loopback that serves all three on every
// URL it is given (APPCALATORI_SERVER, e.g. "http://127.0.0.1:5080;https://127.0.0.1:5443").
// Started by Program (`dotnet run --project stubs/Server`, or the start command), which keeps the store
// between starts in CalatoriSmart.server.json in the LocalApplicationData folder, beside the app's
// CalatoriSmart.db; or in-process by ServerHost.StartAsync (the tests) on a fresh copy of the seed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class ServerHost : IAsyncDisposable, IDisposable
    {
        public const string DefaultUrls = "http://127.0.0.1:5080;https://127.0.0.1:5443";

        readonly WebApplication app;

        /// <summary>The data this server answers from; at start the store file's if there is one, else the seed's.</summary>
        public Store Store { get; }

        public string Urls { get; }

        ServerHost(WebApplication app, Store store, string urls)
        {
            this.app = app;
            Store = store;
            Urls = urls;
        }

        /// <summary>
        /// Starts the server on the given URLs (';'-separated, loopback hosts only). Null or empty:
        /// APPCALATORI_SERVER, else DefaultUrls. Without storeFile the store is a fresh copy of the seed;
        /// with it, the store is loaded from storeFile (the seed when the file doesn't exist) and saved
        /// there after every call that changed it, before the reply goes out.
        /// </summary>
        public static async Task<ServerHost> StartAsync(string? urls = null, bool consoleLog = false, string? storeFile = null)
        {
            if (string.IsNullOrWhiteSpace(urls))
                urls = Environment.GetEnvironmentVariable("APPCALATORI_SERVER");
            if (string.IsNullOrWhiteSpace(urls))
                urls = DefaultUrls;

            var store = storeFile != null && File.Exists(storeFile) ? Store.Load(storeFile) : Store.LoadSeed();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                EnvironmentName = Environments.Production,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            if (consoleLog)
                builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();

            X509Certificate2? certificate = null;
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                foreach (var text in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var uri = new Uri(text);
                    var address = uri.IsLoopback && uri.HostNameType == UriHostNameType.Dns ? IPAddress.Loopback : IPAddress.Parse(uri.Host.Trim('[', ']'));
                    if (!IPAddress.IsLoopback(address))
                        throw new ArgumentException("the server stand-in listens on loopback only: " + text);
                    kestrel.Listen(address, uri.Port, listen =>
                    {
                        if (uri.Scheme == Uri.UriSchemeHttps)
                        {
                            certificate ??= LoadCertificate();
                            listen.UseHttps(certificate);
                        }
                    });
                }
            });

            var app = builder.Build();
            IEndpointRouteBuilder routes = app;
            if (storeFile != null)
            {
                // After each call, before its reply goes out: if the call changed the store, it is written
                // to a temporary file that then replaces storeFile.
                var group = app.MapGroup("");
                var saved = store.ToJson();
                group.AddEndpointFilter(async (context, next) =>
                {
                    var result = await next(context);
                    lock (store.Gate)
                    {
                        var json = store.ToJson();
                        if (json != saved)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(storeFile))!);
                            File.WriteAllText(storeFile + ".tmp", json);
                            File.Move(storeFile + ".tmp", storeFile, overwrite: true);
                            saved = json;
                        }
                    }
                    return result;
                });
                routes = group;
            }
            Rest.Map(routes, store);
            Api.Map(routes, store);
            Soap.Map(routes, store);
            await app.StartAsync();
            return new ServerHost(app, store, urls);
        }

        /// <summary>The certificate of stubs/Server/localhost.pem and its key (both embedded).</summary>
        static X509Certificate2 LoadCertificate()
        {
            using var pem = X509Certificate2.CreateFromPem(Store.Resource("localhost.pem"), Store.Resource("localhost.key"));
            // Exported and loaded again: on some platforms a key from PEM can't be used by TLS as is.
            return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        }

        public Task StopAsync() => app.StopAsync();

        public Task WaitForShutdownAsync(CancellationToken token = default) => app.WaitForShutdownAsync(token);

        public async ValueTask DisposeAsync()
        {
            try { await app.StopAsync(); } catch (ObjectDisposedException) { }
            await app.DisposeAsync();
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        /// <summary>No Ctrl+C handling or status lines when hosted in a test; Program handles Ctrl+C.</summary>
        sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var urls = args.FirstOrDefault();
            // Beside the app's CalatoriSmart.db; the folder is made now so that the app, started next, finds it too.
            var storeFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "CalatoriSmart.server.json");
            await using var host = await ServerHost.StartAsync(urls, consoleLog: true, storeFile);
            Console.WriteLine("Server stand-in listening on " + host.Urls + " (Ctrl+C stops it)");
            using var stop = new CancellationTokenSource();
            void Stop(PosixSignalContext context) { context.Cancel = true; stop.Cancel(); }
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            try { await Task.Delay(Timeout.Infinite, stop.Token); } catch (OperationCanceledException) { }
        }
    }
}
