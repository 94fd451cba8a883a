/*
 * These tests run campaign rooms end to end: a host hosts a room, and a player joins it either as
 * a Peer process or as a hand-driven Socket. HostAndJoin sets up a room with one joined peer and
 * returns the room code. Game builds the data of a "game" frame that a Socket sends as a player.
 * Each Socket gathers incoming frames on a background task, and its WaitFor runs the game loop
 * while draining them. The last test starts its own server and points StubNetwork.Server at it,
 * restoring the shared server in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DorreRel;
using Microsoft.AspNetCore.Builder;
using TeltaBex;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    // Campaign rooms from the start: the game master hosts, a player joins by code, the rosters, chat, leaving,
    // feedback and the reconnect. The other side is a Peer process or a web socket spoken by hand.
    [Collection("PlayerLoop")]
    public class RoomTests : RoomTest
    {
        /// <summary>
        /// Hosts with this start, joins one Peer and waits until the peer reports the host's user
        /// id as the DM's.
        /// </summary>
        static Peer HostAndJoin(Start start, out string code)
        {
            Host(SignUp(start));
            code = DndNetworkController.instance.roomCode;
            Peer peer = Join();
            Assert.NotNull(Shown(peer, "DndNetworkController.dmUserId", Globals.user.userId));
            // The player's join comes back to it and is sent once more; a leave before that settles is joined again.
            start.Wait(1);
            return peer;
        }

        /// <summary>
        /// Reads the TextMeshPro text of the container's child at index i, which is one message
        /// row.
        /// </summary>
        static string Text(Transform container, int i) => container.GetChild(i).GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Builds a player's frame data: isDM is always false, the channel is the room code and
        /// characterName defaults to empty.
        /// </summary>
        static Dictionary<string, object> Game(string state, string userId, string code, string name = "") =>
            new Dictionary<string, object> { { "game", "DND" }, { "state", state }, { "isDM", false }, { "userId", userId }, { "characterName", name }, { "channelId", code } };

        [Fact]
        public void TheGameMasterCreatesARoomJoinsItsChannelAndPings()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            string code = DndNetworkController.instance.roomCode;
            // A room code is four characters, each an upper-case letter or a digit.
            Assert.Matches("^[A-Z0-9]{4}$", code);
            Assert.Equal("Room Code: " + code, start.Do("? UIDndGameController.dmRoomCodeText.text"));
            Assert.Equal("True", start.Do("? UIDndGameController.dungeonMasterCanvas"));
            // The room code is also saved to PlayerPrefs under currentChannel.
            Assert.Equal(code, PlayerPrefs.GetString("currentChannel"));
            using var socket = new Socket("listener", code);
            // The host's pings go out to the channel as the DM with its own user id, and a
            // listener joined there receives them.
            Assert.NotNull(socket.WaitFor("\"state\":\"ping\"", "\"isDM\":true", "\"userId\":\"" + Globals.user.userId + "\""));
        }

        [Fact]
        public void APlayerJoinsByCodeAndEachSideSeesTheOther()
        {
            using Peer peer = HostAndJoin(new Start("TeltaBex"), out string code);
            // Single fails unless exactly one id besides the host's is listed.
            string playerId = DndNetworkController.instance.userIds.Single(id => id != Globals.user.userId);
            Assert.Equal(playerId, DndNetworkController.instance.playersContainer.GetChild(0).GetComponent<PlayerPanelSelection>().userId);
            Assert.Equal(1, DndNetworkController.instance.playersToolbarContainer.childCount);
            // The peer never sets a character name, and its combat entry shows "Player".
            Assert.Equal("Player", UIDndCombatController.instance.combatPlayersContainer.GetChild(0).GetComponent<CombatPlayer>().combatNameInputField.text);
            Assert.NotNull(Shown(peer, "UIDndGameController.playerRoomCodeText.text", "Room Code: " + code));
            Assert.NotNull(Shown(peer, "VirtualConferenceCall.ConnectionCount", "1"));
            // Each side counts one call connection, the peer through Shown and the host directly.
            Assert.True(PlayerLoop.RunUntil(() => VirtualConferenceCall.instance.ConnectionCount == 1, 5));
        }

        [Fact]
        public void AShortOrUnknownCodeIsRefusedAndTheEmptyRoomPlaysAlone()
        {
            Start start = SignUp(new Start("TeltaBex"));
            start.Do("UIDndGameController.onTapHostOrJoinButton(false)");
            // "ab" is refused at once, with no server round trip, since the not-found text is read
            // without waiting.
            start.Do("UIDndGameController.playerRoomCodeInputField = ab");
            start.Do("UIDndGameController.onTapEnterServer()");
            Assert.Equal("True", start.Do("? DndNetworkController.roomNotFoundText"));

            start.Do("UIDndGameController.playerRoomCodeInputField = QQQQQ");
            // Typing a new code hides the not-found text again.
            Assert.Equal("False", start.Do("? DndNetworkController.roomNotFoundText"));
            start.Do("UIDndGameController.onTapEnterServer()");
            // An unknown code of five letters is refused only after the server answers, so this
            // waits.
            Assert.Equal("True", start.WaitFor("? DndNetworkController.roomNotFoundText", "True"));
            Assert.Equal("False", start.Do("? UIDndGameController.isGameStart"));

            // An empty room starts the game without any channel, which leaves channelId as "".
            start.Do("UIDndGameController.onTapJoinEmptyRoom()");
            Assert.Equal("True", start.Do("? UIDndGameController.isGameStart"));
            Assert.Equal("True", start.Do("? UIDndGameController.gameCanvas"));
            Assert.Equal("", Globals.channelId);
        }

        [Fact]
        public void PingsKeepTheRosterAndCharacterPropertyRenames()
        {
            Host(SignUp(new Start("TeltaBex")));
            string code = DndNetworkController.instance.roomCode;
            using var socket = new Socket("rogue", code);
            // The first ping from an unknown user draws a join from the host as DM.
            socket.Send("game", Game("ping", "rogue", code, "Rogue"));
            Assert.NotNull(socket.WaitFor("\"state\":\"join\"", "\"isDM\":true"));
            // A second ping from the same user must not add a second entry. The rename below only
            // changes the name.
            socket.Send("game", Game("ping", "rogue", code, "Rogue"));
            socket.Send("game", Game("characterProperty", "rogue", code, "Shadow"));
            Transform combat = UIDndCombatController.instance.combatPlayersContainer;
            // The rename reaches the combat list, whose single entry now reads Shadow.
            Assert.True(PlayerLoop.RunUntil(() => combat.GetChild(0).GetComponent<CombatPlayer>().combatNameInputField.text == "Shadow", 5));
            Assert.Equal(1, combat.childCount);
            Assert.Equal(1, DndNetworkController.instance.playersContainer.childCount);
            Assert.Contains("rogue", DndNetworkController.instance.userIds);

            // A player whose picture does not load is still one of the room's users.
            Dictionary<string, object> join = Game("join", "bard", code, "Bard");
            // The picture link was never uploaded, so loading it fails.
            join["characterProfileURL"] = "https://cdn.example.com/missing.png";
            socket.Send("game", join);
            // The bard is still added to dndUsers even without the picture.
            Assert.True(PlayerLoop.RunUntil(() => DndNetworkController.instance.dndUsers.Any(user => user.userId == "bard"), 5));
        }

        [Fact]
        public void LeavingDropsTheUserAndTheGameMasterLeavingShowsTheWindow()
        {
            var start = new Start("TeltaBex");
            using Peer peer = HostAndJoin(start, out string code);
            peer.Do("UIDndGameController.onTapConfirmReturnToHomeScreen()");
            // The host drops the player's id within ten seconds of the peer leaving.
            Assert.True(PlayerLoop.RunUntil(() => DndNetworkController.instance.userIds.Count == 1, 10));
            start.Wait(0.1f);
            // After the leave both the player panel and the combat entry are gone.
            Assert.Equal(0, DndNetworkController.instance.playersContainer.childCount);
            Assert.Equal(0, UIDndCombatController.instance.combatPlayersContainer.childCount);
            Assert.NotNull(Shown(peer, "UIDndGameController.mainMenu", "True"));
            // The empty room played next shows no code and its chat reaches no room.
            foreach (string command in new[] { "UIDndGameController.onTapJoinEmptyRoom()", "UIDndMessageController.playerMessageInputField = alone", "UIDndMessageController.onTapSendMessage()" }) peer.Do(command);
            // "Room Code: " alone is 11 characters, so this length means the label holds no code.
            Assert.NotNull(Shown(peer, "UIDndGameController.playerRoomCodeText.text.Length", "11"));
            peer.Do("UIDndGameController.onTapConfirmReturnToHomeScreen()");

            foreach (string command in new[] { "UIDndGameController.onTapHostOrJoinButton(false)", "UIDndGameController.playerRoomCodeInputField = " + code, "UIDndGameController.onTapEnterServer()" }) peer.Do(command);
            Assert.True(PlayerLoop.RunUntil(() => DndNetworkController.instance.userIds.Count == 2, 10));
            // The "alone" message never reached the host, whose chat stays empty after the rejoin.
            Assert.Equal(0, UIDndMessageController.instance.dmMessageContainer.childCount);
            start.Do("UIDndGameController.onTapConfirmReturnToHomeScreen()");
            Assert.Equal("True", start.Do("? UIDndGameController.mainMenu"));
            // One second of running lets the host's leave reach the peer before it is polled.
            start.Wait(1);
            Assert.NotNull(Shown(peer, "UIDndGameController.dmLeftWindow", "True"));
            peer.Do("UIDndGameController.onTapConfirmDMLeft()");
            Assert.NotNull(Shown(peer, "UIDndGameController.mainMenu", "True"));
        }

        [Fact]
        public void QuittingTheAppInARoomTellsTheRoom()
        {
            Host(SignUp(new Start("TeltaBex")));
            using var socket = new Socket("listener", DndNetworkController.instance.roomCode);
            // Shutting the game loop down while hosting sends a userLeft frame as DM with the
            // host's user id.
            PlayerLoop.Shutdown();
            Assert.NotNull(socket.WaitFor("\"state\":\"userLeft\"", "\"isDM\":true", "\"userId\":\"" + Globals.user.userId + "\""));
        }

        [Fact]
        public void ChatShowsOnBothSidesWithTheSendersCharacterName()
        {
            var start = new Start("TeltaBex");
            using Peer peer = HostAndJoin(start, out _);
            peer.Do("UIDndMessageController.playerMessageInputField = hello");
            peer.Do("UIDndMessageController.onTapSendMessage()");
            Transform messages = UIDndMessageController.instance.dmMessageContainer;
            Assert.True(PlayerLoop.RunUntil(() => messages.childCount == 1, 10));
            // Each message is prefixed with the sender's character name and a colon, here the
            // peer's default, Player.
            Assert.Equal("Player: hello", Text(messages, 0));

            start.Do("UIDndMessageController.dmMessageInputField = welcome");
            start.Do("UIDndMessageController.onTapSendMessage()");
            // The host's own message shows at once, with "(DM)" after its name.
            Assert.Equal("Gandalf(DM): welcome", Text(messages, 1));
            // The toolbar's chat list holds the same two messages.
            Assert.Equal(2, UIDndMessageController.instance.dmToolbarMessageContainer.childCount);
            // The peer process prints the frame it receives, so its output carries the name and
            // text fields in that order.
            Assert.NotNull(peer.WaitForLine("\"characterName\":\"Gandalf(DM)\",\"thing\":\"welcome\""));
            Assert.NotNull(Shown(peer, "UIDndMessageController.playerMessageContainer.childCount", "2"));
        }

        [Fact]
        public void FeedbackGoesToTheFeedbackUserAndAnEmptyFieldKeepsTheFormOpen()
        {
            Start start = SignUp(new Start("TeltaBex"));
            // The support socket joins under the feedback user id with an empty channel.
            using var support = new Socket(Config.FEEDBACK_USERID, "");
            start.Do("UIDndFeedbackController.showFeedbackForm(true)");
            start.Do("UIDndFeedbackController.playerFeedbackGameFrameFormSubjectInputField = Dice");
            // With only a subject filled in, the form stays open and nothing is sent.
            start.Do("UIDndFeedbackController.onTapSubmitForm()");
            Assert.Equal("True", start.Do("? UIDndFeedbackController.playerFeedbackGameFrameForm"));

            start.Do("UIDndFeedbackController.playerFeedbackGameFrameFormDetailInputField = The d20 rolls low");
            start.Do("UIDndFeedbackController.onTapSubmitForm()");
            Assert.Equal("False", start.Do("? UIDndFeedbackController.playerFeedbackGameFrameForm"));
            // The message frame carries From, Subject and Message lines filled from the user and
            // the two fields.
            Assert.NotNull(support.WaitFor("\"action\":\"message\"", "From: " + Globals.user.userId, "Subject: Dice", "Message: The d20 rolls low"));
        }

        [Fact]
        public void WithTheServerStoppedTheWarningShowsAndTheSocketRejoinsTheChannelWhenItReturns()
        {
            var start = new Start("TeltaBex");
            string shared = StubNetwork.Server;
            // Port 0 lets the system pick a free port. The actual address is read back from
            // server.Urls.
            WebApplication server = global::Server.StubServer.Start("http://127.0.0.1:0");
            string url = server.Urls.First();
            // The app and every Socket created from here on talk to this private server.
            StubNetwork.Server = url;
            try
            {
                Host(SignUp(start));
                string code = DndNetworkController.instance.roomCode;
                // Stopping the server must raise the internet warning within ten seconds.
                server.StopAsync().Wait();
                Assert.Equal("True", start.WaitFor("? UIWarningController.internetWarning", "True", 10));

                // The server restarts on the same address and port, so the app's stored URL
                // reaches it again.
                server = global::Server.StubServer.Start(url);
                Assert.Equal("False", start.WaitFor("? UIWarningController.internetWarning", "False", 10));
                var state = (global::Server.ServerState)server.Services.GetService(typeof(global::Server.ServerState));
                // ServerState comes from the server's services, and its Sockets list is read under
                // a lock. The check passes once a socket with the host's id is back in the room's
                // channel.
                Assert.True(PlayerLoop.RunUntil(() => { lock (state) return state.Sockets.Any(s => s.UserId == Globals.user.userId && s.ChannelId == code); }, 10));
            }
            finally
            {
                // Restoring the shared server in finally keeps later tests working even if an
                // assert above failed.
                StubNetwork.Server = shared;
                server.StopAsync().Wait();
            }
        }

        // A user's web socket spoken by hand: it joins a channel with "update", sends frames and keeps those that arrive.
        sealed class Socket : IDisposable
        {
            readonly ClientWebSocket socket = new ClientWebSocket();
            /// <summary>
            /// The queue is shared between the receiving task and the test thread.
            /// </summary>
            readonly ConcurrentQueue<string> frames = new ConcurrentQueue<string>();

            public Socket(string userId, string channelId)
            {
                // The configured socket address is rewritten to the test server, and the connect
                // blocks until done.
                socket.ConnectAsync(new Uri(StubNetwork.Rewrite(Config.URL_WEBSOCKET_DORREREL)), CancellationToken.None).Wait();
                Task.Run(async () =>
                {
                    // Each receive result is enqueued on its own, so a message longer than 64 KiB
                    // arrives in the queue as several pieces.
                    var buffer = new byte[64 * 1024];
                    try
                    {
                        WebSocketReceiveResult result;
                        while ((result = await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close) frames.Enqueue(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                    catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
                    {
                    }
                });
                // "update" puts this socket in the channel under the given user id.
                Send("update", new Dictionary<string, object> { { "channelId", channelId }, { "userId", userId } });
                // The server takes a socket's frames in order: once a later frame comes back to it, it is placed.
                Send("placed", new Dictionary<string, object> { { "channelId", "nobody's" } });
                Assert.NotNull(WaitFor("\"action\":\"placed\""));
            }

            /// <summary>
            /// Each frame is an object with action and data, sent as one text message. The call
            /// blocks until the send completes.
            /// </summary>
            public void Send(string action, Dictionary<string, object> data) =>
                socket.SendAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, object> { { "action", action }, { "data", data } })), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

            // Runs the game's frames until a frame holding every text arrives, for ten seconds at most.
            public string WaitFor(params string[] texts)
            {
                string found = null;
                PlayerLoop.RunUntil(() =>
                {
                    while (found == null && frames.TryDequeue(out string frame)) if (texts.All(frame.Contains)) found = frame;
                    return found != null;
                }, 10);
                return found;
            }

            /// <summary>
            /// Disposing the socket ends the receive loop; the exception that follows is caught and
            /// ignored.
            /// </summary>
            public void Dispose() => socket.Dispose();
        }
    }
}
