// Stand-in for the video-call package's call (the Byn.Awrtc ICall made by UnityCallFactory): a conference over the stand-in
// server's signalling relay. Every client that listens on the same address is told of the others by connection id;
// no media travels: each side tells the others the size of its video and gets blank frames of theirs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Byn.Awrtc.Unity
{
    public static class UnityCallFactoryExtensions
    {
        // A new call that signals through config.SignalingUrl (sent to the stand-in server, see StubNetwork).
        public static ICall Create(this UnityCallFactory factory, NetworkConfig config) => new RelayCall(config);
    }
}

namespace Byn.Awrtc
{
    // Signalling frames (the stand-in server's Signalling): out join{address}, send{to,data}; in joined{id,peers},
    // peerJoined{id}, peerLeft{id}, message{from,data}, error{message}. The data calls send each other is
    // media{width,height,frameRate}: the size and rate of the sender's video, 0 when it sends none.
    sealed class RelayCall : ICall
    {
        sealed class Peer
        {
            public int Width, Height, FrameRate;
            public float NextFrameTime;
        }

        sealed class BlankFrame : IFrame
        {
            public BlankFrame(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }

        static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        readonly string signalingUrl;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly Channel<string> outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        readonly ConcurrentQueue<JsonObject> incoming = new ConcurrentQueue<JsonObject>();
        readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
        MediaConfig media = new MediaConfig();
        bool listening, joined, failed;
        volatile bool disposed;
        int sentWidth, sentHeight, sentFrameRate, lastLocalFrame;

        public RelayCall(NetworkConfig config)
        {
            signalingUrl = config?.SignalingUrl ?? "";
        }

        public event CallEventHandler CallEvent;

        public ConnectionId LocalConnectionId { get; private set; } = new ConnectionId(-1);

        public void Configure(MediaConfig config)
        {
            media = config ?? new MediaConfig();
        }

        // Joins the room named by the address; WaitForIncomingCall follows, or ListeningFailed.
        public void Listen(string address)
        {
            if (disposed) throw new ObjectDisposedException(nameof(RelayCall));
            if (listening)
            {
                incoming.Enqueue(Frame("error", "the call is already listening"));
                return;
            }
            listening = true;
            outgoing.Writer.TryWrite(new JsonObject { ["type"] = "join", ["address"] = address ?? "" }.ToJsonString());
            string url = StubNetwork.Rewrite(signalingUrl);
            Task.Run(() => Run(url));
        }

        // Raises the events of what arrived since the last frame, then the frames that are due.
        public void Update()
        {
            while (!disposed && incoming.TryDequeue(out JsonObject frame))
            {
                Handle(frame);
            }
            if (!disposed)
            {
                SendFrames();
            }
        }

        // Leaves the room; no event follows.
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            outgoing.Writer.TryComplete();
            if (!listening) stop.Cancel();
        }

        void Handle(JsonObject frame)
        {
            switch (Str(frame, "type"))
            {
                case "joined":
                    joined = true;
                    LocalConnectionId = new ConnectionId(Int(frame, "id"));
                    Raise(new CallEventArgs(CallEventType.WaitForIncomingCall));
                    if (frame["peers"] is JsonArray list)
                    {
                        foreach (JsonNode node in list)
                        {
                            if (disposed) return;
                            if (node is JsonValue value && value.TryGetValue(out int id)) AddPeer(id);
                        }
                    }
                    break;
                case "peerJoined":
                    AddPeer(Int(frame, "id"));
                    break;
                case "peerLeft":
                    RemovePeer(Int(frame, "id"));
                    break;
                case "message":
                    OnPeerMessage(Int(frame, "from"), frame["data"] as JsonObject);
                    break;
                case "error":
                    if (joined) Debug.LogWarning("[Byn.Awrtc] signalling error: " + Str(frame, "message"));
                    else Fail(Str(frame, "message"));
                    break;
                case "closed":
                    Fail(Str(frame, "message"));
                    break;
            }
        }

        void AddPeer(int id)
        {
            if (id == LocalConnectionId.id || peers.ContainsKey(id)) return;
            peers[id] = new Peer();
            Raise(new CallAcceptedEventArgs(new ConnectionId(id)));
            SendMedia(id);
        }

        void RemovePeer(int id)
        {
            if (peers.Remove(id)) Raise(new CallEndedEventArgs(new ConnectionId(id)));
        }

        void OnPeerMessage(int from, JsonObject data)
        {
            if (data == null || !peers.TryGetValue(from, out Peer peer)) return;
            if (Str(data, "type") == "media")
            {
                peer.Width = Int(data, "width");
                peer.Height = Int(data, "height");
                peer.FrameRate = Int(data, "frameRate");
                peer.NextFrameTime = 0;
            }
        }

