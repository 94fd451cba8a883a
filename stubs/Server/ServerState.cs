// Stand-in for the back end's storage: users, sessions, channels, messages, content and files, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace Server
{
    public sealed class Account
    {
        public string UserId;
        public readonly HashSet<string> Sessions = new HashSet<string>();
        public string Email = "";
        public string PasswordHash = "";
        public bool IsEmailVerified;
        public string Phone = "";
        public string PendingPhone = "";
        public string PendingPhoneCode = "";
        public bool IsOnline;
        /// <summary>Profile fields as the client set them (user/set), numbers kept as sent.</summary>
        public JsonObject Profile = new JsonObject();
        public readonly HashSet<string> Friends = new HashSet<string>();
        /// <summary>Users who sent this user a friend invite that is still open.</summary>
        public readonly HashSet<string> InvitedBy = new HashSet<string>();
        public readonly HashSet<string> Blocks = new HashSet<string>();
        public readonly List<string> ChannelFilters = new List<string>();
        public readonly HashSet<string> SubscribedChannels = new HashSet<string>();
        public readonly Dictionary<string, JsonObject> Content = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, string> Connections = new Dictionary<string, string>();
        public JsonArray Contacts = new JsonArray();
    }

    public sealed class ChannelRecord
    {
        public string ChannelId;
        public string OwnerId;
        /// <summary>The channel dictionary as the client sent it, without channelId and users.</summary>
        public JsonObject Fields = new JsonObject();
    }

    public sealed class StoredFile
    {
        public byte[] Data;
        public string ContentType;
    }

    public sealed class SocketClient
    {
        public string UserId = "";
        public string ChannelId = "";
        public string RoomId = "";
        public readonly Channel<string> Outbox = Channel.CreateUnbounded<string>();
    }

    /// <summary>
    /// Everything the server knows. Callers take the lock on this object around every read and
    /// write, so a request sees one consistent state.
    /// </summary>
    public sealed class ServerState
    {
        public readonly Dictionary<string, Account> Users = new Dictionary<string, Account>();
        public readonly Dictionary<string, ChannelRecord> Channels = new Dictionary<string, ChannelRecord>();
        public readonly List<JsonObject> Messages = new List<JsonObject>();
        public readonly Dictionary<string, string> PhoneCodes = new Dictionary<string, string>();
        public readonly Dictionary<string, string> EmailCodes = new Dictionary<string, string>();
        public readonly Dictionary<string, JsonObject> ContentRecords = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, string> Notifications = new Dictionary<string, string>();
        public readonly Dictionary<string, int> Flags = new Dictionary<string, int>();
        public readonly Dictionary<string, StoredFile> Files = new Dictionary<string, StoredFile>();
        public readonly List<SocketClient> Sockets = new List<SocketClient>();
        public int AmplitudeRequests;
        public int AmplitudeEvents;

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
        const string CodeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string NewId(int length = 11)
        {
            return RandomNumberGenerator.GetString(IdChars, length);
        }

        public static string NewSession()
        {
            return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        }

        public static string NewDigits(int count)
        {
            return RandomNumberGenerator.GetInt32(0, (int)Math.Pow(10, count)).ToString("D" + count);
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static string Hash(string salt, string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + text)));
        }

        public string NewUserId()
        {
            string id;
            do
            {
                id = NewId();
            } while (Users.ContainsKey(id));
            return id;
        }

        /// <summary>
        /// A short room code of capital letters (the players type it in, upper-cased): 4 letters,
        /// one more whenever the free codes of a length run short.
        /// </summary>
        public string NewRoomCode()
        {
            for (int length = 4; ; length++)
            {
                for (int attempt = 0; attempt < 64; attempt++)
                {
                    string code = RandomNumberGenerator.GetString(CodeChars, length);
                    if (!Channels.ContainsKey(code) && !Sockets.Any(s => s.ChannelId == code))
                    {
                        return code;
                    }
                }
            }
        }

        public string NewChannelId()
        {
            string id;
            do
            {
                id = NewId();
            } while (Channels.ContainsKey(id) || Sockets.Any(s => s.ChannelId == id));
            return id;
        }

        public Account User(string userId)
        {
            return userId != null && Users.TryGetValue(userId, out Account account) ? account : null;
        }

        public bool IsBlockedEitherWay(Account a, Account b)
        {
            return a.Blocks.Contains(b.UserId) || b.Blocks.Contains(a.UserId);
        }

        /// <summary>The channel of the user's most recent socket that is in one, or "".</summary>
        public string CurrentChannel(string userId)
        {
            SocketClient socket = Sockets.LastOrDefault(s => s.UserId == userId && s.ChannelId != "");
            return socket == null ? "" : socket.ChannelId;
        }

        public List<string> ChannelUserIds(string channelId)
        {
            return Sockets.Where(s => s.ChannelId == channelId && s.UserId != "").Select(s => s.UserId).Distinct().ToList();
        }

        /// <summary>
        /// A user as another user (viewer) sees it: the profile plus presence and relation flags.
        /// The user's own view also carries the email and phone; the session only where given.
        /// </summary>
        public JsonObject UserJson(Account user, Account viewer, string session = null)
        {
            var o = (JsonObject)user.Profile.DeepClone();
            o["userId"] = user.UserId;
            string channelId = CurrentChannel(user.UserId);
            if (channelId != "")
            {
                o["channelId"] = channelId;
            }
            if (user.IsOnline)
            {
                o["isOnline"] = true;
            }
            if (user.Friends.Count > 0)
            {
                o["friends"] = user.Friends.Count;
            }
            if (viewer != null && viewer != user)
            {
                if (viewer.Friends.Contains(user.UserId))
                {
                    o["isFriend"] = true;
                }
                if (viewer.InvitedBy.Contains(user.UserId) || user.InvitedBy.Contains(viewer.UserId))
                {
                    o["isInvite"] = true;
                }
            }
            if (viewer == user)
            {
                if (user.Email != "")
                {
                    o["email"] = user.Email;
                }
                if (user.Phone != "")
                {
                    o["phone"] = user.Phone;
                }
            }
            if (!string.IsNullOrEmpty(session))
            {
                o["session"] = session;
            }
            return o;
        }

        public JsonArray UsersJson(IEnumerable<string> userIds, Account viewer)
        {
            var list = new JsonArray();
            foreach (string userId in userIds)
            {
                Account user = User(userId);
                list.Add(user != null ? UserJson(user, viewer) : new JsonObject { ["userId"] = userId });
            }
            return list;
        }

        /// <summary>
        /// A registered channel (channel/add, channel/new), or one that only has sockets in it,
        /// with the users connected to it; null when neither.
        /// </summary>
        public JsonObject ChannelJson(string channelId, Account viewer)
        {
            List<string> userIds = ChannelUserIds(channelId);
            JsonObject o;
            if (Channels.TryGetValue(channelId, out ChannelRecord record))
            {
                o = (JsonObject)record.Fields.DeepClone();
            }
            else if (userIds.Count > 0)
            {
                o = new JsonObject();
            }
            else
            {
                return null;
            }
            o["channelId"] = channelId;
            o["users"] = UsersJson(userIds, viewer);
            return o;
        }

        public void Push(string userId, string action, JsonObject data)
        {
            Send(Sockets.Where(s => s.UserId == userId), Frame(action, data));
        }

        public static string Frame(string action, JsonObject data)
        {
            return new JsonObject { ["action"] = action, ["data"] = data }.ToJsonString(JsonOptions);
        }

        public static void Send(IEnumerable<SocketClient> sockets, string frame)
        {
            foreach (SocketClient socket in sockets.ToList())
            {
                socket.Outbox.Writer.TryWrite(frame);
            }
        }

        /// <summary>
        /// A status frame about a user, to the user's friends and, when it names a channel, to
        /// the users subscribed to that channel (channelevents/subscribe); never to the user.
        /// </summary>
        public void Status(Account user, JsonObject data)
        {
            string channelId = J.Str(data, "channelId");
            var recipients = new HashSet<string>(user.Friends);
            if (channelId != "")
            {
                foreach (Account other in Users.Values.Where(u => u.SubscribedChannels.Contains(channelId)))
                {
                    recipients.Add(other.UserId);
                }
            }
            recipients.Remove(user.UserId);
            data["userId"] = user.UserId;
            string frame = Frame("status", data);
            Send(Sockets.Where(s => recipients.Contains(s.UserId)), frame);
        }

        public void SetOnline(Account user, bool isOnline)
        {
            if (user.IsOnline == isOnline)
            {
                return;
            }
            user.IsOnline = isOnline;
            Status(user, new JsonObject
            {
                ["state"] = isOnline ? "online" : "offline",
                ["isOnline"] = isOnline,
                ["channelId"] = CurrentChannel(user.UserId)
            });
        }
    }

    /// <summary>Reads of request JSON that accept what MiniJSON-style clients send.</summary>
    public static class J
    {
        public static string Str(JsonObject o, string key)
        {
            if (o == null || !(o[key] is JsonValue value))
            {
                return "";
            }
            if (value.TryGetValue(out string text))
            {
                return text;
            }
            JsonValueKind kind = value.GetValueKind();
            return kind == JsonValueKind.Number || kind == JsonValueKind.True || kind == JsonValueKind.False
                ? value.ToJsonString()
                : "";
        }

        public static bool Bool(JsonObject o, string key)
        {
            if (o == null || !(o[key] is JsonValue value))
            {
                return false;
            }
            switch (value.GetValueKind())
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.Number:
                    return value.ToJsonString() != "0";
                case JsonValueKind.String:
                    string text = Str(o, key).Trim().ToLowerInvariant();
                    return text == "true" || text == "1";
            }
            return false;
        }
    }
}
