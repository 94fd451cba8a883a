// Stand-in for the game's back end and the web services it calls (REST API, web socket, S3, Amplitude, D&D APIs), for local runs and tests.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>
    /// Builds the server. Every request arrives as /&lt;original host&gt;&lt;original path and query&gt;
    /// and is routed by that first segment.
    /// </summary>
    public static class StubServer
    {
        public const string ApiHost = "api.selfie.example";
        public const string SocketHost = "socket.chat.example";
        public const string S3HostSuffix = ".s3.us-east-1.amazonaws.com";
        public const string AmplitudeHost = "api.amplitude.com";
        public const string Dnd5eHost = "www.dnd5eapi.co";
        public const string Open5eHost = "api.open5e.com";

        /// <summary>
        /// Builds, starts (without blocking) and returns the server; "http://127.0.0.1:0" picks a
        /// free port, which app.Urls then shows.
        /// </summary>
        public static WebApplication Start(string url)
        {
            WebApplication app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 256 * 1024 * 1024);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));

            var state = new ServerState();
            builder.Services.AddSingleton(state);

            WebApplication app = builder.Build();
            var api = new Api(state);
            var sockets = new Sockets(state, app.Lifetime.ApplicationStopping);
            var files = new Files(state);
            app.UseWebSockets();
            app.Map("/" + Signalling.Host, branch => branch.Run(new Signalling(app.Lifetime.ApplicationStopping).Handle));
            app.Run(context => Route(context, api, sockets, files));
            return app;
        }

        static Task Route(HttpContext context, Api api, Sockets sockets, Files files)
        {
            string path = (context.Request.Path.Value ?? "/").TrimStart('/');
            int slash = path.IndexOf('/');
            string host = (slash < 0 ? path : path.Substring(0, slash)).ToLowerInvariant();
            string rest = slash < 0 ? "/" : path.Substring(slash);

            switch (host)
            {
                case ApiHost:
                    return api.Handle(context, rest);
                case SocketHost:
                    return sockets.Handle(context);
                case AmplitudeHost:
                    return files.Amplitude(context, rest);
                case Dnd5eHost:
                case Open5eHost:
                    return files.Dnd(context, host, rest);
            }
            if (host.EndsWith(S3HostSuffix) && host.Length > S3HostSuffix.Length)
            {
                return files.S3(context, host, rest);
            }
            return files.Other(context, host, rest);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            WebApplication app = StubServer.Build(args);
            app.Start();
            Console.WriteLine("[Server] listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
