using System;
using System.Collections.Generic;
using System.Linq;
using DorreRel;
using MEC;
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // Werewolf from the start: rooms by code, the deal, the timed first day, night, day and vote, game over and
    // play again. The host is this process; the other players are Peer processes on the same server.
    [Collection("PlayerLoop")]
    public class WerewolfTests : IDisposable
    {
        const string W = "UIWerewolfController.";
        static readonly string[] Names = { "Ann", "Bob", "Cid", "Dee" };
        readonly List<Peer> peers = new List<Peer>();
        Start start;

        // Each test is a fresh start of the app: no socket, connection state or game timer is left from the one before.
        public WerewolfTests() => Reset();

        public void Dispose()
        {
            foreach (Peer peer in peers) peer.Dispose();
            Reset();
        }

        static void Reset()
        {
            NetworkAPIManager.disconnect();
            Globals.isConnecting = Globals.isReconnecting = Globals.isLostConnection = false;
            Timing.KillCoroutines();
        }

        // The app's first frame: the scene's scripts have started.
        static Start Open()
        {
            var opened = new Start("Werewolf");
            opened.Wait(0.5f);
            return opened;
        }

        static IEnumerable<string> Enter(bool isHost, string code, string name) =>
            new[] { W + "onTapHostOrJoinButton(" + isHost.ToString().ToLower() + ")", W + "roomCodeInputField = " + code, W + "nameInputField = " + name, W + "onTapEnterRoom()" };

        // The host here and three players in their own processes, all in the room of that code.
        void Room(string code)
        {
            start ??= Open();
            foreach (Peer peer in peers) peer.Dispose();
            peers.Clear();
            foreach (string command in Enter(true, code, Names[0])) start.Do(command);
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndName.Count == 1, 10));
            foreach (string name in Names.Skip(1))
            {
                var peer = new Peer("Werewolf");
                foreach (string command in Enter(false, code, name).Prepend("wait 1")) peer.Do(command);
                peers.Add(peer);
            }
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndName.Count == 4, 30));
        }

        // The host's role counts, then its start; gives each player's name its role.
        Dictionary<string, string> Deal(params string[] taps)
        {
            foreach (string tap in taps.Append("onTapStartGame()")) start.Do(W + tap);
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndRole.Count == 4, 5));
            return WerewolfNetworkController.instance.userIdAndName.ToDictionary(p => p.Value, p => WerewolfNetworkController.instance.userIdAndRole[p.Key]);
        }

        void Tap(string name, string command)
        {
            if (name == Names[0]) start.Do(command);
            else peers[Array.IndexOf(Names, name) - 1].Do(command);
        }

        // What a player's screen shows once it is the expected value (a peer's shows its first line), or null.
        string Shown(string name, string query, string expected)
        {
            if (name == Names[0]) return start.WaitFor("? " + query, expected, 10) == expected ? expected : null;
            Peer peer = peers[Array.IndexOf(Names, name) - 1];
            for (int i = 0; i < 10; i++)
            {
                peer.Do("? " + query);
                if (peer.WaitForLine("= " + expected, 1) is string line) return line.Substring(2);
            }
            return null;
        }

        // The row of a living player in another's list of the others: the lists keep the order of the deal.
        static string Row(string container, string player, string target, string component = "PlayerTarget")
        {
            List<string> others = WerewolfNetworkController.instance.userIdAndName.Where(p => p.Value != player && UIWerewolfController.instance.playersAlive.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            return W + container + "[" + others.IndexOf(target) + "].GetComponent(" + component + ")";
        }

        static bool Phase(string name, float seconds) => PlayerLoop.RunUntil(() => UIWerewolfController.instance.timerText.text.StartsWith(name + " "), seconds);

        [Fact]
        public void TheHostAndThreePlayersJoinARoomByCodeAndEveryoneSeesEveryone()
        {
            Room("WOLF-JOIN");
            Assert.Equal("True", start.Do("? " + W + "hostScreen"));
            Assert.Equal("Room Code:\nWOLF-JOIN", start.Do("? " + W + "hostRoomCodeTitle"));
            Assert.Equal(Names.OrderBy(n => n), WerewolfNetworkController.instance.userIdAndName.Values.OrderBy(n => n));
            Assert.Equal("4", start.Do("? WerewolfNetworkController.hostScreenPlayersGroup.childCount"));
            foreach (string name in Names.Skip(1))
            {
                Assert.Equal("4", Shown(name, "WerewolfNetworkController.playerScreenPlayersGroup.childCount", "4"));
                Assert.Equal("True", Shown(name, W + "playerScreen", "True"));
            }
        }

        [Fact]
        public void EnteringNeedsACodeAndANameAndGoingBackLeavesTheRoom()
        {
            start = Open();
            start.Do(W + "onTapHostOrJoinButton(true)");
            start.Do(W + "roomCodeInputField = WOLF-BACK");
            start.Do(W + "onTapEnterRoom()");
            Assert.Equal("True", start.Do("? " + W + "enterRoomScreen"));
            Assert.Equal("False", start.Do("? " + W + "hostScreen"));

            start.Do(W + "nameInputField = Ann");
            start.Do(W + "onTapEnterRoom()");
            Assert.Equal("True", start.Do("? " + W + "hostScreen"));
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndName.Count == 1, 10));
            start.Do(W + "onTapBackHostPlayerScreen()");
            Assert.Equal("True", start.Do("? " + W + "enterRoomScreen"));
            Assert.Empty(WerewolfNetworkController.instance.userIdAndName);
            start.Wait(0.1f);
            Assert.Equal("0", start.Do("? WerewolfNetworkController.hostScreenPlayersGroup.childCount"));
        }

        [Fact]
        public void TheHostsRoleCountsGateTheStartAndEachPlayerGetsARole()
        {
            Room("WOLF-DEAL");
            foreach (string tap in new[] { "onTapAddWerewolf(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)" }) start.Do(W + tap);
            Assert.Equal("3", start.Do("? " + W + "villagersNumText"));
            start.Do(W + "onTapAddVillagers(false)");
            start.Do(W + "onTapStartGame()");
            start.Wait(1);
            Assert.Empty(WerewolfNetworkController.instance.userIdAndRole);
            Assert.Equal("True", start.Do("? " + W + "startGameButton"));

            Dictionary<string, string> roles = Deal("onTapAddBodyguard(true)");
            Assert.Equal(new[] { "bodyguard", "villager", "villager", "werewolf" }, roles.Values.OrderBy(r => r));
            foreach (string name in Names)
            {
                string role = "You are: <b>" + roles[name].ToUpper() + "</b>";
                Assert.Equal(role, Shown(name, W + "characterRoleText", role));
                Assert.Equal("True", Shown(name, W + "selfGameCanvas", "True"));
                Assert.Equal("x2", Shown(name, W + "numOfVillager", "x2"));
            }
            Assert.Equal("x1", start.Do("? " + W + "numOfWerewolf"));
            Assert.Equal("x0", start.Do("? " + W + "numOfSeer"));
            Assert.True(Phase("First Discussion", 3));
        }

        // The first day, the night's picks (the werewolf's victim, the bodyguard's save, the seer's look), the day,
        // then the vote: one vote of four executes nobody, three do, and with the werewolf gone the village wins.
        [Fact]
        public void ThePhasesRunFromTheFirstDayThroughTheNightAndTheVoteToGameOver()
        {
            Room("WOLF-VOTE");
            Dictionary<string, string> roles = Deal("onTapAddWerewolf(true)", "onTapAddSeer(true)", "onTapAddBodyguard(true)", "onTapAddVillagers(true)");
            string werewolf = roles.First(r => r.Value == "werewolf").Key, seer = roles.First(r => r.Value == "seer").Key;
            string bodyguard = roles.First(r => r.Value == "bodyguard").Key, villager = roles.First(r => r.Value == "villager").Key;
            Assert.True(Phase("Night", 25));
            Assert.Equal("True", Shown(werewolf, W + "werewolfUI", "True"));
            Tap(werewolf, Row("werewolfTargetPlayerContainer", werewolf, villager) + ".onTapPlayerTargetPrefab()");
            Tap(bodyguard, Row("bodyguardPlayerContainer", bodyguard, villager) + ".onTapPlayerTargetPrefab()");
            Tap(seer, Row("seerCheckPlayerContainer", seer, werewolf) + ".onTapPlayerTargetPrefab()");
            Assert.Equal(werewolf + " is WEREWOLF", Shown(seer, W + "playerRoleRevealText", werewolf + " is WEREWOLF"));

            Assert.True(Phase("Discussion", 20));
            start.Wait(3);
            Assert.Equal(4, UIWerewolfController.instance.playersAlive.Count);
            Assert.Equal("True", Shown(villager, W + "bodyguardSaveAnimation.GetCurrentAnimatorStateInfo(0).IsName(bodyguardSave)", "True"));
            Assert.Equal("False", Shown(villager, W + "villagerUI", "False"));

            Assert.True(Phase("Vote", 65));
            foreach (string voter in new[] { seer, bodyguard, villager })
            {
                Assert.Equal("True", Shown(voter, W + "votingPlayersScroll", "True"));
                Tap(voter, Row("votingPlayerContainer", voter, werewolf, "PlayerVote") + ".onTapPlayerVote()");
                Tap(voter, "UIWerewolfVotingController.sendEventWerewolfKillPlayer()");
                if (voter == seer)
                {
                    start.Wait(2);
                    Assert.Equal(4, UIWerewolfController.instance.playersAlive.Count);
                }
            }
            Tap(werewolf, "WerewolfNetworkController.onTapSkipVote()");
            Assert.Equal("Villagers\nWin!", start.WaitFor("? " + W + "gameOverText", "Villagers\nWin!"));
            foreach (string name in Names.Skip(1)) Assert.Equal("Villagers", Shown(name, W + "gameOverText", "Villagers"));
            Assert.Equal(3, UIWerewolfController.instance.playersAlive.Count);
            Assert.Equal("True", Shown(werewolf, W + "deadAnimationByVote", "True"));
            Assert.Equal("True", start.Do("? " + W + "playAgainButton"));
            Assert.Equal("False", Shown(Names[1], W + "playAgainButton", "False"));
        }

        // A werewolf's victim that nobody protects dies at daybreak and with it the village loses; the host's play
        // again goes back to the main menu, and a fresh room starts from nothing of the last game.
        [Fact]
        public void AWerewolfKillEndsTheGameAndPlayAgainStartsAFreshOne()
        {
            Room("WOLF-KILL");
            Dictionary<string, string> roles = Deal("onTapAddWerewolf(true)", "onTapAddWerewolf(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)");
            string werewolf = roles.First(r => r.Value == "werewolf").Key;
            // The victim is the host where the host is a villager, so that play again also has a death to undo.
            string[] villagers = roles.Where(r => r.Value == "villager").Select(r => r.Key).OrderBy(n => n != Names[0]).ToArray();
            Assert.True(Phase("Night", 25));
            Tap(werewolf, Row("werewolfTargetPlayerContainer", werewolf, villagers[0]) + ".onTapPlayerTargetPrefab()");

            Assert.True(Phase("Discussion", 20));
            Assert.Equal("Werewolves\nWin!", start.WaitFor("? " + W + "gameOverText", "Werewolves\nWin!"));
            Assert.Equal("Werewolves", Shown(Names[1], W + "gameOverText", "Werewolves"));
            Assert.Equal("True", Shown(villagers[0], W + "deadAnimationByWereWolf", "True"));
            Assert.False(UIWerewolfController.instance.playersAlive.ContainsValue(villagers[0]));

            start.Do(W + "onTapPlayAgain()");
            foreach (string shown in new[] { "mainMenuCanvas", "mainMenu" }) Assert.Equal("True", start.Do("? " + W + shown));
            foreach (string hidden in new[] { "selfGameCanvas", "gameOverText.gameObject", "playAgainButton", "deadAnimationByWereWolf" }) Assert.Equal("False", start.Do("? " + W + hidden));

            Room("WOLF-AGAIN");
            Assert.Equal("4", start.Do("? WerewolfNetworkController.hostScreenPlayersGroup.childCount"));
            roles = Deal("onTapAddWerewolf(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)");
            Assert.Equal("x1", start.Do("? " + W + "numOfWerewolf"));
            Assert.Equal("x3", start.Do("? " + W + "numOfVillager"));
            Assert.Equal("x0", start.Do("? " + W + "numOfBodyguard"));
            Assert.Equal("False", start.Do("? " + W + "gameOverText.gameObject"));
            Assert.True(Phase("Night", 25));
            Assert.Equal(roles[Names[0]] == "werewolf" ? "True" : "False", start.Do("? " + W + "werewolfUI"));
            Assert.Equal(roles[Names[0]] == "villager" ? "True" : "False", start.Do("? " + W + "villagerUI"));
        }

        // The host here with three players whose messages it sends as their apps would; gives the host's id.
        string Dealt(string code, string role2 = "villager", string role3 = "villager")
        {
            start = Open();
            foreach (string command in Enter(true, code, Names[0])) start.Do(command);
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndName.Count == 1, 10));
            string self = Globals.user.userId;
            WerewolfNetworkController.instance.sendEventStartGame(new[] { self, "villager", "w1", "werewolf", "v2", role2, "v3", role3 },
                new[] { self, "Ann", "w1", "Bob", "v2", "Cid", "v3", "Dee" });
            Assert.True(PlayerLoop.RunUntil(() => UIWerewolfController.instance.playersAlive.Count == 4, 5));
            return self;
        }

        // The four living players' timers end, and the next phase starts.
        void EndPhase(string next)
        {
            for (int i = 0; i < 4; i++) WerewolfNetworkController.instance.sendEventTimerEnd("");
            Assert.True(Phase(next, 3));
        }

        // Each day's vote counts only that day's votes, and executes when more than half of the living vote for one.
        [Fact]
        public void AVoteExecutesOnlyWithMoreThanHalfOfThatDaysVotes()
        {
            Dealt("WOLF-DAYS");
            Assert.True(Phase("Night", 25));
            EndPhase("Discussion");
            EndPhase("Vote");
            Assert.Equal("Vote to execute someone\n(Need 3 votes)", start.Do("? UIWerewolfVotingController.voteToExecuteText"));
            foreach (int votes in new[] { 2, 1, 3 })
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i < votes) WerewolfNetworkController.instance.sendEventVoteToKillPlayer("v2");
                    else WerewolfNetworkController.instance.onTapSkipVote();
                }
                // The first day waits 5 s more: a vote that executes nobody leaves the night to the vote's timer too.
                start.Wait(votes == 2 ? 6 : 1);
                Assert.Equal(votes < 3, UIWerewolfController.instance.playersAlive.ContainsKey("v2"));
                Assert.Equal("False", start.Do("? " + W + "villagerUI"));
                if (votes == 3) break;
                EndPhase("Night");
                EndPhase("Discussion");
                EndPhase("Vote");
            }
            Assert.Equal("False", start.Do("? " + W + "gameOverText.gameObject"));
        }

        // Every client sends the night's kill and the vote's result on, so each arrives once from each: a player
        // dies once, and the village loses only when its last villagers but one are gone.
        [Fact]
        public void AKillThatEveryClientSendsCountsOnce()
        {
            string self = Dealt("WOLF-ONCE");

            WerewolfNetworkController.instance.sendEventKillPlayerByVote("v2");
            WerewolfNetworkController.instance.sendEventKillPlayerByVote("v2");
            start.Wait(1);
            Assert.Equal(3, UIWerewolfController.instance.playersAlive.Count);
            Assert.Equal("False", start.Do("? " + W + "gameOverText.gameObject"));

            WerewolfNetworkController.instance.sendEventWerewolfKillPlayer("v3");
            WerewolfNetworkController.instance.sendEventWerewolfKillPlayer("v3");
            Assert.Equal("Werewolves\nWin!", start.WaitFor("? " + W + "gameOverText", "Werewolves\nWin!"));
            Assert.Equal(new[] { self, "w1" }, UIWerewolfController.instance.playersAlive.Keys);
        }

        // Players whose joins reach the host before its own join has counted it are all dealt a role with it.
        [Fact]
        public void PlayersWhoJoinBeforeTheHostCountsItselfAreAllDealtARole()
        {
            start = Open();
            foreach (string command in Enter(true, "WOLF-RACE", Names[0])) start.Do(command);
            Assert.True(PlayerLoop.RunUntil(() => Globals.isConnecting, 10) && PlayerLoop.RunUntil(() => !Globals.isConnecting, 10));
            foreach (string id in new[] { "b1", "c2", "d3" })
                NetworkAPIManager.sendEvent("game", new Dictionary<string, object> { { "game", "werewolf" }, { "state", "join" }, { "userId", id }, { "name", id }, { "channelId", "WOLF-RACE" } });
            Assert.True(PlayerLoop.RunUntil(() => WerewolfNetworkController.instance.userIdAndName.Count == 4, 10));
            Deal("onTapAddWerewolf(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)", "onTapAddVillagers(true)");
        }

        // The bodyguard protects v3 and is then voted out; the next night the werewolf's pick of v3 kills.
        [Fact]
        public void ADeadBodyguardProtectsNobody()
        {
            Dealt("WOLF-GUARD", "bodyguard");
            WerewolfNetworkController.instance.sendEventBodyguardProtectPlayer("v3");
            WerewolfNetworkController.instance.sendEventKillPlayerByVote("v2");
            Assert.True(Phase("Night", 25));
            EndPhase("Discussion");
            WerewolfNetworkController.instance.sendEventWerewolfKillPlayer("v3");
            Assert.True(PlayerLoop.RunUntil(() => !UIWerewolfController.instance.playersAlive.ContainsKey("v3"), 5));
        }

        // The seer and the bodyguard are on the village's side: with both alive against one werewolf, the game goes on.
        [Fact]
        public void TheSeerAndTheBodyguardCountForTheVillage()
        {
            string self = Dealt("WOLF-TEAM", "seer", "bodyguard");
            WerewolfNetworkController.instance.sendEventWerewolfKillPlayer(self);
            Assert.True(PlayerLoop.RunUntil(() => UIWerewolfController.instance.playersAlive.Count == 3, 5));
            Assert.Equal("False", start.Do("? " + W + "gameOverText.gameObject"));
        }
    }
}
