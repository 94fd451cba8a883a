// Stand-in for the video call's signalling server (Config.WEB_RTC_SIGNALING_SERVER): rooms by address, a connection id per client, and the relay of messages between the clients of a room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    /// <summary>
    /// One web socket per client at /webrtc.signaling.example/&lt;path&gt;. Frames both ways are
    /// JSON objects with a "type". From a client: join{address} once, then send{to,data}. To a
    /// client: joined{id,peers[]} (its own connection id and those already in the room),
    /// peerJoined{id}, peerLeft{id}, message{from,data} (data as sent) and error{message}.
    /// Rooms are keyed by path and address; ids count up from 1 and are never reused. A client
    /// leaves its room when its socket closes.
    /// </summary>
    public sealed class Signalling
    {
        public const string Host = "webrtc.signaling.example";

        readonly Dictionary<string, List<SignallingClient>> _rooms = new Dictionary<string, List<SignallingClient>>();
        readonly CancellationToken _stopping;
        int _lastId;

        sealed class SignallingClient
        {
            public int Id;
            public string Room = "";
            public readonly Channel<string> Outbox = Channel.CreateUnbounded<string>();
        }

        public Signalling(CancellationToken stopping)
        {
            _stopping = stopping;
        }

        public Task Handle(HttpContext context)
        {
            string path = context.Request.Path.Value ?? "";
            var client = new SignallingClient();
            return SocketPump.Run(context, _stopping, _rooms, client.Outbox, () => { }, text => OnFrame(client, path, text), () => Leave(client));
        }

        void OnFrame(SignallingClient client, string path, string text)
        {
            JsonObject frame;
            try
            {
                frame = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                frame = null;
            }
            if (frame == null)
            {
                Error(client, "a frame must be a JSON object");
                return;
            }

            string type = J.Str(frame, "type");
            switch (type)
            {
                case "join":
                    Join(client, path, J.Str(frame, "address"));
                    break;
                case "send":
                    Relay(client, J.Str(frame, "to"), frame["data"]);
                    break;
                default:
                    Error(client, "unknown type \"" + type + "\"");
                    break;
            }
        }

        void Join(SignallingClient client, string path, string address)
        {
            if (client.Room != "")
            {
                Error(client, "already in a room");
                return;
            }
            if (address.Trim() == "")
            {
                Error(client, "address missing");
                return;
            }

            client.Id = ++_lastId;
            client.Room = path + " " + address;
            if (!_rooms.TryGetValue(client.Room, out List<SignallingClient> room))
            {
                room = new List<SignallingClient>();
                _rooms[client.Room] = room;
            }

            var peers = new JsonArray();
            foreach (SignallingClient other in room)
            {
                peers.Add(other.Id);
                Send(other, new JsonObject { ["type"] = "peerJoined", ["id"] = client.Id });
            }
            room.Add(client);
            Send(client, new JsonObject { ["type"] = "joined", ["id"] = client.Id, ["peers"] = peers });
        }

        void Relay(SignallingClient client, string to, JsonNode data)
        {
            if (client.Room == "")
            {
                Error(client, "join a room first");
                return;
            }
            SignallingClient target = _rooms[client.Room].FirstOrDefault(c => c.Id.ToString() == to && c != client);
            if (target == null)
            {
                Error(client, "no peer " + to + " in the room");
                return;
            }
            Send(target, new JsonObject { ["type"] = "message", ["from"] = client.Id, ["data"] = data?.DeepClone() });
        }

        void Leave(SignallingClient client)
        {
            if (client.Room == "" || !_rooms.TryGetValue(client.Room, out List<SignallingClient> room))
            {
                return;
            }
            room.Remove(client);
            foreach (SignallingClient other in room)
            {
                Send(other, new JsonObject { ["type"] = "peerLeft", ["id"] = client.Id });
            }
            if (room.Count == 0)
            {
                _rooms.Remove(client.Room);
            }
            client.Room = "";
        }

        static void Error(SignallingClient client, string message)
        {
            Send(client, new JsonObject { ["type"] = "error", ["message"] = message });
        }

        static void Send(SignallingClient client, JsonObject frame)
        {
            client.Outbox.Writer.TryWrite(frame.ToJsonString());
        }
    }
}
