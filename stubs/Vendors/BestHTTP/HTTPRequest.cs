// Stand-in for BestHTTP's HTTP requests: real requests sent to the stand-in server through System.Net.Http,
// answered on the player loop's thread; a request that gets no answer reaches its callback with a null response.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
    }

    public sealed class HTTPRequest
    {
        // How long a request may go without an answer before it ends with a null response.
        static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(60);

        readonly Uri uri;
        readonly HTTPMethods method;
        readonly Action<HTTPRequest, HTTPResponse> callback;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<(string field, byte[] content, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, Action<HTTPRequest, HTTPResponse> callback)
        {
            this.uri = uri;
            method = methodType;
            this.callback = callback;
        }

        // The request that opens a web socket.
        internal HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }

        // The body as given; it is sent with GET requests too.
        public byte[] RawData { get; set; }

        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);

        internal Uri Uri => uri;

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        // Form fields: sent url-encoded, or as multipart form data when a file is added.
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            files.Add((fieldName, content ?? new byte[0], fileName, mimeType));
        }

        public void Send()
        {
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using (var timeout = new CancellationTokenSource(AnswerTimeout))
                    using (HttpRequestMessage message = Build())
                    using (HttpResponseMessage answer = await StubNetwork.Client.SendAsync(message, timeout.Token).ConfigureAwait(false))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                        response = new HTTPResponse((int)answer.StatusCode, data);
                    }
                }
                catch (Exception)
                {
                    // Refused, unreachable, timed out or malformed: no answer.
                    response = null;
                }
                if (callback != null) PlayerLoop.Post(() => callback(this, response));
            });
        }

        HttpRequestMessage Build()
        {
            var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, StubNetwork.Rewrite(uri.AbsoluteUri));
            HttpContent content = null;
            if (RawData != null)
            {
                content = new ByteArrayContent(RawData);
            }
            else if (files.Count > 0)
            {
                var form = new MultipartFormDataContent();
                foreach (var f in fields) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(f.Value)), f.Key);
                foreach (var f in files)
                {
                    var part = new ByteArrayContent(f.content);
                    if (!string.IsNullOrEmpty(f.mimeType)) part.Headers.TryAddWithoutValidation("Content-Type", f.mimeType);
                    form.Add(part, f.field, string.IsNullOrEmpty(f.fileName) ? f.field : f.fileName);
                }
                content = form;
            }
            else if (fields.Count > 0)
            {
                content = new FormUrlEncodedContent(fields);
            }
            message.Content = content;
            foreach (var h in headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                // A content header (Content-Type, ...) goes with the body; a form keeps its own type and boundary.
                if (content != null && !(content is MultipartFormDataContent) && !(content is FormUrlEncodedContent))
                {
                    content.Headers.Remove(h.Key);
                    content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return message;
        }
    }

    public sealed class HTTPResponse
    {
        readonly int status;
        readonly byte[] data;

        internal HTTPResponse(int statusCode, byte[] body)
        {
            status = statusCode;
            data = body ?? new byte[0];
        }

        public string DataAsText => Encoding.UTF8.GetString(data);

        // A status from 200 to 299.
        public bool IsSuccess => status >= 200 && status < 300;
    }
}
