// Stand-in for the network itself: every web address is sent to the stand-in server (STUB_SERVER) as
// <server>/<original host><original path and query>, and file addresses read the local file.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // Used by the engine's web requests and by the vendors' network stand-ins.
    public static class StubNetwork
    {
        public const string DefaultServer = "http://127.0.0.1:5080";

        static string server;

        // The stand-in server: set here (the tests do), else the setting STUB_SERVER, else the default.
        public static string Server
        {
            get
            {
                string s = server ?? Environment.GetEnvironmentVariable("STUB_SERVER");
                return (string.IsNullOrWhiteSpace(s) ? DefaultServer : s.Trim()).TrimEnd('/');
            }
            set { server = value; }
        }

        // One client for every request: no proxy and no cookie jar (the game sets its Cookie header itself).
        public static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            UseCookies = false,
            ConnectTimeout = TimeSpan.FromSeconds(20),
        })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        // "https://host/path?query" becomes "<server>/host/path?query", and "wss://host/path" becomes the same
        // on the server's web-socket scheme. An address without a scheme is taken as http, as the engine does.
        // Addresses already on the server are left as they are.
        public static string Rewrite(string url)
        {
            if (url == null) return null;
            url = url.Trim();
            string target = Server;
            if (url.StartsWith(target + "/", StringComparison.OrdinalIgnoreCase) || url.StartsWith(SocketForm(target) + "/", StringComparison.OrdinalIgnoreCase)) return url;

            int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            string scheme = schemeEnd < 0 ? "http" : url.Substring(0, schemeEnd).ToLowerInvariant();
            string rest = schemeEnd < 0 ? url : url.Substring(schemeEnd + 3);

            int hostEnd = rest.IndexOfAny(new[] { '/', '?', '#' });
            string authority = hostEnd < 0 ? rest : rest.Substring(0, hostEnd);
            string pathAndQuery = hostEnd < 0 ? "" : rest.Substring(hostEnd);
            int fragment = pathAndQuery.IndexOf('#');
            if (fragment >= 0) pathAndQuery = pathAndQuery.Substring(0, fragment);
            if (!pathAndQuery.StartsWith("/")) pathAndQuery = "/" + pathAndQuery;

            string host = authority.Substring(authority.LastIndexOf('@') + 1);
            int port = host.LastIndexOf(':');
            if (port >= 0 && !host.EndsWith("]")) host = host.Substring(0, port);

            string root = scheme == "ws" || scheme == "wss" ? SocketForm(target) : target;
            return root + "/" + host.ToLowerInvariant() + pathAndQuery;
        }

        static string SocketForm(string httpUrl)
        {
            if (httpUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return "wss://" + httpUrl.Substring(8);
            if (httpUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) return "ws://" + httpUrl.Substring(7);
            return httpUrl;
        }

        // The file a "file://" address or a local path names; null for a web address.
        public static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url.Substring(7);
            }
            if (url.Contains("://")) return null;
            return Path.IsPathRooted(url) ? url : null;
        }

        // Whether the stand-in server takes a connection now: it is the whole network, so the engine's
        // reachability reads it.
        public static bool Reachable
        {
            get
            {
                try
                {
                    var uri = new Uri(Server);
                    using (var client = new System.Net.Sockets.TcpClient())
                    {
                        return client.ConnectAsync(uri.Host, uri.Port).Wait(1000) && client.Connected;
                    }
                }
                catch (Exception e) when (e is AggregateException || e is System.Net.Sockets.SocketException || e is UriFormatException)
                {
                    return false;
                }
            }
        }

        // What a fetch brought back: Reached is false when no answer came (Error says why); otherwise StatusCode
        // and Data hold the answer (a local file answers 200, or reads as unreached when it is missing).
        public sealed class Reply
        {
            public bool Reached;
            public long StatusCode;
            public string ReasonPhrase = "";
            public byte[] Data = new byte[0];
            public string Error;
            public bool Success => Reached && StatusCode >= 200 && StatusCode < 300;
        }

        // GETs an address (or reads a local file) on the calling task; never throws.
        public static async Task<Reply> GetAsync(string url, CancellationToken token = default)
        {
            var reply = new Reply();
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    reply.Error = "Malformed URL";
                    return reply;
                }
                string path = LocalPath(url);
                if (path != null)
                {
                    if (!File.Exists(path))
                    {
                        reply.Error = "Cannot open file: " + path;
                        return reply;
                    }
                    reply.Data = await File.ReadAllBytesAsync(path, token).ConfigureAwait(false);
                    reply.Reached = true;
                    reply.StatusCode = 200;
                    reply.ReasonPhrase = "OK";
                    return reply;
                }
                using (var request = new HttpRequestMessage(HttpMethod.Get, Rewrite(url)))
                using (HttpResponseMessage response = await Client.SendAsync(request, token).ConfigureAwait(false))
                {
                    reply.Data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    reply.Reached = true;
                    reply.StatusCode = (long)response.StatusCode;
                    reply.ReasonPhrase = response.ReasonPhrase ?? "";
                }
            }
            catch (OperationCanceledException)
            {
                reply.Reached = false;
                reply.Error = token.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is InvalidOperationException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                reply.Reached = false;
                reply.Error = e is UriFormatException || e is ArgumentException ? "Malformed URL" : "Cannot connect to destination host";
            }
            return reply;
        }
    }
}
