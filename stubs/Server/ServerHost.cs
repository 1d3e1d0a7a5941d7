// Stand-in for the company's three servers (the REST service at csp/dm/rest/, the parcel service at
// api/ and the booking SOAP service): an ASP.NET Core host on loopback that serves all three on every
// URL it is given (APPCALATORI_SERVER, e.g. "http://127.0.0.1:5080;https://127.0.0.1:5443").
// Started by `dotnet run --project stubs/Server` or in-process by ServerHost.StartAsync.
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class ServerHost : IAsyncDisposable, IDisposable
    {
        public const string DefaultUrls = "http://127.0.0.1:5080;https://127.0.0.1:5443";

        readonly WebApplication app;

        /// <summary>The data this server answers from; a fresh copy of the seed at each start.</summary>
        public Store Store { get; }

        public string Urls { get; }

        ServerHost(WebApplication app, Store store, string urls)
        {
            this.app = app;
            Store = store;
            Urls = urls;
        }

        /// <summary>
        /// Starts the server on the given URLs (';'-separated, loopback hosts only) with a fresh store
        /// loaded from the seed. Null or empty: APPCALATORI_SERVER, else DefaultUrls.
        /// </summary>
        public static async Task<ServerHost> StartAsync(string? urls = null, bool consoleLog = false)
        {
            if (string.IsNullOrWhiteSpace(urls))
                urls = Environment.GetEnvironmentVariable("APPCALATORI_SERVER");
            if (string.IsNullOrWhiteSpace(urls))
                urls = DefaultUrls;

            var store = Store.LoadSeed();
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
            Rest.Map(app, store);
            Api.Map(app, store);
            Soap.Map(app, store);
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
            await using var host = await ServerHost.StartAsync(urls, consoleLog: true);
            Console.WriteLine("Server stand-in listening on " + host.Urls + " (Ctrl+C stops it)");
            using var stop = new CancellationTokenSource();
            void Stop(PosixSignalContext context) { context.Cancel = true; stop.Cancel(); }
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            try { await Task.Delay(Timeout.Infinite, stop.Token); } catch (OperationCanceledException) { }
        }
    }
}
