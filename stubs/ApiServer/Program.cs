// Stand-in for the app's REST API and identity server (not reachable here): the host.
// StubServer.StartAsync binds 127.0.0.1 only (port 0 = a free one) and serves /connect/token,
// /Account/ForgotPassword and /api/... on a Store loaded from seed.json. Point the app at it with
// VELNETIA_SERVER=<Url>. Alone: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5123
// [--seed path/to/seed.json]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace VelneTia.Stubs.ApiServer
{
    public sealed class StubServer : IAsyncDisposable
    {
        readonly WebApplication _app;

        /// <summary>The in-memory data: seed rows plus everything received.</summary>
        public Store Store { get; }

        /// <summary>e.g. http://127.0.0.1:5123 (no trailing slash); the API is under Url + "/api".</summary>
        public string Url { get; }

        StubServer(WebApplication app, Store store, string url)
        {
            _app = app;
            Store = store;
            Url = url;
        }

        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        public static async Task<StubServer> StartAsync(int port = 0, string seedPath = null)
        {
            var store = Store.Load(seedPath ?? DefaultSeedPath);
            // The empty builder reads no configuration, environment or appsettings and logs nothing.
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            builder.Services.AddRoutingCore();
            var app = builder.Build();
            string url = null;

            app.Use(async (context, next) =>
            {
                try { await next(context); }
                catch (Exception e) when (!context.Response.HasStarted)
                {
                    Console.Error.WriteLine($"ApiServer: {context.Request.Method} {context.Request.Path}: {e}");
                    context.Response.Clear();
                    await Api.Error(500, "server_error", e.Message).ExecuteAsync(context);
                }
            });
            app.UseRouting();
            Auth.Map(app, store, () => url);
            var api = app.MapGroup("/api").RequireBearer(store);
            Reference.Map(api, store);
            Briefs.Map(api, store);
            Dra.Map(api, store);
            SitePack.Map(api, store);
            SiteReports.Map(api, store);
            Snags.Map(api, store);
            Forms.Map(api, store);
            Emails.Map(api, store);

            await app.StartAsync();
            url = app.Urls.First().TrimEnd('/');
            return new StubServer(app, store, url);
        }

        bool _stopped;

        public async Task StopAsync()
        {
            if (_stopped)
                return;
            _stopped = true;
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public async ValueTask DisposeAsync() => await StopAsync();
    }

    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            var urls = Arg("--urls") ?? Environment.GetEnvironmentVariable("VELNETIA_SERVER");
            var port = urls != null ? new Uri(urls.Split(';')[0]).Port : 0;

            var server = await StubServer.StartAsync(port, Arg("--seed"));
            Console.WriteLine($"VelneTia API stand-in listening on {server.Url} (set VELNETIA_SERVER={server.Url}); Ctrl+C stops it.");

            var stop = new TaskCompletionSource();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
            await stop.Task;
            await server.StopAsync();
            return 0;
        }
    }
}
