/*
 * Joins a werewolf room through the network layer and relays game events between the clients in
 * it. initUser connects with either a saved session or a new anonymous user, then after a delay
 * updatingChannel subscribes to the room and broadcasts a join event. Every send method posts a
 * "game" event carrying a state string and the room code, and onEventGame dispatches incoming
 * events by that state, mostly to UIWerewolfController on the same GameObject. Names, roles, votes
 * and timer counts are kept in shared fields that the handlers read and update. Start must run
 * before initUser, because Start sets the UI controller reference that initUser needs.
 */
using System;
using DorreRel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeltaBex {
    public class WerewolfNetworkController : MonoBehaviour {
        /// <summary>
        /// Static reference set in Start; if several of these start, the last one to start is kept.
        /// </summary>
        public static WerewolfNetworkController instance;

        public Transform hostScreenPlayersGroup, playerScreenPlayersGroup;

        public GameObject playerTextPrefab;

        public string roomCode, playerName;

        /// <summary>
        /// Goes down by one for each voteToKillPlayer or skipVote event, and the tally runs only
        /// when it reaches exactly zero, so it must hold the number of expected votes before voting
        /// begins.
        /// </summary>
        public int numOfPlayersVoting;

        private UIWerewolfController _uiWerewolfController;

        /// <summary>
        /// Maps userId to display name. The join handler checks it to ignore players it already
        /// knows, and updatingChannel adds this client's own entry.
        /// </summary>
        public Dictionary<string, string> userIdAndName = new Dictionary<string, string>();

        /// <summary>
        /// Maps userId to vote count; each id in the startGame role array is set to 0.
        /// </summary>
        public Dictionary<string, int> playerVotes = new Dictionary<string, int>();

        public Dictionary<string, string> userIdAndRole = new Dictionary<string, string>();

        public string bodyguardUserIdToProtect, bodyguardLastUserIdProtected;

        /// <summary>
        /// Counts timerEnd events. Nothing here resets it, so it keeps growing across rounds.
        /// </summary>
        public int playersTimerEnd;


        // Start is called before the first frame update
        void Start() {
            instance = this;

            // GetComponent returns null if UIWerewolfController is not on this GameObject, and
            // later calls would then throw NullReferenceException.
            _uiWerewolfController = GetComponent <UIWerewolfController>();

            addListeners();
        }

        public void initUser() {
            // Draws the local player's own name before any network step, so it shows even if
            // connecting fails.
            createPlayerText(playerName);
            
            AuthenticationManager.loadUserSession();

            // The session is loaded first so this check can see a user saved earlier.
            if (Globals.isUserSession()) {
                connectUser();
            }
            else {
                connectAnonymousUser();
            }
        }

        void connectUser() {
            var data = new Dictionary<string, object>();
            data.Add("userId", Globals.user.userId);
            data.Add("session", Globals.user.session);

            NetworkAPIManager.connectUser(data,
                delegate(User user) {
                    Debug.Log("[WerewolfNetworkController] connectUser user: " + user.stringify());
                    
                    NetworkAPIManager.connect(roomCode, false);
                    // Invoke finds the method by its string name, so renaming updatingChannel
                    // makes this call fail silently.
                    Invoke("updatingChannel", (1.0f));
                },
                delegate (string error) {
                });
        }

        void connectAnonymousUser() {
            NetworkAPIManager.connectAnonymousUser(
                delegate (User user) {
                    // The anonymous user becomes Globals.user and is saved before joining the
                    // room, so the later steps can use its userId.
                    Globals.user = user;
                    AuthenticationManager.saveUserSession();

                    Debug.Log("[WerewolfNetworkController] connectAnonymousUser user: " + user.stringify());

                    NetworkAPIManager.connect(roomCode, false);
                    // This path waits 2 seconds before updatingChannel, while the session path
                    // waits 1.
                    Invoke("updatingChannel", (2.0f));
                },
                delegate (string error) {
                    Debug.Log("[WerewolfNetworkController] connectAnonymousUser error: " + error);
                });
        }

        void updatingChannel() {
            Debug.Log("[WerewolfNetworkController] updatingChannel");

            NetworkAPIManager.updateChannel(roomCode, "");

            // Records this client's own name before it announces itself.
            userIdAndName[Globals.user.userId] = playerName;

            _uiWerewolfController.resetPlayerRoles();

            sendEventUserInfo();
        }

        void addListeners() {
            EventManager.instance.eventGame.AddListener(onEventGame);
        }

        void OnDestroy() {
            EventManager.instance.eventGame.RemoveListener(onEventGame);
        }

        /// <summary>
        /// Sends this client's join event. A receiver that does not yet know the userId stores it
        /// and replies with its own join, so both sides learn each other. The ContainsKey check
        /// stops the replies after one exchange.
        /// </summary>
        void sendEventUserInfo() {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "join"},
                {"userId", Globals.user.userId},
                {"name", playerName},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        /// <summary>
        /// userIdAndRole is a flat array of pairs, such as ["u1","roleA","u2","roleB"], and
        /// setUserIdAndRole reads it in steps of two.
        /// </summary>
        public void sendEventStartGame(string[] userIdAndRole, string[] userIdsAndNameIn) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "startGame"},
                {"userIdAndRole", userIdAndRole},
                {"userIdsAndNameIn", userIdsAndNameIn},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventWerewolfKillPlayer(string userId) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "werewolfKillPlayer"},
                {"userId", userId},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventBodyguardProtectPlayer(string userId) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "protectPlayer"},
                {"userId", userId},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventVoteToKillPlayer(string userId) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "voteToKillPlayer"},
                {"userId", userId},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventSkipVote() {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "skipVote"},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventKillPlayerByVote(string userId) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "killPlayerByVote"},
                {"userId", userId},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }


        /// <summary>
        /// The payload carries only the room code. Receivers count events rather than senders, so
        /// two sends from one client count as two players.
        /// </summary>
        public void sendEventTimerEnd(string userId) {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "timerEnd"},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void sendEventCheckWerewolfKill() {
            var data = new Dictionary<string, object>() {
                {"game", "werewolf"},
                {"state", "checkWerewolfKill"},
                {"channelId", roomCode}
            };

            NetworkAPIManager.sendEvent("game", data);
        }

        public void onTapSkipVote() {
            sendEventSkipVote();
        }

        void createPlayerText(string nameInput) {
            var newPlayerText = Instantiate(playerTextPrefab);
            newPlayerText.GetComponent<TMPro.TextMeshProUGUI>().text = nameInput;

            // The parent group depends on isHost at the moment of the call.
            if (_uiWerewolfController.isHost) {
                newPlayerText.transform.SetParent(hostScreenPlayersGroup);
            }
            else {
                newPlayerText.transform.SetParent(playerScreenPlayersGroup);
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the children are still present during
        /// the rest of this frame. The name and role dictionaries are left unchanged.
        /// </summary>
        public void clearPlayersGroup() {
            foreach (Transform child in hostScreenPlayersGroup)
                Destroy(child.gameObject);

            foreach (Transform child in playerScreenPlayersGroup)
                Destroy(child.gameObject);
        }

        void setUserIdAndRole(string[] stringArray) {
            // Walks the array in pairs: for ["u1","r1","u2","r2"], i takes the values 0 and 2. An
            // odd length throws IndexOutOfRangeException at i+1.
            for (int i = 0; i < stringArray.Length; i += 2) {
                userIdAndRole[stringArray[i]] = stringArray[i+1];

                playerVotes[stringArray[i]] = 0;
            }

            // Throws KeyNotFoundException if this client's userId is not in the array.
            _uiWerewolfController.showCharacterRole(userIdAndRole[Globals.user.userId]);
        }

        void calculatePlayerToKill() {
            // Keeps the later entry on a tie, because x wins only when its count is strictly
            // greater. An empty playerVotes makes Aggregate throw InvalidOperationException.
            var max = playerVotes.Aggregate((x, y) => x.Value > y.Value ? x : y);
            
            string maxValueKey = max.Key;

            var maxVote = (float)playerVotes[maxValueKey];

            // The share is counted against living players, not against the votes cast. For
            // example, 3 votes with 5 alive gives 0.6, so that player is killed, while 2 votes
            // with 4 alive gives 0.5, so no one is killed.
            var majority = (float)maxVote / (float)(_uiWerewolfController.playersAlive.Count);

            Debug.Log("calculatePlayerToKill majority: " + majority);

            // No kill event is sent without a strict majority, and vote counts are not reset here.
            if (majority > 0.5f) {
                Debug.Log("calculatePlayerToKill sendEventKillPlayerByVote");
                sendEventKillPlayerByVote(maxValueKey);
            }

        }

        public void onEventGame(EventData eventData) {
            Debug.Log("[WerewolfNetworkController] onEventGame: " + eventData.stringify());

            var data = eventData.data;

            // All fields are parsed up front for every event, even those a state does not use.
            var state = Parser.getString(data, "state");
            var userId = Parser.getString(data, "userId");
            var name = Parser.getString(data, "name");
            string[] userIdAndRole = Parser.getStringArray(data, "userIdAndRole");
            string[] userIdsAndNameIn = Parser.getStringArray(data, "userIdsAndNameIn");

            if (state == "join") {
                if (!userIdAndName.ContainsKey(userId)) {
                    // Ignores this client's own join, since its own entry may not be stored yet
                    // when the echo arrives.
                    if (userId != Globals.user.userId) {
                        userIdAndName[userId] = name;

                        createPlayerText(name);

                        sendEventUserInfo();

                        _uiWerewolfController.resetPlayerRoles();
                    }
                }
            }
            else if (state == "startGame") {
                // Players alive and role counts are set before roles are stored and the game
                // screen is shown.
                _uiWerewolfController.setPlayersAlive(userIdsAndNameIn);

                _uiWerewolfController.calculateNumOfWereWolvesAndVillagers(userIdAndRole);

                setUserIdAndRole(userIdAndRole);

                _uiWerewolfController.setUIState(UIWerewolfController.UIState.game);
            }
            else if (state == "timerEnd") {
                playersTimerEnd++;

                // Uses >= so that extra timer events after the threshold trigger
                // onTimerEndForAllPlayers again.
                if (playersTimerEnd >=  _uiWerewolfController.playersAlive.Count) {
                    _uiWerewolfController.onTimerEndForAllPlayers();
                }
            }
            else if (state == "checkWerewolfKill") {
                _uiWerewolfController.checkWerewolfKill();
            }
            else if (state == "werewolfKillPlayer") {
                Debug.Log("[WerewolfNetworkController] werewolfKillPlayer bodyguardUserIdToProtect: " + bodyguardUserIdToProtect + " userId: " + userId);
    
                // This compares with this client's own protect target, which a local tap and each
                // protectPlayer event both set.
                if (bodyguardUserIdToProtect == userId) {
                    _uiWerewolfController.bodyguardSavesPlayer(userId);
                }
                else {
                    _uiWerewolfController.werewolfKillPlayer(userId);
                }

            }
            else if (state == "protectPlayer") {
                bodyguardLastUserIdProtected = userId;
                bodyguardUserIdToProtect = userId;

                // Each client that receives protectPlayer broadcasts its own checkWerewolfKill, so
                // several clients produce several of these events.
                sendEventCheckWerewolfKill();
            }
            else if (state == "killPlayerByVote") {
                _uiWerewolfController.killPlayerByVote(userId);
            }
            else if (state == "voteToKillPlayer") {
                numOfPlayersVoting--;

                // Throws KeyNotFoundException if the voted userId was not in the startGame role
                // array.
                playerVotes[userId]++;

                if (numOfPlayersVoting == 0) {
                    calculatePlayerToKill();
                }
            }
            else if (state == "skipVote") {
                // A skip lowers the count of expected votes without adding a vote, so it still
                // counts toward the living-player total that the majority is measured against.
                numOfPlayersVoting--;

                if (numOfPlayersVoting == 0) {
                    calculatePlayerToKill();
                }
            }
        }       
    }
}
