using System;
using System.Collections.Generic;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // A test of the tabletop's rooms: each is a fresh start of the app with no socket or connection state left
    // from the one before, and the room it hosted leaves the shared server at its end, as the game master's
    // leaving removes it.
    public abstract class RoomTest : IDisposable
    {
        protected RoomTest() => Reset();

        public virtual void Dispose() => LeaveRoom();

        protected static void LeaveRoom()
        {
            string code = DndNetworkController.instance != null ? DndNetworkController.instance.roomCode : "";
            bool removed = code == "";
            if (!removed) NetworkAPIManager.removeChannel(code, _ => removed = true, _ => removed = true);
            PlayerLoop.RunUntil(() => removed, 5);
            Reset();
        }

        protected static void Reset()
        {
            NetworkAPIManager.disconnect();
            Globals.isConnecting = Globals.isReconnect = Globals.isReconnecting = Globals.isLostConnection = false;
            Globals.channelId = "";
            TestPing.isStarted = false;
            DndConfig.IS_THIRD_PARTY_STREAMING = false;
            DndConfig.IS_TRANSPARENT_WINDOW = false;
        }

        protected static IEnumerable<string> SignUpCommands() => new[] { "TalmeRixAuth.onTapShowSignUp()", "TalmeRixAuth.signUpEmailInputField = " + Guid.NewGuid().ToString("N") + "@example.com",
            "TalmeRixAuth.signUpPasswordInputField = secret123", "TalmeRixAuth.onTapEmailSignUp()" };

        protected static Start SignUp(Start start)
        {
            start.WaitFor("? TalmeRixAuth.splashScreenCanvas", "False");
            foreach (string command in SignUpCommands()) start.Do(command);
            Assert.Equal("True", start.WaitFor("? UIDndGameController.mainMenu", "True"));
            return start;
        }

        // The game master hosts a room from the main menu; a streamed one is chosen before the room is made.
        protected static Start Host(Start start, bool thirdParty = false)
        {
            start.Do("UIDndGameController.onTapHostOrJoinButton(true)");
            if (thirdParty) start.Do("UIDndGameController.onTapThirdPartyVideoMode()");
            start.Do("UIDndGameController.dungeonMasterNameInputField = Gandalf");
            start.Do("UIDndGameController.onTapEnterServer()");
            Assert.True(PlayerLoop.RunUntil(() => DndNetworkController.instance.roomCode != "" && !Globals.isConnecting, 5));
            return start;
        }

        // A player's side in its own process: signs up, then joins the room hosted here by its code.
        protected static Peer Join()
        {
            var peer = new Peer("TeltaBex");
            foreach (string command in new[] { "wait 2" }.Concat(SignUpCommands()).Concat(new[] { "wait 2", "UIDndGameController.onTapHostOrJoinButton(false)",
                "UIDndGameController.playerRoomCodeInputField = " + DndNetworkController.instance.roomCode, "UIDndGameController.onTapEnterServer()" })) peer.Do(command);
            Assert.True(PlayerLoop.RunUntil(() => DndNetworkController.instance.userIds.Count == 2, 30));
            return peer;
        }

        // Asks the peer for a value until it shows the expected one, for ten seconds at most.
        protected static string Shown(Peer peer, string query, string expected)
        {
            string line = null;
            for (int i = 0; i < 10 && line == null; i++)
            {
                peer.Do("? " + query);
                line = peer.WaitForLine("= " + expected, 1);
            }
            return line;
        }
    }
}