        // The connection to the room is gone: every peer's call ends, then the call reports the failure once.
        void Fail(string message)
        {
            if (failed) return;
            failed = true;
            joined = false;
            outgoing.Writer.TryComplete();
            foreach (int id in peers.Keys.ToList())
            {
                if (disposed) return;
                RemovePeer(id);
            }
            if (!disposed) Raise(new CallErrorEventArgs(CallEventType.ListeningFailed, message));
        }

        void SendMedia(int to)
        {
            var data = new JsonObject { ["type"] = "media", ["width"] = sentWidth, ["height"] = sentHeight, ["frameRate"] = sentFrameRate };
            outgoing.Writer.TryWrite(new JsonObject { ["type"] = "send", ["to"] = to, ["data"] = data }.ToJsonString());
        }

        // The local frame when the video device had a new one, and each peer's blank frame at the peer's rate.
        void SendFrames()
        {
            int width = 0, height = 0, frameRate = 0, frameNumber = 0;
            // Only devices added through VideoInput are looked up, so a webcam name, which the
            // package would open as a camera, gives no video here and peers are told a size and
            // rate of 0.
            bool video = media.Video
                && VideoInput.TryGetFrame(media.VideoDeviceName, out width, out height, out frameRate, out frameNumber)
                && width > 0 && height > 0;
            if (!video) width = height = frameRate = 0;

            if (joined && (width != sentWidth || height != sentHeight || frameRate != sentFrameRate))
            {
                sentWidth = width;
                sentHeight = height;
                sentFrameRate = frameRate;
                foreach (int id in peers.Keys) SendMedia(id);
            }

            if (video && frameNumber != lastLocalFrame)
            {
                lastLocalFrame = frameNumber;
                Raise(new FrameUpdateEventArgs(LocalConnectionId, false, new BlankFrame(width, height)));
            }

            float now = Time.unscaledTime;
            foreach (KeyValuePair<int, Peer> pair in peers.ToList())
            {
                if (disposed) return;
                Peer peer = pair.Value;
                if (peer.Width <= 0 || peer.Height <= 0 || now < peer.NextFrameTime) continue;
                // Remote frames here come from a timer at the rate the peer announced, one blank
                // frame every 1/frameRate seconds of unscaled time (a rate of 0 counts as 1, so
                // one a second), rather than as the peer's video arrives in the package.
                peer.NextFrameTime = now + 1f / Math.Max(1, peer.FrameRate);
                Raise(new FrameUpdateEventArgs(new ConnectionId(pair.Key), true, new BlankFrame(peer.Width, peer.Height)));
            }
        }

        void Raise(CallEventArgs args)
        {
            CallEvent?.Invoke(this, args);
        }

        async Task Run(string url)
        {
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(stop.Token))
                {
                    timeout.CancelAfter(ConnectTimeout);
                    await socket.ConnectAsync(new Uri(url), timeout.Token).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                incoming.Enqueue(Frame("closed", e is OperationCanceledException ? "connection timed out" : e.Message));
                socket.Dispose();
                return;
            }
            if (disposed)
            {
                // Disposed while connecting: leave without joining.
                stop.Cancel();
                socket.Dispose();
                return;
            }
            _ = Task.Run(SendLoop);
            await ReceiveLoop().ConfigureAwait(false);
            socket.Dispose();
        }

        // Sends the frames in order; once the queue is completed (Dispose, failure) it closes the connection.
        async Task SendLoop()
        {
            try
            {
                await foreach (string frame in outgoing.Reader.ReadAllAsync(stop.Token).ConfigureAwait(false))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(frame);
                    await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, stop.Token).ConfigureAwait(false);
                }
                if (socket.State == WebSocketState.Open)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", stop.Token).ConfigureAwait(false);
                }
                // A server that does not answer the closing handshake is let go after a while.
                stop.CancelAfter(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                // The receive loop reports how the connection ended.
                stop.Cancel();
            }
        }

        async Task ReceiveLoop()
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        }
                        incoming.Enqueue(Frame("closed", "the signalling server closed the connection"));
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        JsonObject frame = Parse(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        if (frame != null) incoming.Enqueue(frame);
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                incoming.Enqueue(Frame("closed", stop.IsCancellationRequested ? "closed" : e.Message));
            }
        }

        static JsonObject Frame(string type, string message) => new JsonObject { ["type"] = type, ["message"] = message };

        static JsonObject Parse(string text)
        {
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static string Str(JsonObject o, string key) => o?[key] is JsonValue value && value.TryGetValue(out string text) ? text : "";

        static int Int(JsonObject o, string key)
        {
            if (!(o?[key] is JsonValue value)) return 0;
            if (value.TryGetValue(out int number)) return number;
            if (value.TryGetValue(out double real)) return (int)real;
            return value.TryGetValue(out string text) && int.TryParse(text, out number) ? number : 0;
        }
    }
}
