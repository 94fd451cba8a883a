/*
 * Drives the DorreRel app end to end through a Start handle, which takes text commands (taps,
 * field assignments, "? " queries) and reports what the app shows. Other users are either Peer
 * processes running the same app or accounts made by POSTing JSON to the server's API with a
 * session cookie. The server's state is read, and sometimes changed, directly under its own lock.
 * Static globals are cleared before and after each test, and most tests first sign up a fresh,
 * uniquely named user with SignUp and wait for the lobby to join that user's channel. The
 * "PlayerLoop" collection keeps xUnit from running these tests in parallel with others in that
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DorreRel;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using ServerState = Server.ServerState;

namespace Program.Tests
{
    // The party-video app from the start: sign-in, the lobby's channel, friends, messages, rooms, games, profile and
    // the small screens. The other users are a Peer process or accounts made through the stand-in server's API.
    [Collection("PlayerLoop")]
    public class DorreRelAppTests : IDisposable
    {
        /// <summary>
        /// Prefix that Of puts in place of a leading "."; for example ".onTapSignUp()" becomes
        /// "DorreRelAuth.onTapSignUp()".
        /// </summary>
        const string Auth = "DorreRelAuth.";
        /// <summary>
        /// One static client serves the Api calls and the image upload in the club test, for every
        /// test in the class.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        // Each test is a fresh start of the app: no socket or session state is left from the one before.
        public DorreRelAppTests() => Reset();

        /// <summary>
        /// Clearing again on dispose means the last test does not leave a connection or channel id
        /// behind either.
        /// </summary>
        public void Dispose() => Reset();

        /// <summary>
        /// Disconnects first and then clears the flags and ids the tests wait on; with channelId
        /// back to "", InChannel stays false until a new channel is actually joined.
        /// </summary>
        static void Reset()
        {
            NetworkAPIManager.disconnect();
            Globals.isConnecting = Globals.isReconnecting = Globals.isLostConnection = Globals.isPlayingGame = Globals.isJoinedRoom = false;
            Globals.channelId = Globals.urlDeepLink = Globals.clubFilter = "";
            // The debug-view test turns this on, so it is switched off again for the next test.
            Config.IS_DEBUG = false;
        }

        /// <summary>
        /// Pulls the private static "server" field out of Start by reflection, gets ServerState
        /// from its services, and runs the lambda while holding the lock on that state object.
        /// Tests also use it to change state; those lambdas return 0 only because a result type is
        /// required.
        /// </summary>
        static T Read<T>(Func<ServerState, T> read)
        {
            var state = (ServerState)((WebApplication)typeof(Start).GetField("server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                .Services.GetService(typeof(ServerState));
            lock (state) return read(state);
        }

        /// <summary>
        /// Sends the commands one after another, each expanded by Of, without waiting for anything
        /// between them.
        /// </summary>
        static void Do(Start start, params string[] commands) { foreach (string command in commands) start.Do(Of(command)); }

        // A query or command that starts with "." is DorreRelAuth's.
        static string Of(string path) => path.StartsWith(".") ? Auth + path.Substring(1) : path;

        /// <summary>
        /// WaitFor is handed the expected text with the query, and whatever it returns is asserted
        /// equal to it, so a value that never appears fails with the last one seen.
        /// </summary>
        static void Shows(Start start, string query, string expected) => Assert.Equal(expected, start.WaitFor("? " + Of(query), expected));

        // A click or a typing, then what it shows.
        static void Then(Start start, string command, string query, string expected)
        {
            start.Do(Of(command));
            Shows(start, query, expected);
        }

        /// <summary>
        /// A single query with no waiting, for values that must already hold once the preceding
        /// command has run.
        /// </summary>
        static void Is(Start start, string query, string expected) => Assert.Equal(expected, start.Do("? " + Of(query)));

        /// <summary>
        /// Runs the player loop until the condition holds or the time runs out (5 seconds unless
        /// given), and fails the test if it never held.
        /// </summary>
        static void Until(Func<bool> condition, float seconds = 5) => Assert.True(PlayerLoop.RunUntil(condition, seconds));

        /// <summary>
        /// The first 8 hex digits of a GUID in "N" format, which has no hyphens; it keeps emails
        /// and usernames apart across tests and runs.
        /// </summary>
        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Five commands: the first two only navigate to the email page and the last three fill it
        /// in and submit. Tests use Take(2) and Skip(2) to split the sequence at that point.
        /// </summary>
        static string[] EmailSignUp(string email) => new[] { ".onTapRegularSignUp()", ".onTapGoToEmailSignUpPage()",
            ".authEmailInputField = " + email, ".authPasswordField = secret123", ".onTapSignUp()" };

        /// <summary>
        /// Age is always 21 here, above the age that checkForValidAge rejects in the sign-up test.
        /// </summary>
        static string[] Profile(string username, string name) => new[] { ".authUsernameInputField = " + username, ".authAgeInputField = 21",
            ".authFullNameInputField = " + name, ".onTapContinueProfile()" };

        static readonly string[] Permissions = { ".onTapSkipContacts()", ".onTapNextPermissions()" };

        /// <summary>
        /// Returns only once the version check has passed, so every caller starts on the sign-in
        /// screens.
        /// </summary>
        static Start Started()
        {
            var start = new Start("DorreRel");
            Shows(start, ".checkedVersion", "True");
            return start;
        }

        // Signs a new user up by email and waits until the lobby has joined the user's own channel.
        static Start SignUp(string username)
        {
            Start start = Started();
            Do(start, EmailSignUp(username + "@example.com"));
            // Waits for the server to hand out a user id before filling in the profile.
            Until(() => Globals.user.userId != "");
            Do(start, Profile(username, "Ann Lee"));
            // The permissions step comes only after the server holds the username in the profile.
            Until(() => Read(s => s.User(Globals.user.userId).Profile["username"] != null));
            Do(start, Permissions);
            // Joining the channel can take longer than the default wait, so this allows 10
            // seconds.
            Until(() => InChannel(Globals.user.userId, Globals.channelId), 10);
            return start;
        }

        /// <summary>
        /// With an empty channel id the server is not consulted at all. Otherwise the check is that
        /// the server has a socket for this user in that channel.
        /// </summary>
        static bool InChannel(string userId, string channelId) => channelId != "" && Read(s => s.Sockets.Any(c => c.UserId == userId && c.ChannelId == channelId));

        // Another user's side in its own process, opened with a link to the current channel and signed up.
        static Peer PeerInChannel(out string peerId)
        {
            // The link "c=<channel>" is in the environment only while the Peer is being created,
            // and it is cleared right after so later Starts do not pick it up.
            Environment.SetEnvironmentVariable("STUB_DEEP_LINK", "c=" + Globals.channelId);
            var peer = new Peer("DorreRel");
            Environment.SetEnvironmentVariable("STUB_DEEP_LINK", null);
            string username = "bob" + Unique();
            // The peer is given its whole script at once, with its own "wait" steps between pages;
            // this side does not wait per step.
            foreach (string command in new[] { "wait 2" }.Concat(EmailSignUp(username + "@example.com")).Concat(new[] { "wait 1" })
                .Concat(Profile(username, "Bob Ray")).Concat(new[] { "wait 1" }).Concat(Permissions)) peer.Do(Of(command));
            // The peer's sign-up and join run in another process, so this allows up to 40 seconds
            // for the room to list two ids.
            Until(() => DorreRelRoom.instance.uids.Count == 2, 40);
            // Single fails unless exactly one id in the room differs from the current user's.
            peerId = DorreRelRoom.instance.uids.Single(id => id != Globals.user.userId);
            return peer;
        }

        /// <summary>
        /// Posts synchronously to the API under the production path, asserts that the reply's "r"
        /// is "s", and returns its "data" object. Any other reply fails the test here.
        /// </summary>
        static JsonObject Api(string path, object body, string cookie = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, StubNetwork.Server + "/api.selfie.example/production/" + path) { Content = JsonContent.Create(body) };
            if (cookie != null) request.Headers.Add("Cookie", cookie);
            var reply = (JsonObject)JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
            Assert.Equal("s", (string)reply["r"]);
            return (JsonObject)reply["data"];
        }

        // Another user, made through the API (online from its sign-up): its id and the cookie its requests carry.
        static (string id, string cookie) Account(string username)
        {
            JsonObject user = Api("user/connect", new { authType = "e", authId = username + "@example.com", authToken = "secret123", authAction = "signUp" });
            // The same "userId=…;session=…" form is built from Globals.user in Befriend, so both
            // sides authenticate the same way.
            string cookie = "userId=" + user["userId"] + ";session=" + user["session"];
            // The display name becomes "Bo " plus the username; for example Account("bo1a2b3c4d")
            // shows as "Bo bo1a2b3c4d", which is the text the tests look for.
            Api("user/set", new { username, name = "Bo " + username }, cookie);
            return ((string)user["userId"], cookie);
        }

        /// <summary>
        /// Both halves go through the API: the other account invites the current user, and the
        /// current user accepts with its own session. No tap in the app is involved.
        /// </summary>
        static void Befriend((string id, string cookie) other)
        {
            Api("friend/invite", new { invitedUserId = Globals.user.userId }, other.cookie);
            Api("invite/set", new { invitingUserId = other.id, isAcceptInvite = true }, "userId=" + Globals.user.userId + ";session=" + Globals.user.session);
        }

        /// <summary>
        /// Skips null entries in the list. Returns null when no cell shows that user, and tests
        /// wait on that to see a removal.
        /// </summary>
        static UserCell Cell(string userId) => FriendsManager.instance.userCells.FirstOrDefault(c => c != null && c.getUser().userId == userId);

        /// <summary>
        /// Calls the button's onClick listeners directly instead of simulating a pointer event.
        /// </summary>
        static void Tap(GameObject button) => button.GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// Text of the i-th message row under messageContent, in display order.
        /// </summary>
        static string Bubble(int i) => UIMessagesController.instance.messageContent.GetChild(i).Find("messageContainer/expander/userMessageText")
            .GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// A 4×3 texture as PNG bytes; the club test later recognises the downloaded promo by its
        /// width of 4.
        /// </summary>
        static byte[] Png() => new Texture2D(4, 3).EncodeToPNG();

        [Fact]
        public void TheStartChecksTheVersionThenShowsSignInOrResumesTheSessionInTheLobby()
        {
            // With app version "99" the version check shows the update warning, and after 1.5
            // seconds the input fields still refuse taps.
            var start = new Start("DorreRel", appVersion: "99");
            Shows(start, ".updateVersionWarningGroup", "True");
            start.Wait(1.5f);
            Is(start, ".canTapInputFields", "False");

            start = Started();
            Shows(start, ".canTapInputFields", "True");
            Is(start, ".updateVersionWarningGroup", "False");
            Shows(start, "SplashScreenController.circleTransition", "True");
            Then(start, "CircleTransition.hideSplashScreen()", "SplashScreenController.splashScreenCanvas", "False");

            // Signs up, then resets the globals and starts again from the first Start's Data. The
            // new Start must resume as authenticated and rejoin a channel for the same user id
            // without any sign-in commands.
            string data = SignUp("ann" + Unique()).Data, userId = Globals.user.userId;
            Reset();
            start = new Start("DorreRel", data);
            Shows(start, ".isAuthenticated", "True");
            Until(() => InChannel(userId, Globals.channelId), 10);
        }

        [Fact]
        public void EmailSignUpChecksTheEmailPasswordUsernameAndAgeThenJoinsItsOwnChannel()
        {
            string taken = "taken" + Unique(), username = "ann" + Unique();
            Start start = Started();
            // Creates the "taken" account through the API so that its email and username already
            // exist on the server.
            Account(taken);
            // Take(2) only moves to the email page; the field checks below are then run one by
            // one.
            Do(start, EmailSignUp(username + "@example.com").Take(2).ToArray());
            // Each row is a check command, the field it should change, and the value that field
            // should show.
            foreach (var (command, shown, expected) in new[]
            {
                ("checkForValidEmail(" + taken + "@example.com)", "emailExistsWarning.state", "valid_email_warning_animIn"),
                ("checkForValidEmail(" + username + "@example.com)", "emailCheck", "True"), ("checkForValidPassword(short)", "passwordCheck", "False"),
                ("checkForValidPassword(secret123)", "signUpContinueButton.state", "continueButton_Lit")
            })
            {
                Then(start, "." + command, "." + shown, expected);
            }
            // A sign-up that the server refuses stays on the email page.
            Do(start, EmailSignUp(taken + "@example.com").Skip(2).ToArray());
            // After the refused sign-up the loading box is gone but the swipe stays on screen 3;
            // the accepted one below moves on to screen 4.
            Shows(start, ".loadingBoxAuthCanvas", "False");
            Is(start, ".uiScreenSwipe._currentScreen", "3");
            Do(start, EmailSignUp(username + "@example.com").Skip(2).ToArray());
            Shows(start, ".uiScreenSwipe._currentScreen", "4");

            Then(start, ".checkForValidUsername(" + taken + ")", ".usernameWarning.state", "textWarning");
            Then(start, ".checkForValidUsername(" + username + ")", ".usernameCheck", "True");
            // Age 12 fails the age check, so even with a full name entered the both-entered flag
            // stays False until age 21 is checked.
            Do(start, ".checkForValidAge(12)", ".checkForValidFullName(Ann Lee)");
            Is(start, ".ageCheck", "False");
            Is(start, "._usernameAndNameEntered", "False");
            Do(start, ".checkForValidAge(21)");
            Is(start, "._usernameAndNameEntered", "True");
            // A late reply for a name that was changed while its lookup was on its way does not count.
            Do(start, ".checkForValidUsername(" + username + ")", ".checkingValidUsername()", ".checkForValidUsername(fay n!!)");
            // Waits a second for the lookup reply so it has had its chance to wrongly enable the
            // continue button.
            start.Wait(1);
            Assert.False(DorreRelAuth.instance.profileContinueButton.GetComponent<Button>().enabled);

            Do(start, Profile(username, "Ann Lee"));
            // After the profile an email sign-up lands on screen 7; the edu flow below goes
            // through the phone pages 5 and 6 first.
            Shows(start, ".uiScreenSwipe._currentScreen", "7");
            Do(start, Permissions);
            Until(() => InChannel(Globals.user.userId, Globals.channelId), 10);
            // A fresh user's channel contains only that user.
            Assert.Equal(new[] { Globals.user.userId }, DorreRelRoom.instance.uids);
        }

        [Fact]
        public void TheEduAndPhoneCodesVerifyAndTheUserSignsBackInBySmsAndByEmailAfterAPasswordReset()
        {
            // "555" followed by seven random digits, from 1000000 to 9999999.
            string username = "cy" + Unique(), email = username + "@school.edu", phone = "555" + new System.Random().Next(1000000, 9999999);
            Start start = Started();
            Do(start, ".onTapStudentSignUp()");
            Do(start, EmailSignUp(email).Skip(2).ToArray());
            Shows(start, ".emailVerificationPage", "True");
            // The verification code is taken from what the server stored for this email.
            string code = Read(s => s.EmailCodes[email]);
            // The wrong code is chosen so it can never equal the real one: "1111" if the real code
            // is "0000", otherwise "0000".
            Then(start, ".checkForValidEmailVerificationCode(" + (code == "0000" ? "1111" : "0000") + ")", ".verifyEmailErrorWarning.state", "textWarning");
            Then(start, ".checkForValidEmailVerificationCode(" + code + ")", ".emailVerificationPage", "False");
            Is(start, ".uiScreenSwipe._currentScreen", "4");
            Do(start, Profile(username, "Cy Ode"));

            // With country code 1 the phone is stored on the server as "1" followed by the number,
            // as asserted below.
            Do(start, ".authPhoneCountryCodeField = 1", ".updateCountryCode()", ".authPhoneInputField = " + phone, ".checkForValidPhone(" + phone + ")", ".onTapContinuePhone()");
            Is(start, ".uiScreenSwipe._currentScreen", "6");
            string userId = Globals.user.userId;
            // The code only exists after the server has handled the phone request, so the test
            // waits for it to be non-empty.
            Until(() => Read(s => s.User(userId).PendingPhoneCode) != "");
            Then(start, ".checkForValidCode(" + Read(s => s.User(userId).PendingPhoneCode) + ")", ".uiScreenSwipe._currentScreen", "7");
            Assert.Equal("1" + phone, Read(s => s.User(userId).Phone));
            Do(start, Permissions);
            Shows(start, ".isAuthenticated", "True");

            start.Do("UILobbyController.onTapSignOut()");
            Is(start, ".authView", "True");
            Do(start, ".onTapLogIn()", ".onTapSMSLogIn()", ".authPhoneLoginInputField = " + phone, ".checkForValidPhoneLogin(" + phone + ")", ".onTapContinueLoginPhone()");
            Shows(start, ".smsLogInScreenSwipe._currentScreen", "2");
            // Login codes are kept by the full number including the country code.
            Then(start, ".checkForValidLoginSMSCode(" + Read(s => s.PhoneCodes["1" + phone]) + ")", ".lobbyCanvas", "True");
            Assert.Equal(userId, Globals.user.userId);

            start.Do("UILobbyController.onTapSignOut()");
            // Signing out also clears the stored user id preference.
            Assert.Equal("", PlayerPrefs.GetString("userId"));
            Do(start, ".onTapGoToEmailLoginPage()", ".usernameLoginInputField = " + email, ".passwordLoginInputField = wrong-one", ".onTapSignInEmail()");
            Shows(start, ".incorrectUsernamePasswordWarning.state", "incorrect_animateIn");
            Do(start, ".onTapForgotPassword()", ".forgotPasswordEmailInputField = " + email, ".onTapSendForgotPasswordCodeToEmail()");
            Shows(start, ".forgetPasswordNewPasswordScreen", "True");
            // The reset code is read from the same email key; it is the code sent by the
            // forgot-password request.
            Do(start, ".forgotPasswordCodeInputField = " + Read(s => s.EmailCodes[email]), ".forgotPasswordNewPasswordInputField = newsecret9", ".onTapResetPassword()");
            Shows(start, ".uiScreenSwipe._currentScreen", "2");
            // The new password must sign in and rejoin a channel for the same user id.
            Do(start, ".onTapGoToEmailLoginPage()", ".passwordLoginInputField = newsecret9", ".onTapSignInEmail()");
            Until(() => InChannel(userId, Globals.channelId), 10);
        }

        [Fact]
        public void InvitesGoOutFromSearchSuggestionsAndTheTeamAndComeBackAcceptedOrDeclined()
        {
            // One suffix is shared by all the accounts, so their names can be told apart in the
            // suggestion list.
            string u = Unique();
            Start start = SignUp("ann" + u);
            var bo = Account("bo" + u);
            string me = Globals.user.userId;
            start.Do("FriendsManager.searchUsers(bo" + u + ")");
            Until(() => FriendsManager.instance.searchUsersAndContactsScrollView.searchResultsContainer.childCount == 1);
            // There is exactly one search result at this point, so child 0 is Bo's row.
            start.Do("click FriendsManager.searchUsersAndContactsScrollView.searchResultsContainer[0].Find(addFriendButton).gameObject");
            Until(() => Read(s => s.User(bo.id).InvitedBy.Contains(me)));
            start.Do("FriendsManager.onTapCancelSearch()");
            // Bo accepts through the API, and the app's friends list must then show Bo's cell.
            Api("invite/set", new { invitingUserId = me, isAcceptInvite = true }, bo.cookie);
            Until(() => Cell(bo.id) != null, 10);

            Account("cy" + u);
            start.Do("UILobbyController.loadFriendsThenShow()");
            Transform suggested = FriendsManager.instance.suggestedFriendsScrollView.suggestedFriendsListContent;
            Until(() => suggested.childCount > 0);
            // Taps the first suggested user who is not Bo; Bo is already a friend.
            Tap(suggested.GetComponentsInChildren<SuggestedFriendCell>().First(c => c.fullName.text != "Bo bo" + u).addFriendButton);
            // Only checks that some online user now has an invite from the current user.
            Until(() => Read(s => s.Users.Values.Any(user => user.IsOnline && user.InvitedBy.Contains(me))));

            var dee = Account("dee" + u);
            Api("friend/invite", new { invitedUserId = me }, dee.cookie);
            // An incoming invite from Dee shows Dee's display name on the invite view.
            Shows(start, "UserInvite.fullName", "Bo dee" + u);
            start.Do("UserInvite.onTapDeclineInvite()");
            Until(() => !Read(s => s.User(me).InvitedBy.Contains(dee.id)));
            // Dee invites again after the decline, and this time the invite is accepted from the
            // invites list; the friends are then exactly Bo and Dee.
            Api("friend/invite", new { invitedUserId = me }, dee.cookie);
            start.Do("UILobbyController.onTapShowInvites()");
            Until(() => UILobbyController.instance.invitesListScrollView.inviteUsersContainer.childCount == 1);
            start.Do("click UILobbyController.invitesListScrollView.inviteUsersContainer[0].Find(acceptInviteButton).gameObject");
            Until(() => Read(s => s.User(me).Friends.SetEquals(new[] { bo.id, dee.id })));

            // Creates server accounts for each configured team id, so the team invites have
            // targets to reach.
            Read(s => { foreach (string id in Config.USERIDS_TEAM_YAS) s.Users[id] = new Server.Account { UserId = id }; return 0; });
            start.Do("FriendsManager.onTapInviteTeamYas()");
            Is(start, "FriendsManager.addTeamYasText", "Requests sent!");
            Until(() => Config.USERIDS_TEAM_YAS.All(id => Read(s => s.User(id).InvitedBy.Contains(me))));
        }

        [Fact]
        public void FriendsShowOnlineFirstFollowPresenceAndCanBeWavedRemovedBlockedAndUnblocked()
        {
            string u = Unique();
            Start start = SignUp("ann" + u);
            var bo = Account("bo" + u);
            var cy = Account("cy" + u);
            // Cy goes offline and is befriended first, yet the list must put Bo first; the order
            // shown comes from online status, not from the order of befriending.
            Read(s => { s.SetOnline(s.User(cy.id), false); return 0; });
            Befriend(cy);
            Befriend(bo);
            start.Do("UILobbyController.loadFriendsThenShow()");
            Until(() => FriendsManager.instance.userCells.Count == 2);
            Assert.Equal(new[] { bo.id, cy.id }, FriendsManager.instance.userCells.Select(c => c.getUser().userId));
            Assert.Equal("Online", Cell(bo.id).isOnlineText.text);

            Read(s => { s.SetOnline(s.User(bo.id), false); return 0; });
            // Going offline is seen through presence, and the cell's status text becomes empty.
            Until(() => Cell(bo.id)?.isOnlineText.text == "");
            // Waving at Bo opens Bo's profile with one message, written in the current user's
            // name, for example "Ann Lee said hey to Bo bo1a2b3c4d!".
            Tap(Cell(bo.id).waveButton);
            Shows(start, "UILobbyController.friendProfile", "True");
            Until(() => UIMessagesController.instance.messageContent.childCount == 1);
            Assert.Equal("Ann Lee said hey to Bo bo" + u + "!", Bubble(0));
            start.Do("UILobbyController.onTapCloseUserProfile()");

            Tap(Cell(bo.id).profilePhoto);
            start.Do("UserProfile.onTapRemoveFriend()");
            // Removal must take effect on both sides: the cell is gone and the server has the
            // current user out of Bo's friends.
            Until(() => Cell(bo.id) == null && !Read(s => s.User(bo.id).Friends.Contains(Globals.user.userId)));
            Tap(Cell(cy.id).profilePhoto);
            start.Do("UserProfile.onTapBlockUser()");
            // Blocking Cy removes the cell and records the block on the current user; unblocking
            // from the blocks list then empties that set.
            Until(() => Cell(cy.id) == null && Read(s => s.User(Globals.user.userId).Blocks.Contains(cy.id)));
            start.Do("UILobbyController.onTapShowBlocksScrollView()");
            Until(() => UILobbyController.instance.blocksScrollView.blockedUsersContainer.childCount == 1);
            start.Do("click UILobbyController.blocksScrollView.blockedUsersContainer[0].Find(unblockButton).gameObject");
            Until(() => Read(s => s.User(Globals.user.userId).Blocks.Count == 0));
        }

        [Fact]
        public void DirectMessagesArriveWithANoticeOpenTheConversationAndAreSent()
        {
            string u = Unique();
            Start start = SignUp("ann" + u);
            var bo = Account("bo" + u);
            string me = Globals.user.userId;
            Api("message/send", new { toUserId = me, message = "hi ann" }, bo.cookie);
            Transform notice = UIMessagesController.instance.dropDownNotification.transform.Find("dropDownText");
            // The notice text is "<display name>: <message>".
            Until(() => notice.GetComponent<TextMeshProUGUI>().text == "Bo bo" + u + ": hi ann");

            // Tapping the notice opens the sender's profile with the conversation.
            Then(start, "UIMessagesController.onTapDropDownNotification()", "UserProfile.fullName", "Bo bo" + u);
            Until(() => UIMessagesController.instance.messageContent.childCount == 1);
            Do(start, "UIMessagesController.messageInputField = hello bo", "UIMessagesController.onTapSendMessage()");
            Until(() => Read(s => s.Messages.Any(m => (string)m["fromUserId"] == me && (string)m["message"] == "hello bo")));
            Api("message/send", new { toUserId = me, message = "how are you" }, bo.cookie);
            // The third row is Bo's second message, arriving after the sent one, so the rows read
            // in send order.
            Until(() => UIMessagesController.instance.messageContent.childCount == 3);
            Assert.Equal(new[] { "hi ann", "hello bo", "how are you" }, Enumerable.Range(0, 3).Select(Bubble));

            // After Bo blocks the current user, a send leaves the text in the input field, and the
            // conversation stays at three rows.
            Api("block/add", new { blockUserId = me }, bo.cookie);
            Do(start, "UIMessagesController.messageInputField = still there?", "UIMessagesController.onTapSendMessage()");
            Shows(start, "UIMessagesController.messageInputField", "still there?");
            Until(() => UIMessagesController.instance.messageContent.childCount == 3);
        }

        [Fact]
        public void ALinkedPeerJoinsTheChannelIsLaidOutShowsItsMicAndLeavingRejoinsAnOwnChannel()
        {
            Start start = SignUp("ann" + Unique());
            string channel = Globals.channelId;
            using Peer peer = PeerInChannel(out string peerId);
            // The peer's video surface, looked up by its user id.
            GameObject surface = DorreRelRoom.instance.hostSurfaces[peerId];
            // Two users are laid out under the first layout's second slot.
            Until(() => surface.transform.parent == PlayerLayoutsController.instance.selfieStreams.GetChild(0).GetChild(1));

            peer.Do("AudioController.onTapMic()");
            // Muting on the peer shows the mic-muted icon beside its surface here.
            Until(() => surface.transform.parent.Find("micMuted").gameObject.activeSelf, 10);

            start.Do("UILobbyController.onTapLeaveChannel()");
            // The peer must receive a "leave" action carrying this user's id and the channel being
            // left.
            Assert.NotNull(peer.WaitForLine("\"action\":\"leave\",\"data\":{\"userId\":\"" + Globals.user.userId + "\",\"channelId\":\"" + channel + "\"}"));
            Until(() => Globals.channelId != channel && InChannel(Globals.user.userId, Globals.channelId), 10);
            Assert.Equal(new[] { Globals.user.userId }, DorreRelRoom.instance.uids);
            // Unity's == treats a destroyed object as null, so this checks that the peer's surface
            // was destroyed.
            Assert.True(surface == null);
        }

        [Fact]
        public void AChosenGameLoadsForEveryMemberAndTheLoadTimeoutReportsCouldNotLoad()
        {
            Start start = SignUp("ann" + Unique());
            using Peer peer = PeerInChannel(out _);
            start.Do("GamesController.onTapGamesListButton()");
            Is(start, "UILobbyController.gamesListVerticalSwipe.CurrentScreen", "0");
            // The games list opens at screen 0, with one game's entry and the bad-jokes warning
            // not shown.
            Is(start, "UILobbyController.gameListContainer.Find(whisper_challenge_korea).gameObject", "False");
            Is(start, "UILobbyController.badJokesOverlayWarning", "False");

            start.Do("GamesController.onTapSelectGame(bad_jokes)");
            Until(() => Globals.isPlayingGame);
            Is(start, "GamesController.gameLoadingSplash", "True");
            // The peer logs that it cannot load the scene, and then four "loadGame" lines for
            // bad_jokes before the timeout.
            Assert.NotNull(peer.WaitForLine("Scene 'BadJokes' is not in the build"));
            for (int i = 0; i < 4; i++) Assert.NotNull(peer.WaitForLine("\"game\":\"bad_jokes\",\"state\":\"loadGame\""));
            // The "couldNotLoadGame" state must reach the peer within 15 seconds; after it the
            // game flag drops here.
            Assert.NotNull(peer.WaitForLine("\"state\":\"couldNotLoadGame\"", 15));
            Until(() => !Globals.isPlayingGame);
            // The Animator's private "state" field is read by reflection to see which animation
            // the could-not-load view was given.
            Assert.Equal("closedGame_scaleIn", typeof(Animator).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(GamesController.instance.couldNotLoad.GetComponent<Animator>()));
        }

        [Fact]
        public void AClubCodeShowsItsRoomsTablesAndEventAndATableIsJoinedAndLeft()
        {
            // The promo URL points at the CDN path uploaded below, so the event image can be
            // downloaded.
            string code = "club" + Unique(), promo = "https://cdn.club.example/" + code + ".png";
            Start start = SignUp("ann" + Unique());
            http.PutAsync(StubNetwork.Server + "/cdn.club.example/" + code + ".png", new ByteArrayContent(Png())).Wait();
            var admin = Account("admin" + code);
            // Two tables share the club code as their filter and the same room and event; their
            // channel ids are kept in creation order.
            var tables = new[] { "Table 1", "Table 2" }.Select(name => (string)Api("channel/add", new { channelName = name, channelFilter = code,
                channelFilterName = "Club " + code, roomId = "room" + code, roomName = "Lounge", eventName = "Quiz night", eventUrlPromo = promo }, admin.cookie)["channelId"]).ToList();
            // An unknown code only shows the invalid-code text.
            Do(start, "RoomsManager.codeInputField = nope" + code, "RoomsManager.onTapEnterCodeInputField()");
            Shows(start, "RoomsManager.invalidCodeText", "True");

            // The code is typed in upper case and still finds the club.
            Do(start, "RoomsManager.codeInputField = " + code.ToUpper(), "RoomsManager.onTapEnterCodeInputField()");
            Shows(start, "RoomsManager.collegeTitleWhitePink", "Club " + code);
            Shows(start, "RoomCell.channelName", "Lounge");
            // Waits for both table previews and for the promo image; its width of 4 shows it is
            // the uploaded PNG.
            Until(() => TablesManager.instance.tableScrollViewPreviewsContainer.childCount == 2 && UICollegeMenuController.instance.eventPromoImage.texture?.width == 4);

            start.Do("RoomCell.onTapJoinRoom()");
            Transform roomTables = RoomsManager.instance.tableScrollViewContainer;
            // Waits until the room lists both tables and the second is active before joining it.
            Until(() => roomTables.childCount == 2 && roomTables.GetChild(1).gameObject.activeSelf);
            roomTables.GetChild(1).GetComponent<TableCell>().onTapJoinTable();
            // Joining a table moves the user into that table's channel.
            Until(() => InChannel(Globals.user.userId, tables[1]), 10);
            Assert.True(Globals.isJoinedRoom);
            Assert.Equal("Table 2", DorreRelRoom.instance.roomTitleText.GetChild(0).GetComponent<TextMeshProUGUI>().text);

            // Leaving a table goes through the warning first and ends in a new own channel with
            // isJoinedRoom off.
            Do(start, "DorreRelRoom.onTapOpenLeaveChannelWarning()", "UILobbyController.onTapLeaveChannel()");
            Until(() => Globals.channelId != tables[1] && InChannel(Globals.user.userId, Globals.channelId), 10);
            Assert.False(Globals.isJoinedRoom);
        }

        [Fact]
        public void TheProfileRenameChecksTheUsernameAndThePickedPhotoIsUploaded()
        {
            // The photo is written to a temp file so the file picker can be answered with its
            // path.
            string u = Unique(), photo = Path.Combine(Path.GetTempPath(), u + ".png");
            File.WriteAllBytes(photo, Png());
            Start start = SignUp("ann" + u);
            Do(start, "UILobbyController.onTapShowProfile()", "UIProfileController.onTapShowEditProfileGroup(true)", "UIProfileController.showUsernameAndFullName()");
            Shows(start, "UIProfileController.renameUsernameInputField", "ann" + u);
            // The lookup of a free name is still on its way when the name is changed: its late reply does not count.
            Do(start, "UIProfileController.checkForValidUsername(annie" + u + ")", "UIProfileController.checkingValidUsername()",
                "UIProfileController.checkForValidUsername(fay n!!)");
            start.Wait(1);
            // A late reply for "annie…" must not count: the check stays False and Save stays
            // disabled.
            Is(start, "UIProfileController.usernameCheck", "False");
            Assert.False(UIProfileController.instance.profileSaveButton.GetComponent<Button>().enabled);
            // The name is typed with a capital letter; after saving, the shown username below is
            // the lower-case "@annie…".
            Do(start, "UIProfileController.renameUsernameInputField = Annie" + u, "UIProfileController.checkForValidUsername(Annie" + u + ")");
            Shows(start, "UIProfileController.usernameCheck", "True");
            // The "answer" command is given before the tap so the photo picker gets this file
            // path.
            Do(start, "UIProfileController.renameFullNameInputField = Annie Lee", "answer " + photo, "UIProfileController.onTapProfilePhoto()");

            Then(start, "UIProfileController.onTapUpdateUsernameAndFullname()", "UIProfileController.profileName", "Hi Annie Lee!");
            Assert.Equal("@annie" + u, start.Do("? UIProfileController.profileUsername"));
            Until(() => Globals.user.urlPhoto != "");
            // The upload is stored on the server under the S3 host path with the file name taken
            // from the new photo URL.
            Assert.True(Read(s => s.Files.ContainsKey("contentugc.s3.us-east-1.amazonaws.com/" + Path.GetFileName(Globals.user.urlPhoto))));
            Assert.Equal(Globals.user.urlPhoto, Read(s => (string)s.User(Globals.user.userId).Profile["urlPhoto"]));
            // The downloaded photo replaces the default picture and is the image's own, to be destroyed when replaced.
            Until(() => UIProfileController.instance.profileImage.hideFlags == HideFlags.None);
        }

        [Fact]
        public void ColourFiltersSettingsRatingsTooltipsTheDebugViewAndTheMicWork()
        {
            Start start = SignUp("ann" + Unique());
            start.Do("UILutController.enableLUTBar(true)");
            Is(start, "UILutController.lutBar", "True");
            // A clear-LUT button is made the selected object before the tap; vibrant must then be
            // the texture in use.
            EventSystem.current.SetSelectedGameObject(UILutController.instance.clearLUTParent.GetChild(0).gameObject);
            start.Do("UILutController.onTapLUT(vibrant)");
            Assert.Same(UILutController.instance.vibrantTexture, UILutController.instance.amplifyColor.LutTexture);

            // One tap each: notifications end up on and sounds show "toggle_off".
            Do(start, "UILobbyController.onTapShowProfile()", "UISettingsController.onTapNotifications()", "UISettingsController.OnTapSounds()");
            Is(start, "UISettingsController._notificationsOn", "True");
            Is(start, "UISettingsController.soundsToggle.state", "toggle_off");

            Then(start, "UIRatingsController.showAskRatings()", "UIRatingsController.ratingsPrompt", "True");
            // Two stars leads to the feedback group and not elsewhere.
            Do(start, "UIRatingsController.onTapStar(2)", "UIRatingsController.onTapOkayStarGroup()");
            Is(start, "UIRatingsController.leaveFeedbackGroup", "True");
            Do(start, "UIRatingsController.feedbackInputField = more games", "UIRatingsController.onTapSendFeedbackToEmail()");
            Is(start, "UIRatingsController.thankYou", "True");
            // Feedback is delivered as a message to the feedback user id.
            Until(() => Read(s => s.Messages.Any(m => (string)m["toUserId"] == Config.FEEDBACK_USERID && (string)m["message"] == "more games")));

            Do(start, "UIGameInstructionsController.showLobbyToolTips()", "UIToolTipsController.showToolTips(instructions)");
            Is(start, "UIGameInstructionsController.lobbyToolTips", "True");
            Shows(start, "UIToolTipsController.instructionsToolTip", "True");

            // With debug turned on, after half a second the debug view's delta time is no longer
            // "0".
            Config.IS_DEBUG = true;
            start.Wait(0.5f);
            Assert.NotEqual("0", start.Do("? UIDebugController.deltaTime"));

            // Each mic tap flips the state, off and then on again.
            start.Do("AudioController.onTapMic()");
            Is(start, "AudioController.microphone.state", "microphone_audio_off");
            start.Do("AudioController.onTapMic()");
            Is(start, "AudioController.microphone.state", "microphone_audio_on");
        }
    }
}
