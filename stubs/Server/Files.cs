// Stand-in for the outside web services the game calls: the S3 bucket, Amplitude's HTTP API, the two public D&D APIs and any other URL.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    /// <summary>
    /// Files are stored under "&lt;host&gt;/&lt;path&gt;", the way the client names them after its
    /// stand-ins rewrite the URL. An upload to the bucket or a PUT to any other host stores one;
    /// a GET serves it.
    /// </summary>
    public sealed class Files
    {
        readonly ServerState _state;
        readonly JsonObject _dnd;

        public Files(ServerState state)
        {
            _state = state;
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Server.DndData.json");
            _dnd = (JsonObject)JsonNode.Parse(stream);
        }

        // ---------------------------------------------------------------- S3

        /// <summary>
        /// POST / with the signed multipart form (fields key, Content-Type, …, file) stores the file
        /// and answers 201 with S3's PostResponse; GET /&lt;key&gt; serves it; PUT /&lt;key&gt; stores the body.
        /// </summary>
        public async Task S3(HttpContext context, string host, string path)
        {
            string bucket = host.Substring(0, host.Length - StubServer.S3HostSuffix.Length);
            string method = context.Request.Method;
            if (method == "POST" && path.Trim('/') == "")
            {
                if (!context.Request.HasFormContentType)
                {
                    await S3Error(context, 400, "InvalidArgument", "POST requires a multipart/form-data body");
                    return;
                }
                // Unlike real S3, which checks the policy and signature fields of a POST upload
                // against the bucket's credentials, this stub stores the file whatever those
                // fields hold; only key and file are required.
                IFormCollection form = await context.Request.ReadFormAsync();
                string key = form["key"].ToString().TrimStart('/');
                IFormFile file = form.Files["file"];
                if (key == "" || file == null)
                {
                    await S3Error(context, 400, "InvalidArgument", key == "" ? "missing field key" : "missing field file");
                    return;
                }
                byte[] data;
                using (var buffer = new MemoryStream())
                {
                    await file.CopyToAsync(buffer);
                    data = buffer.ToArray();
                }
                string contentType = form["Content-Type"].ToString();
                Store(host + "/" + key, data, contentType != "" ? contentType : file.ContentType);
                string etag = "\"" + Convert.ToHexStringLower(MD5.HashData(data)) + "\"";
                string location = "https://" + host + "/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
                int status = int.TryParse(form["success_action_status"], out int s) && (s == 200 || s == 201) ? s : 204;
                context.Response.StatusCode = status;
                context.Response.Headers.ETag = etag;
                context.Response.Headers.Location = location;
                if (status == 201)
                {
                    context.Response.ContentType = "application/xml";
                    await context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<PostResponse><Location>" + location
                        + "</Location><Bucket>" + bucket + "</Bucket><Key>" + System.Security.SecurityElement.Escape(key)
                        + "</Key><ETag>" + etag + "</ETag></PostResponse>");
                }
                return;
            }
            if (method == "PUT" && path.Trim('/') != "")
            {
                Store(host + path, await ReadBody(context), context.Request.ContentType);
                // Real S3 answers a PUT of an object with an ETag header; this stub sends only the
                // status, and its GET and HEAD replies carry no ETag or Last-Modified either.
                context.Response.StatusCode = 200;
                return;
            }
            if ((method == "GET" || method == "HEAD") && await Serve(context, host + path))
            {
                return;
            }
            await S3Error(context, 404, "NoSuchKey", "The specified key does not exist.");
        }

        static Task S3Error(HttpContext context, int status, string code, string message)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/xml";
            return context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Error><Code>" + code + "</Code><Message>"
                + message + "</Message></Error>");
        }

        // ---------------------------------------------------------------- Amplitude

        /// <summary>POST /2/httpapi {api_key, events:[…]}: counts the events, answers as Amplitude does.</summary>
        public async Task Amplitude(HttpContext context, string path)
        {
            if (path.Trim('/') != "2/httpapi" || context.Request.Method != "POST")
            {
                await Json(context, 404, new JsonObject { ["code"] = 404, ["error"] = "not found" });
                return;
            }
            byte[] body = await ReadBody(context);
            JsonObject request = null;
            try
            {
                request = JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
            }
            if (request == null)
            {
                await Json(context, 400, new JsonObject { ["code"] = 400, ["error"] = "Invalid JSON request body" });
                return;
            }
            // Any non-empty api_key is accepted here, whereas Amplitude rejects a key that belongs
            // to no project; the events themselves are only counted, not validated.
            string missing = J.Str(request, "api_key") == "" ? "api_key" : !(request["events"] is JsonArray) ? "events" : null;
            if (missing != null)
            {
                await Json(context, 400, new JsonObject { ["code"] = 400, ["error"] = "Request missing required field", ["missing_field"] = missing });
                return;
            }
            int count = ((JsonArray)request["events"]).Count;
            lock (_state)
            {
                _state.AmplitudeRequests++;
                _state.AmplitudeEvents += count;
            }
            await Json(context, 200, new JsonObject
            {
                ["code"] = 200,
                ["events_ingested"] = count,
                ["payload_size_bytes"] = body.Length,
                ["server_upload_time"] = ServerState.Now()
            });
        }

        // ---------------------------------------------------------------- D&D APIs

        /// <summary>
        /// From DndData.json. www.dnd5eapi.co: /api, /api/&lt;list&gt; as {count, results:[{index,name,url}]},
        /// /api/&lt;list&gt;/&lt;index&gt;. api.open5e.com: /&lt;list&gt;/ as {count, next, previous, results},
        /// /&lt;list&gt;/&lt;slug&gt;/; ?search= filters a list by name.
        /// </summary>
        public Task Dnd(HttpContext context, string host, string path)
        {
            var lists = (JsonObject)_dnd[host];
            string[] parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            bool dnd5e = host == StubServer.Dnd5eHost;
            if (dnd5e)
            {
                if (parts.Length == 0 || parts[0] != "api")
                {
                    return Json(context, 404, new JsonObject { ["error"] = "Not found" });
                }
                parts = parts.Skip(1).ToArray();
            }
            string idKey = dnd5e ? "index" : "slug";
            if (parts.Length == 0)
            {
                var index = new JsonObject();
                foreach (var list in lists)
                {
                    index[list.Key] = dnd5e ? "/api/" + list.Key : "https://" + host + "/" + list.Key + "/";
                }
                return Json(context, 200, index);
            }
            if (parts.Length <= 2 && lists[parts[0]] is JsonArray items)
            {
                if (parts.Length == 2)
                {
                    JsonNode item = items.FirstOrDefault(i => J.Str(i as JsonObject, idKey) == parts[1]);
                    return item != null
                        ? Json(context, 200, item.DeepClone())
                        : Json(context, 404, dnd5e ? new JsonObject { ["error"] = "Not found" } : new JsonObject { ["detail"] = "Not found." });
                }
                string search = context.Request.Query["search"].ToString().ToLowerInvariant();
                var results = new JsonArray();
                foreach (JsonObject item in items.OfType<JsonObject>().Where(i => J.Str(i, "name").ToLowerInvariant().Contains(search)))
                {
                    results.Add(dnd5e
                        ? new JsonObject { ["index"] = J.Str(item, "index"), ["name"] = J.Str(item, "name"), ["url"] = J.Str(item, "url") }
                        : item.DeepClone());
                }
                var reply = new JsonObject { ["count"] = results.Count };
                // Open5e splits long lists into pages and fills next with a link to the following
                // page; this stub puts every match into one reply, so next and previous are always
                // null.
                if (!dnd5e)
                {
                    reply["next"] = null;
                    reply["previous"] = null;
                }
                reply["results"] = results;
                return Json(context, 200, reply);
            }
            return Json(context, 404, dnd5e ? new JsonObject { ["error"] = "Not found" } : new JsonObject { ["detail"] = "Not found." });
        }

        // ---------------------------------------------------------------- any other host

        /// <summary>404 unless an earlier upload stored the URL; a PUT stores the body under it.</summary>
        public async Task Other(HttpContext context, string host, string path)
        {
            if (host == "")
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (context.Request.Method == "PUT")
            {
                Store(host + path, await ReadBody(context), context.Request.ContentType);
                context.Response.StatusCode = 201;
                return;
            }
            if (!await Serve(context, host + path))
            {
                context.Response.StatusCode = 404;
            }
        }

        // ---------------------------------------------------------------- helpers

        void Store(string name, byte[] data, string contentType)
        {
            lock (_state)
            {
                _state.Files[name] = new StoredFile { Data = data, ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType };
            }
        }

        async Task<bool> Serve(HttpContext context, string name)
        {
            StoredFile file;
            lock (_state)
            {
                _state.Files.TryGetValue(name, out file);
            }
            if (file == null)
            {
                return false;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = file.ContentType;
            context.Response.ContentLength = file.Data.Length;
            if (context.Request.Method != "HEAD")
            {
                await context.Response.Body.WriteAsync(file.Data);
            }
            return true;
        }

        static async Task<byte[]> ReadBody(HttpContext context)
        {
            using var buffer = new MemoryStream();
            await context.Request.Body.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        static Task Json(HttpContext context, int status, JsonNode node)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(node.ToJsonString(ServerState.JsonOptions));
        }
    }
}
