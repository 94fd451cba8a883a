// Stand-in for the game's web socket (Config.URL_WEBSOCKET_DORREREL): channel membership and the relay of channel frames.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    /// <summary>
    /// Frames both ways are {"action":…,"data":{…}}. "update" places the socket in the channel
    /// data.channelId under data.userId; any other frame whose data names a channelId goes, as
    /// received, to every socket of that channel and back to the sender.
    /// </summary>
    public sealed class Sockets
    {
        readonly ServerState _state;
        readonly CancellationToken _stopping;

        public Sockets(ServerState state, CancellationToken stopping)
        {
            _state = state;
            _stopping = stopping;
        }

        public Task Handle(HttpContext context)
        {
            var client = new SocketClient();
            return SocketPump.Run(context, _stopping, _state, client.Outbox,
                () => _state.Sockets.Add(client),
                text => OnFrame(client, text),
                () =>
                {
                    _state.Sockets.Remove(client);
                    Place(client, client.UserId, "", "");
                });
        }

        void OnFrame(SocketClient client, string text)
        {
            JsonObject frame;
            try
            {
                frame = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return;
            }
            string action = J.Str(frame, "action");
            JsonObject data = frame?["data"] as JsonObject;
            if (action == "update")
            {
                string userId = J.Str(data, "userId");
                Place(client, userId != "" ? userId : client.UserId, J.Str(data, "channelId"), J.Str(data, "roomId"));
                return;
            }
            string channelId = J.Str(data, "channelId");
            if (action == "" || channelId == "")
            {
                return;
            }
            ServerState.Send(_state.Sockets.Where(s => s.ChannelId == channelId || s == client), text);
        }

        /// <summary>
        /// Moves the socket to another channel (or out of any with ""). Users subscribed to the
        /// channels and the user's friends get status frames; the user comes online with the first
        /// socket and goes offline when the last one closes. As the video call reports its members,
        /// the channel's others get a "join" of a joiner, and the joiner a "join" of each of them.
        /// </summary>
        void Place(SocketClient client, string userId, string channelId, string roomId)
        {
            string oldUserId = client.UserId;
            string oldChannelId = client.ChannelId;
            client.UserId = userId;
            client.ChannelId = channelId;
            client.RoomId = roomId;

            Account oldUser = _state.User(oldUserId);
            if (oldUser != null)
            {
                if (oldChannelId != "" && !_state.ChannelUserIds(oldChannelId).Contains(oldUserId))
                {
                    _state.Status(oldUser, new JsonObject
                    {
                        ["state"] = "leaveChannel",
                        ["isOnline"] = oldUser.IsOnline,
                        ["channelId"] = oldChannelId,
                        ["isSelfLeftChannel"] = true
                    });
                }
                if (!_state.Sockets.Any(s => s.UserId == oldUserId))
                {
                    _state.SetOnline(oldUser, false);
                }
            }

            Account user = _state.Sockets.Contains(client) ? _state.User(userId) : null;
            if (user == null)
            {
                return;
            }
            _state.SetOnline(user, true);
            if (channelId != "" && (channelId != oldChannelId || userId != oldUserId)
                && _state.Sockets.Count(s => s.UserId == userId && s.ChannelId == channelId) == 1)
            {
                _state.Status(user, new JsonObject
                {
                    ["state"] = "joinChannel",
                    ["isOnline"] = true,
                    ["channelId"] = channelId,
                    ["isHere"] = true
                });
                foreach (string otherId in _state.ChannelUserIds(channelId).Where(id => id != userId))
                {
                    ServerState.Send(_state.Sockets.Where(s => s.UserId == otherId && s.ChannelId == channelId), ServerState.Frame("join", Member(userId, channelId)));
                    ServerState.Send(new[] { client }, ServerState.Frame("join", Member(otherId, channelId)));
                }
            }
        }

        static JsonObject Member(string userId, string channelId)
        {
            return new JsonObject { ["userId"] = userId, ["channelId"] = channelId };
        }
    }

    /// <summary>
    /// Runs one accepted web socket: each whole text message goes to onFrame and the closing to
    /// onClosed, both under the gate's lock; the frames put in the outbox go out in order.
    /// </summary>
    public static class SocketPump
    {
        public static async Task Run(HttpContext context, CancellationToken stopping, object gate, Channel<string> outbox, Action onOpen, Action<string> onFrame, Action onClosed)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("web socket expected");
                return;
            }
            using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
            lock (gate)
            {
                onOpen();
            }
            Task writer = Write(socket, outbox, cancel.Token);
            var buffer = new byte[16 * 1024];
            try
            {
                string text;
                while ((text = await Receive(socket, buffer, cancel.Token)) != null)
                {
                    lock (gate)
                    {
                        onFrame(text);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (gate)
                {
                    onClosed();
                }
                outbox.Writer.TryComplete();
            }
            await writer;
            try
            {
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cancel.Token);
                }
                else if (socket.State == WebSocketState.Open)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.EndpointUnavailable, "server stopping", CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
        }

        /// <summary>One whole text message, or null once the peer closes.</summary>
        static async Task<string> Receive(WebSocket socket, byte[] buffer, CancellationToken cancel)
        {
            using var message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, cancel);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                }
            }
        }

        static async Task Write(WebSocket socket, Channel<string> outbox, CancellationToken cancel)
        {
            try
            {
                await foreach (string frame in outbox.Reader.ReadAllAsync(cancel))
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, cancel);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
            {
            }
        }
    }
}
