// Stand-in for the game's REST API (Config.URL_API_SELFIE_APP): users, sessions, friends, messages, channels, rooms and content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public sealed class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One endpoint per path under production/. Any method is accepted and the JSON body is read
    /// whatever the method (the client sends bodies with GET). Replies are {"r":"s","data":{…}}
    /// or {"r":"e","e":"message"}.
    /// </summary>
    public sealed class Api
    {
        sealed class Call
        {
            public JsonObject Body;
            public Account User;
            public string Session;
        }

        readonly ServerState _state;
        readonly Dictionary<string, (bool needsSession, Func<Call, JsonObject> run)> _endpoints;

        static readonly string[] ProfileKeys =
        {
            "username", "discordUsername", "name", "urlPhoto", "gender", "about", "link", "latitude", "longitude",
            "age", "ageTimeStamp", "appVersioniOS", "appVersionAndroid"
        };

        public Api(ServerState state)
        {
            _state = state;
            _endpoints = new Dictionary<string, (bool, Func<Call, JsonObject>)>
            {
                ["user/connect"] = (false, Connect),
                ["password/forgot"] = (false, ForgotPassword),
                ["password/reset"] = (false, ResetPassword),
                ["email/request"] = (false, RequestEmail),
                ["email/verify"] = (false, VerifyEmail),
                ["user/exists"] = (false, UserExists),
                ["phone/auth"] = (false, AuthPhone),
                ["config/get"] = (false, GetConfig),
                ["channel/exists"] = (false, ChannelExists),
                ["time/get"] = (false, c => new JsonObject { ["timeInMilliSeconds"] = ServerState.Now() }),

                ["user/get"] = (true, GetUser),
                ["users/get"] = (true, SearchUsers),
                ["users/connected/get"] = (true, ConnectedUsers),
                ["user/set"] = (true, SetUser),
                ["user/wave"] = (true, WaveUser),
                ["friend/invite"] = (true, InviteFriend),
                ["invite/set"] = (true, SetInvite),
                ["invites/get"] = (true, c => UsersReply(c.User.InvitedBy, c.User)),
                ["friend/remove"] = (true, RemoveFriend),
                ["friends/get"] = (true, c => UsersReply(c.User.Friends, c.User)),
                ["block/add"] = (true, AddBlock),
                ["block/remove"] = (true, RemoveBlock),
                ["blocks/get"] = (true, c => UsersReply(c.User.Blocks, c.User)),
                ["block/by"] = (true, BlockedBy),
                ["flag/add"] = (true, FlagUser),
                ["connection/set"] = (true, SetConnection),
                ["notification/add"] = (true, AddNotification),
                ["notification/remove"] = (true, RemoveNotification),
                ["contacts/set"] = (true, SetContacts),
                ["contacts/get"] = (true, GetContacts),
                ["phone/set"] = (true, SetPhone),
                ["phone/verify"] = (true, VerifyPhone),
                ["phone/get"] = (true, c => new JsonObject { ["phone"] = c.User.Phone }),
                ["message/send"] = (true, SendMessage),
                ["messages/get"] = (true, GetMessages),
                ["message/remove"] = (true, RemoveMessage),
                ["channelevents/subscribe"] = (true, SubscribeChannelEvents),
                ["channelevents/unsubscribe"] = (true, UnsubscribeChannelEvents),
                ["channel/new"] = (true, NewChannel),
                ["channel/add"] = (true, AddChannel),
                ["channel/get"] = (true, GetChannel),
                ["channels/get"] = (true, GetChannels),
                ["channel/remove"] = (true, RemoveChannel),
                ["rooms/get"] = (true, GetRooms),
                ["room/get"] = (true, GetRoom),
                ["channelfilteruser/add"] = (true, AddChannelFilter),
                ["channelfilteruser/get"] = (true, GetChannelFilters),
                ["events/get"] = (true, GetEvents),
                ["content/new"] = (true, NewContent),
                ["content/get"] = (true, GetContent),
                ["user/content/add"] = (true, AddUserContent),
                ["user/content/get"] = (true, GetUserContent),
            };
        }

        public async Task Handle(HttpContext context, string path)
        {
            string endpoint = path.Trim('/');
            if (endpoint.StartsWith("production/") || endpoint == "production")
            {
                endpoint = endpoint.Substring("production".Length).Trim('/');
            }

            string text;
            using (var reader = new StreamReader(context.Request.Body))
            {
                text = await reader.ReadToEndAsync();
            }

            JsonObject reply;
            if (!_endpoints.TryGetValue(endpoint, out var entry))
            {
                context.Response.StatusCode = 404;
                reply = Error("unknown endpoint " + endpoint);
            }
            else
            {
                try
                {
                    var call = new Call { Body = ParseBody(text) };
                    lock (_state)
                    {
                        if (entry.needsSession)
                        {
                            Authenticate(context.Request, call);
                        }
                        reply = new JsonObject { ["r"] = "s", ["data"] = entry.run(call) ?? new JsonObject() };
                    }
                }
                catch (ApiException e)
                {
                    reply = Error(e.Message);
                }
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(reply.ToJsonString(ServerState.JsonOptions));
        }

        static JsonObject Error(string message)
        {
            return new JsonObject { ["r"] = "e", ["e"] = message };
        }

        static JsonObject ParseBody(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JsonObject();
            }
            try
            {
                return JsonNode.Parse(text) as JsonObject ?? throw new ApiException("the body is not a JSON object");
            }
            catch (JsonException)
            {
                throw new ApiException("the body is not valid JSON");
            }
        }

        /// <summary>Checks the "Cookie: userId=…;session=…" header the client sends.</summary>
        void Authenticate(HttpRequest request, Call call)
        {
            var cookies = new Dictionary<string, string>();
            foreach (string part in string.Join(";", request.Headers.Cookie.ToArray()).Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0)
                {
                    cookies[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
                }
            }
            cookies.TryGetValue("userId", out string userId);
            cookies.TryGetValue("session", out string session);
            Account user = _state.User(userId);
            if (user == null || string.IsNullOrEmpty(session) || !user.Sessions.Contains(session))
            {
                throw new ApiException("invalid session");
            }
            call.User = user;
            call.Session = session;
        }

        Account Other(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ApiException("missing userId");
            }
            return _state.User(userId) ?? throw new ApiException("user not found");
        }

        JsonObject UsersReply(IEnumerable<string> userIds, Account viewer)
        {
            return new JsonObject { ["users"] = _state.UsersJson(userIds, viewer) };
        }

        static JsonObject Ok()
        {
            return new JsonObject();
        }

        // ---------------------------------------------------------------- sign-up and sign-in

        JsonObject Connect(Call c)
        {
            string authType = J.Str(c.Body, "authType");
            Account user;
            if (authType == "e")
            {
                user = ConnectEmail(J.Str(c.Body, "authId").Trim().ToLowerInvariant(), J.Str(c.Body, "authToken"), J.Str(c.Body, "authAction"));
            }
            else if (authType == "p")
            {
                string phone = NormalizePhone(J.Str(c.Body, "authId"));
                string code = J.Str(c.Body, "authToken").Trim();
                if (code == "" || !_state.PhoneCodes.TryGetValue(phone, out string expected) || expected != code)
                {
                    throw new ApiException("invalid code");
                }
                _state.PhoneCodes.Remove(phone);
                user = _state.Users.Values.FirstOrDefault(u => u.Phone == phone) ?? NewAccount();
                user.Phone = phone;
            }
            else if (authType != "")
            {
                throw new ApiException("unknown authType " + authType);
            }
            else if (J.Str(c.Body, "userId") != "")
            {
                user = _state.User(J.Str(c.Body, "userId"));
                string session = J.Str(c.Body, "session");
                if (user == null || !user.Sessions.Contains(session))
                {
                    throw new ApiException("invalid session");
                }
                _state.SetOnline(user, true);
                return _state.UserJson(user, user, session);
            }
            else
            {
                user = NewAccount();
            }
            string newSession = ServerState.NewSession();
            user.Sessions.Add(newSession);
            _state.SetOnline(user, true);
            return _state.UserJson(user, user, newSession);
        }

        const int MinimumPasswordLength = 6;

        Account ConnectEmail(string email, string password, string action)
        {
            if (!email.Contains('@') || email.StartsWith("@") || email.EndsWith("@"))
            {
                throw new ApiException("invalid email");
            }
            if (password == "")
            {
                throw new ApiException("missing password");
            }
            Account user = _state.Users.Values.FirstOrDefault(u => u.Email == email);
            if (action == "signUp")
            {
                if (user != null)
                {
                    throw new ApiException("email already registered");
                }
                if (password.Length < MinimumPasswordLength)
                {
                    throw new ApiException("password must have at least " + MinimumPasswordLength + " characters");
                }
                user = NewAccount();
                user.Email = email;
                user.PasswordHash = ServerState.Hash(user.UserId, password);
                return user;
            }
            if (action == "signIn")
            {
                if (user == null)
                {
                    throw new ApiException("user not found");
                }
                if (user.PasswordHash != ServerState.Hash(user.UserId, password))
                {
                    throw new ApiException("wrong password");
                }
                return user;
            }
            throw new ApiException("unknown authAction " + action);
        }

        Account NewAccount()
        {
            var user = new Account { UserId = _state.NewUserId() };
            _state.Users[user.UserId] = user;
            return user;
        }

        static string NormalizePhone(string phone)
        {
            return new string(phone.Where(ch => char.IsDigit(ch) || ch == '+').ToArray());
        }

        Account EmailAccount(Call c)
        {
            string email = J.Str(c.Body, "authId").Trim().ToLowerInvariant();
            return _state.Users.Values.FirstOrDefault(u => u.Email == email && email != "") ?? throw new ApiException("user not found");
        }

        void SendEmailCode(string email)
        {
            string code = ServerState.NewDigits(6);
            _state.EmailCodes[email] = code;
            // No mail leaves this stub: the code is only stored in EmailCodes and printed on the
            // server console, so a tester reads it there to finish password/reset or email/verify,
            // unlike a live sign-in service, which has to deliver it to the user's inbox.
            Console.WriteLine("[Server] email code for " + email + ": " + code);
        }

        void CheckEmailCode(string email, string code)
        {
            if (code == "" || !_state.EmailCodes.TryGetValue(email, out string expected) || expected != code)
            {
                throw new ApiException("invalid code");
            }
            _state.EmailCodes.Remove(email);
        }

        JsonObject ForgotPassword(Call c)
        {
            SendEmailCode(EmailAccount(c).Email);
            return Ok();
        }

        JsonObject ResetPassword(Call c)
        {
            Account user = EmailAccount(c);
            string password = J.Str(c.Body, "authToken");
            if (password == "")
            {
                throw new ApiException("missing password");
            }
            CheckEmailCode(user.Email, J.Str(c.Body, "emailCode").Trim());
            user.PasswordHash = ServerState.Hash(user.UserId, password);
            user.Sessions.Clear();
            string session = ServerState.NewSession();
            user.Sessions.Add(session);
            return _state.UserJson(user, user, session);
        }

        JsonObject RequestEmail(Call c)
        {
            string email = J.Str(c.Body, "authId").Trim().ToLowerInvariant();
            if (!email.Contains('@'))
            {
                throw new ApiException("invalid email");
            }
            SendEmailCode(email);
            return Ok();
        }

        JsonObject VerifyEmail(Call c)
        {
            string email = J.Str(c.Body, "authId").Trim().ToLowerInvariant();
            CheckEmailCode(email, J.Str(c.Body, "emailCode").Trim());
            foreach (Account user in _state.Users.Values.Where(u => u.Email == email))
            {
                user.IsEmailVerified = true;
            }
            return Ok();
        }

        JsonObject UserExists(Call c)
        {
            string authId = J.Str(c.Body, "authId").Trim();
            string username = J.Str(c.Body, "username").Trim();
            bool exists;
            if (authId != "")
            {
                string email = authId.ToLowerInvariant();
                string phone = NormalizePhone(authId);
                exists = _state.Users.Values.Any(u => u.Email == email || (phone != "" && u.Phone == phone));
            }
            else if (username != "")
            {
                exists = FindByUsername(username) != null;
            }
            else
            {
                throw new ApiException("missing authId or username");
            }
            return new JsonObject { ["isUserExists"] = exists };
        }

        Account FindByUsername(string username)
        {
            return _state.Users.Values.FirstOrDefault(u => string.Equals(J.Str(u.Profile, "username"), username, StringComparison.OrdinalIgnoreCase));
        }

        JsonObject AuthPhone(Call c)
        {
            string phone = NormalizePhone(J.Str(c.Body, "phone"));
            if (phone == "")
            {
                throw new ApiException("missing phone");
            }
            string code = ServerState.NewDigits(6);
            _state.PhoneCodes[phone] = code;
            // No SMS is sent here: the sign-in code is only kept in PhoneCodes and printed on the
            // server console, where it must be read to finish a user/connect call with authType
            // "p".
            Console.WriteLine("[Server] sign-in code for phone " + phone + ": " + code);
            return Ok();
        }

        JsonObject SetPhone(Call c)
        {
            string phone = NormalizePhone(J.Str(c.Body, "phone"));
            if (phone == "")
            {
                throw new ApiException("missing phone");
            }
            c.User.PendingPhone = phone;
            c.User.PendingPhoneCode = ServerState.NewDigits(4);
            // The four-digit verification code is likewise only printed on the console, never
            // texted to the phone, so phone/verify can be completed only by someone who sees the
            // server output.
            Console.WriteLine("[Server] verification code for phone " + phone + ": " + c.User.PendingPhoneCode);
            return Ok();
        }

        JsonObject VerifyPhone(Call c)
        {
            string code = J.Str(c.Body, "phoneCode").Trim();
            if (c.User.PendingPhone == "" || code != c.User.PendingPhoneCode)
            {
                throw new ApiException("invalid code");
            }
            if (_state.Users.Values.Any(u => u != c.User && u.Phone == c.User.PendingPhone))
            {
                throw new ApiException("phone already in use");
            }
            c.User.Phone = c.User.PendingPhone;
            c.User.PendingPhone = "";
            c.User.PendingPhoneCode = "";
            return Ok();
        }

        JsonObject GetConfig(Call c)
        {
            string os = J.Str(c.Body, "os");
            if (os == "banubaClientToken")
            {
                throw new ApiException("no client token configured");
            }
            string version = Environment.GetEnvironmentVariable("STUB_APP_VERSION");
            return new JsonObject { ["os"] = os, ["appVersion"] = string.IsNullOrEmpty(version) ? "0" : version };
        }

        // ---------------------------------------------------------------- profiles

        JsonObject GetUser(Call c)
        {
            string userId = J.Str(c.Body, "userId");
            Account user = userId == "" ? c.User : Other(userId);
            return _state.UserJson(user, c.User, user == c.User ? c.Session : null);
        }

        JsonObject SearchUsers(Call c)
        {
            string search = J.Str(c.Body, "search").Trim().ToLowerInvariant();
            if (search == "")
            {
                return UsersReply(new string[0], c.User);
            }
            IEnumerable<string> found = _state.Users.Values
                .Where(u => u != c.User && !_state.IsBlockedEitherWay(u, c.User))
                .Where(u => J.Str(u.Profile, "username").ToLowerInvariant().Contains(search)
                    || J.Str(u.Profile, "name").ToLowerInvariant().Contains(search)
                    || u.UserId == J.Str(c.Body, "search").Trim())
                .Take(50)
                .Select(u => u.UserId);
            return UsersReply(found, c.User);
        }

        JsonObject ConnectedUsers(Call c)
        {
            IEnumerable<string> online = _state.Users.Values
                .Where(u => u != c.User && u.IsOnline && !_state.IsBlockedEitherWay(u, c.User))
                .Take(50)
                .Select(u => u.UserId);
            return UsersReply(online, c.User);
        }

        JsonObject SetUser(Call c)
        {
            string userId = J.Str(c.Body, "userId");
            if (userId != "" && userId != c.User.UserId)
            {
                throw new ApiException("cannot change another user");
            }
            if (c.Body.ContainsKey("username"))
            {
                string username = J.Str(c.Body, "username").Trim();
                Account holder = username == "" ? null : FindByUsername(username);
                if (holder != null && holder != c.User)
                {
                    throw new ApiException("username already taken");
                }
            }
            foreach (string key in ProfileKeys.Where(c.Body.ContainsKey))
            {
                JsonNode value = c.Body[key];
                if (value == null || (value is JsonValue v && v.GetValueKind() == JsonValueKind.String && J.Str(c.Body, key) == ""))
                {
                    c.User.Profile.Remove(key);
                }
                else
                {
                    c.User.Profile[key] = value.DeepClone();
                }
            }
            return _state.UserJson(c.User, c.User, c.Session);
        }

        JsonObject WaveUser(Call c)
        {
            Account other = Other(J.Str(c.Body, "wavedUserId"));
            if (_state.IsBlockedEitherWay(other, c.User))
            {
                throw new ApiException("user is blocked");
            }
            return Ok();
        }

        // ---------------------------------------------------------------- friends, invites, blocks

        JsonObject InviteFriend(Call c)
        {
            Account other = Other(J.Str(c.Body, "invitedUserId"));
            if (other == c.User)
            {
                throw new ApiException("cannot invite yourself");
            }
            if (_state.IsBlockedEitherWay(other, c.User))
            {
                throw new ApiException("user is blocked");
            }
            if (c.User.Friends.Contains(other.UserId))
            {
                throw new ApiException("already friends");
            }
            if (c.User.InvitedBy.Contains(other.UserId))
            {
                // Both invited each other: that is an accepted invite.
                MakeFriends(c.User, other);
                return Ok();
            }
            other.InvitedBy.Add(c.User.UserId);
            _state.Push(other.UserId, "invite", new JsonObject
            {
                ["state"] = "inviting",
                ["userId"] = c.User.UserId,
                ["invitingUserId"] = c.User.UserId,
                ["invitedUserId"] = other.UserId
            });
            return Ok();
        }

        JsonObject SetInvite(Call c)
        {
            Account inviting = Other(J.Str(c.Body, "invitingUserId"));
            if (!c.User.InvitedBy.Remove(inviting.UserId))
            {
                throw new ApiException("no invite from this user");
            }
            if (J.Bool(c.Body, "isAcceptInvite"))
            {
                MakeFriends(c.User, inviting);
            }
            return Ok();
        }

        /// <summary>The accepting user makes friends with the one who invited; the latter hears of it.</summary>
        void MakeFriends(Account accepting, Account inviting)
        {
            accepting.InvitedBy.Remove(inviting.UserId);
            inviting.InvitedBy.Remove(accepting.UserId);
            accepting.Friends.Add(inviting.UserId);
            inviting.Friends.Add(accepting.UserId);
            _state.Push(inviting.UserId, "invite", new JsonObject
            {
                ["state"] = "friend",
                ["userId"] = accepting.UserId,
                ["invitingUserId"] = inviting.UserId,
                ["invitedUserId"] = accepting.UserId
            });
        }

        JsonObject RemoveFriend(Call c)
        {
            Account other = Other(J.Str(c.Body, "friendUserId"));
            if (!c.User.Friends.Contains(other.UserId))
            {
                throw new ApiException("not friends");
            }
            Unfriend(c.User, other);
            return Ok();
        }

        void Unfriend(Account user, Account other)
        {
            user.Friends.Remove(other.UserId);
            other.Friends.Remove(user.UserId);
            _state.Push(other.UserId, "invite", new JsonObject
            {
                ["state"] = "unfriend",
                ["userId"] = user.UserId,
                ["invitingUserId"] = user.UserId,
                ["invitedUserId"] = other.UserId
            });
        }

        JsonObject AddBlock(Call c)
        {
            Account other = Other(J.Str(c.Body, "blockUserId"));
            if (other == c.User)
            {
                throw new ApiException("cannot block yourself");
            }
            c.User.Blocks.Add(other.UserId);
            c.User.InvitedBy.Remove(other.UserId);
            other.InvitedBy.Remove(c.User.UserId);
            if (c.User.Friends.Contains(other.UserId))
            {
                Unfriend(c.User, other);
            }
            _state.Push(other.UserId, "block", new JsonObject { ["userId"] = c.User.UserId, ["blockUserId"] = other.UserId });
            return Ok();
        }

        JsonObject RemoveBlock(Call c)
        {
            if (!c.User.Blocks.Remove(J.Str(c.Body, "blockUserId")))
            {
                throw new ApiException("user is not blocked");
            }
            return Ok();
        }

        JsonObject BlockedBy(Call c)
        {
            Account other = Other(J.Str(c.Body, "blockUserId"));
            return new JsonObject { ["isBlockedBy"] = other.Blocks.Contains(c.User.UserId) };
        }

        JsonObject FlagUser(Call c)
        {
            Account other = Other(J.Str(c.Body, "flagUserId"));
            _state.Flags[other.UserId] = _state.Flags.GetValueOrDefault(other.UserId) + 1;
            return new JsonObject { ["flags"] = _state.Flags[other.UserId] };
        }

        JsonObject SetConnection(Call c)
        {
            string connectionId = J.Str(c.Body, "connectionId");
            if (connectionId == "")
            {
                throw new ApiException("missing connectionId");
            }
            c.User.Connections[connectionId] = J.Str(c.Body, "channelId");
            return Ok();
        }

        JsonObject AddNotification(Call c)
        {
            string token = J.Str(c.Body, "token");
            if (token == "")
            {
                throw new ApiException("missing token");
            }
            string type = J.Str(c.Body, "type");
            // The ARN is made up in this stub from the type and a hash of the user and token, and
            // nothing is registered with a push service, so no notification ever reaches the
            // device; real SNS endpoint ARNs begin with arn:aws:sns and name a region and account.
            string arn = "arn:stub:sns:" + (type == "" ? "unknown" : type) + ":" + ServerState.Hash(c.User.UserId, token).Substring(0, 16);
            _state.Notifications[arn] = c.User.UserId;
            return new JsonObject { ["arn"] = arn };
        }

        JsonObject RemoveNotification(Call c)
        {
            string arn = J.Str(c.Body, "arn");
            if (!_state.Notifications.TryGetValue(arn, out string owner) || owner != c.User.UserId)
            {
                throw new ApiException("unknown arn");
            }
            _state.Notifications.Remove(arn);
            return Ok();
        }

        JsonObject SetContacts(Call c)
        {
            if (!(c.Body["contacts"] is JsonArray contacts))
            {
                throw new ApiException("missing contacts");
            }
            c.User.Contacts = (JsonArray)contacts.DeepClone();
            return new JsonObject { ["count"] = contacts.Count };
        }

        /// <summary>The stored contacts: n name, P the owner's phone, p the contact's phone, plus the userId of a user with that phone.</summary>
        JsonObject GetContacts(Call c)
        {
            var list = new JsonArray();
            foreach (JsonObject contact in c.User.Contacts.OfType<JsonObject>())
            {
                string phone = NormalizePhone(J.Str(contact, "p"));
                var o = new JsonObject { ["n"] = J.Str(contact, "n"), ["P"] = c.User.Phone, ["p"] = J.Str(contact, "p") };
                Account user = phone == "" ? null : _state.Users.Values.FirstOrDefault(u => u.Phone == phone);
                if (user != null)
                {
                    o["userId"] = user.UserId;
                }
                list.Add(o);
            }
            return new JsonObject { ["contacts"] = list };
        }

        // ---------------------------------------------------------------- messages

        /// <summary>
        /// Stores the message and pushes it to the recipient's sockets. The recipient need not be a
        /// known user: the feedback form writes to a fixed id (Config.FEEDBACK_USERID).
        /// </summary>
        JsonObject SendMessage(Call c)
        {
            string toUserId = J.Str(c.Body, "toUserId");
            string text = J.Str(c.Body, "message");
            if (toUserId == "")
            {
                throw new ApiException("missing toUserId");
            }
            if (text == "")
            {
                throw new ApiException("empty message");
            }
            Account to = _state.User(toUserId);
            if (to != null && _state.IsBlockedEitherWay(to, c.User))
            {
                throw new ApiException("user is blocked");
            }
            var message = new JsonObject
            {
                ["messageId"] = ServerState.NewId(),
                ["fromUserId"] = c.User.UserId,
                ["toUserId"] = toUserId,
                ["message"] = text,
                ["name"] = J.Str(c.User.Profile, "name") != "" ? J.Str(c.User.Profile, "name") : J.Str(c.User.Profile, "username"),
                ["timestamp"] = ServerState.Now()
            };
            _state.Messages.Add(message);
            var pushed = (JsonObject)message.DeepClone();
            pushed["state"] = "new";
            _state.Push(toUserId, "message", pushed);
            return new JsonObject { ["messageId"] = message["messageId"].DeepClone(), ["timestamp"] = message["timestamp"].DeepClone() };
        }

        /// <summary>The conversation with fromUserId (both directions), oldest first; all of the user's messages without it.</summary>
        JsonObject GetMessages(Call c)
        {
            string other = J.Str(c.Body, "fromUserId");
            string me = c.User.UserId;
            var list = new JsonArray();
            foreach (JsonObject m in _state.Messages)
            {
                string from = J.Str(m, "fromUserId");
                string to = J.Str(m, "toUserId");
                bool mine = from == me || to == me;
                if (mine && (other == "" || from == other || to == other))
                {
                    list.Add(m.DeepClone());
                }
            }
            return new JsonObject { ["messages"] = list };
        }

        JsonObject RemoveMessage(Call c)
        {
            string messageId = J.Str(c.Body, "messageId");
            JsonObject message = _state.Messages.FirstOrDefault(m => J.Str(m, "messageId") == messageId);
            if (message == null || J.Str(message, "fromUserId") != c.User.UserId)
            {
                throw new ApiException("message not found");
            }
            _state.Messages.Remove(message);
            return Ok();
        }

        // ---------------------------------------------------------------- channels and rooms

        JsonObject SubscribeChannelEvents(Call c)
        {
            c.User.SubscribedChannels.Clear();
            foreach (string channelId in J.Str(c.Body, "channelIds").Split(',').Select(s => s.Trim()).Where(s => s != ""))
            {
                c.User.SubscribedChannels.Add(channelId);
            }
            return new JsonObject { ["count"] = c.User.SubscribedChannels.Count };
        }

        JsonObject UnsubscribeChannelEvents(Call c)
        {
            c.User.SubscribedChannels.Clear();
            return Ok();
        }

        JsonObject NewChannel(Call c)
        {
            var record = new ChannelRecord { ChannelId = _state.NewChannelId(), OwnerId = c.User.UserId };
            _state.Channels[record.ChannelId] = record;
            return new JsonObject { ["channelId"] = record.ChannelId };
        }

        /// <summary>Registers the channel the client describes under a fresh room code, which it answers as channelId.</summary>
        JsonObject AddChannel(Call c)
        {
            var fields = (JsonObject)c.Body.DeepClone();
            fields.Remove("channelId");
            fields.Remove("users");
            var record = new ChannelRecord { ChannelId = _state.NewRoomCode(), OwnerId = c.User.UserId, Fields = fields };
            _state.Channels[record.ChannelId] = record;
            return new JsonObject { ["channelId"] = record.ChannelId };
        }

        JsonObject ChannelExists(Call c)
        {
            return new JsonObject { ["isChannelExists"] = _state.Channels.ContainsKey(J.Str(c.Body, "channelId")) };
        }

        /// <summary>By channelId, or by userId: the channel that user is in now (joining a friend).</summary>
        JsonObject GetChannel(Call c)
        {
            string channelId = J.Str(c.Body, "channelId");
            if (channelId == "")
            {
                Account other = Other(J.Str(c.Body, "userId"));
                if (_state.IsBlockedEitherWay(other, c.User))
                {
                    throw new ApiException("user is blocked");
                }
                channelId = _state.CurrentChannel(other.UserId);
                if (channelId == "")
                {
                    throw new ApiException("user is not in a channel");
                }
            }
            return _state.ChannelJson(channelId, c.User) ?? throw new ApiException("channel not found");
        }

        JsonObject GetChannels(Call c)
        {
            string filter = J.Str(c.Body, "channelFilter");
            var list = new JsonArray();
            foreach (ChannelRecord record in _state.Channels.Values)
            {
                if (filter == "" || string.Equals(J.Str(record.Fields, "channelFilter"), filter, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(_state.ChannelJson(record.ChannelId, c.User));
                }
            }
            return new JsonObject { ["channels"] = list };
        }

        JsonObject RemoveChannel(Call c)
        {
            string channelId = J.Str(c.Body, "channelId");
            if (!_state.Channels.TryGetValue(channelId, out ChannelRecord record))
            {
                throw new ApiException("channel not found");
            }
            if (record.OwnerId != c.User.UserId)
            {
                throw new ApiException("not the channel's owner");
            }
            _state.Channels.Remove(channelId);
            return Ok();
        }

        /// <summary>
        /// Rooms are the registered channels grouped by their roomId; a room takes its name, filter
        /// and photo from its channels (roomName, channelFilter, channelFilterName, roomUrlPhoto).
        /// </summary>
        List<JsonObject> Rooms(Account viewer)
        {
            var rooms = new List<JsonObject>();
            foreach (var group in _state.Channels.Values.Where(r => J.Str(r.Fields, "roomId") != "").GroupBy(r => J.Str(r.Fields, "roomId")))
            {
                Func<string, string> first = key => group.Select(r => J.Str(r.Fields, key)).FirstOrDefault(v => v != "") ?? "";
                var channels = new JsonArray();
                var userIds = new List<string>();
                foreach (ChannelRecord record in group)
                {
                    channels.Add(_state.ChannelJson(record.ChannelId, viewer));
                    userIds.AddRange(_state.ChannelUserIds(record.ChannelId));
                }
                rooms.Add(new JsonObject
                {
                    ["roomId"] = group.Key,
                    ["roomName"] = first("roomName") != "" ? first("roomName") : group.Key,
                    ["roomFilter"] = first("channelFilter"),
                    ["roomFilterName"] = first("channelFilterName"),
                    ["roomUrlPhoto"] = first("roomUrlPhoto"),
                    ["channels"] = channels,
                    ["users"] = _state.UsersJson(userIds.Distinct(), viewer)
                });
            }
            return rooms;
        }

        JsonObject GetRooms(Call c)
        {
            string filter = J.Str(c.Body, "roomFilter");
            var list = new JsonArray();
            foreach (JsonObject room in Rooms(c.User))
            {
                if (filter == "" || string.Equals(J.Str(room, "roomFilter"), filter, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(room);
                }
            }
            return new JsonObject { ["rooms"] = list };
        }

        JsonObject GetRoom(Call c)
        {
            string roomId = J.Str(c.Body, "roomId");
            return Rooms(c.User).FirstOrDefault(r => J.Str(r, "roomId") == roomId) ?? throw new ApiException("room not found");
        }

        /// <summary>A club code is valid when some registered channel carries it as channelFilter.</summary>
        JsonObject FilterJson(string code)
        {
            ChannelRecord record = _state.Channels.Values.FirstOrDefault(r => string.Equals(J.Str(r.Fields, "channelFilter"), code, StringComparison.OrdinalIgnoreCase));
            if (record == null)
            {
                return null;
            }
            var o = new JsonObject { ["channelFilter"] = J.Str(record.Fields, "channelFilter") };
            foreach (string key in new[] { "channelFilterName", "channelFilterUrlPhoto" })
            {
                string value = _state.Channels.Values
                    .Where(r => string.Equals(J.Str(r.Fields, "channelFilter"), code, StringComparison.OrdinalIgnoreCase))
                    .Select(r => J.Str(r.Fields, key)).FirstOrDefault(v => v != "") ?? "";
                if (value != "")
                {
                    o[key] = value;
                }
            }
            return o;
        }

        JsonObject AddChannelFilter(Call c)
        {
            string code = J.Str(c.Body, "channelFilter").Trim();
            JsonObject filter = code == "" ? null : FilterJson(code);
            if (filter == null)
            {
                throw new ApiException("invalid code");
            }
            string canonical = J.Str(filter, "channelFilter");
            if (!c.User.ChannelFilters.Contains(canonical))
            {
                c.User.ChannelFilters.Add(canonical);
            }
            return filter;
        }

        JsonObject GetChannelFilters(Call c)
        {
            var list = new JsonArray();
            foreach (string code in c.User.ChannelFilters)
            {
                list.Add(FilterJson(code) ?? new JsonObject { ["channelFilter"] = code });
            }
            return new JsonObject { ["channelFilters"] = list };
        }

        /// <summary>Events are the registered channels that carry an eventName.</summary>
        JsonObject GetEvents(Call c)
        {
            string filter = J.Str(c.Body, "eventFilter");
            var list = new JsonArray();
            foreach (ChannelRecord record in _state.Channels.Values.Where(r => J.Str(r.Fields, "eventName") != ""))
            {
                string eventFilter = J.Str(record.Fields, "eventFilter") != "" ? J.Str(record.Fields, "eventFilter") : J.Str(record.Fields, "channelFilter");
                if (filter != "" && !string.Equals(eventFilter, filter, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                list.Add(new JsonObject
                {
                    ["channelId"] = record.ChannelId,
                    ["eventDescription"] = J.Str(record.Fields, "eventDescription"),
                    ["eventFilter"] = eventFilter,
                    ["eventId"] = J.Str(record.Fields, "eventId") != "" ? J.Str(record.Fields, "eventId") : record.ChannelId,
                    ["eventName"] = J.Str(record.Fields, "eventName"),
                    ["eventUrlInfo"] = J.Str(record.Fields, "eventUrlInfo"),
                    ["eventUrlPromo"] = J.Str(record.Fields, "eventUrlPromo"),
                    ["roomId"] = J.Str(record.Fields, "roomId")
                });
            }
            return new JsonObject { ["events"] = list };
        }

        // ---------------------------------------------------------------- content

        /// <summary>
        /// Hands out the URL a new upload goes to: https://&lt;bucket&gt;.s3.us-east-1.amazonaws.com/&lt;key&gt;.
        /// The client uploads under the URL's last path segment (Path.GetFileName), so the key is
        /// that one segment.
        /// </summary>
        JsonObject NewContent(Call c)
        {
            string bucket = J.Str(c.Body, "bucket").Trim().ToLowerInvariant();
            if (bucket == "" || !bucket.All(ch => char.IsAsciiLetterLower(ch) || char.IsAsciiDigit(ch) || ch == '-' || ch == '.'))
            {
                throw new ApiException("invalid bucket");
            }
            string extension = J.Str(c.Body, "extension").Trim().TrimStart('.');
            if (!extension.All(char.IsAsciiLetterOrDigit))
            {
                throw new ApiException("invalid extension");
            }
            string contentId = ServerState.NewId();
            string key = extension == "" ? contentId : contentId + "." + extension;
            var record = new JsonObject
            {
                ["contentId"] = contentId,
                ["bucket"] = bucket,
                ["key"] = key,
                ["extension"] = extension,
                ["url"] = "https://" + bucket + StubServer.S3HostSuffix + "/" + key,
                ["userId"] = c.User.UserId,
                ["timestamp"] = ServerState.Now()
            };
            _state.ContentRecords[contentId] = record;
            return (JsonObject)record.DeepClone();
        }

        JsonObject GetContent(Call c)
        {
            string contentId = J.Str(c.Body, "contentId");
            if (!_state.ContentRecords.TryGetValue(contentId, out JsonObject record))
            {
                throw new ApiException("content not found");
            }
            var o = (JsonObject)record.DeepClone();
            o["isUploaded"] = _state.Files.ContainsKey(J.Str(record, "bucket") + StubServer.S3HostSuffix + "/" + J.Str(record, "key"));
            return o;
        }

        /// <summary>Replaces the user's whole content document for appId (the client sends it back in full).</summary>
        JsonObject AddUserContent(Call c)
        {
            string appId = J.Str(c.Body, "appId");
            if (appId == "")
            {
                throw new ApiException("missing appId");
            }
            if (!(c.Body["content"] is JsonObject content))
            {
                throw new ApiException("missing content");
            }
            c.User.Content[appId] = (JsonObject)content.DeepClone();
            return (JsonObject)content.DeepClone();
        }

        JsonObject GetUserContent(Call c)
        {
            string appId = J.Str(c.Body, "appId");
            if (appId == "")
            {
                throw new ApiException("missing appId");
            }
            return c.User.Content.TryGetValue(appId, out JsonObject content) ? (JsonObject)content.DeepClone() : new JsonObject();
        }
    }
}
