/*
 * Keeps this client's shared game room in step with the other clients by sending and receiving
 * "game" events through NetworkAPIManager. Each outgoing method builds a dictionary with "game"
 * set to "DND", a "state" tag and roomCode as "channelId", then hands it to
 * NetworkAPIManager.sendEvent. onEventGame is registered with DorreRel.EventManager in Start and
 * switches on that same "state" tag to drive the UI, map, video, fog and roster controllers.
 * Creating or joining a channel ends in updatingChannel, which connects, arms the reconnect timer
 * and starts periodic pings, while a separate repeating check reconnects after a lost connection.
 * The roster lives in userIds, dndUsers, dmUserId and the button children of two containers.
 */
using System.Collections;
using System.Collections.Generic;
using DorreRel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace TeltaBex
{
    public class DndNetworkController : MonoBehaviour
    {
        /// <summary>
        /// Set to the running component in Start. The "join" case reaches sendEventMicStatus
        /// through it, so it must be set before any event arrives.
        /// </summary>
        public static DndNetworkController instance;

        /// <summary>
        /// Used only by joinVirtualConferenceRoom. Every other video call in this class goes
        /// through VirtualConferenceCall.instance instead.
        /// </summary>
        public VirtualConferenceCall virtualConferenceCall;
        /// <summary>
        /// Reinitialized when a client that is not the dungeon master receives "resetFogOfWar".
        /// </summary>
        public FoW.FogOfWarTeam fogOfWarTeam;

        /// <summary>
        /// Current channel code, copied into "channelId" of every outgoing message. dmCreateChannel
        /// sets it from the code the server returns, playerJoinChannel sets it from the upper-cased
        /// input once that code is confirmed to exist, and clearInfo resets it to "".
        /// </summary>
        public string roomCode;

        /// <summary>
        /// Shown when a typed room code does not exist. It is hidden again when the code is
        /// accepted and on every edit of the input field.
        /// </summary>
        public GameObject roomNotFoundText;

        /// <summary>
        /// Known non-dungeon-master players. addUser adds an entry right away when there is no
        /// profile URL, or only after the picture download finishes when there is one. removeUser
        /// and clearInfo remove entries.
        /// </summary>
        [Header("Player")]
        public List<DndUser> dndUsers = new List<DndUser>();

        /// <summary>
        /// Instantiated twice per player by createPlayerButton, so the prefab must carry a
        /// PlayerPanelSelection component.
        /// </summary>
        [Header("Dungeon Master")]
        public GameObject playerSelectionPrefab;
        /// <summary>
        /// Holds one selection button per player. clearPlayerContainer keeps the child named
        /// "affectAllPlayers", and removeUser matches the other children by
        /// PlayerPanelSelection.userId.
        /// </summary>
        public Transform playersContainer;
        /// <summary>
        /// Mirrors playersContainer, with one more copy of each player button.
        /// </summary>
        public Transform playersToolbarContainer;
        /// <summary>
        /// Ids of every user seen so far, the dungeon master's included. addUser checks it so that
        /// repeated "join" and "ping" events for the same id do not create duplicate buttons or
        /// combat entries.
        /// </summary>
        public List<string> userIds = new List<string>();
        /// <summary>
        /// Set whenever a "join" or "ping" arrives with isDM true. "userLeft" compares against it
        /// to tell other clients that the dungeon master has gone.
        /// </summary>
        public string dmUserId;
        /// <summary>
        /// MapController on this same GameObject, fetched in Start. The map creature, deleted
        /// creature and player token cases use it.
        /// </summary>
        private MapController _mapController;

        /// <summary>
        /// The pending delayed broadcast, kept so that a newer request can cancel it and restart
        /// the delay.
        /// </summary>
        private Coroutine _sendNumOfPlayersCoroutine;
        /// <summary>
        /// True for 12 s after this client broadcasts its video count. While it is true, received
        /// "numVideoPlayers" events do not trigger another broadcast, so two clients do not keep
        /// answering each other's counts.
        /// </summary>
        private bool _sentNumOfPlayers = false;

        // Start is called before the first frame update
        void Start()
        {
            // This assignment happens in Start, not Awake, so the static is null until this
            // component's first frame.
            instance = this;

            // The component must sit on the same GameObject. Otherwise _mapController stays null,
            // and the "mapCreature", "deleteMapCreature" and "userBGVectors" cases throw when they
            // reach it.
            _mapController = GetComponent<MapController>();

            // Pairs with the RemoveListener in OnDestroy.
            addListeners();

            // Calls by method name: first at 10 s, then every 7 s. Renaming checkForInternet
            // without updating this string silently stops the checks.
            InvokeRepeating("checkForInternet", 10f, 7f);
        }

        public void checkForInternet()
        {
            // A new coroutine starts on every tick. DoPing itself returns at once when a check is
            // already running.
            StartCoroutine(DoPing());
        }

        /// <summary>
        /// Runs TestPing.DoPing on a worker thread through UnityThreadHelper and waits on the main
        /// thread for it to finish. The static TestPing.isStarted flag is shared across ticks, so
        /// at most one check runs at a time. No check runs while the main menu canvas is active.
        /// </summary>
        private IEnumerator DoPing()
        {
            //Return if there is already coroutine doing ping test
            if (UIDndGameController.instance.mainMenuCanvas.activeSelf || TestPing.isStarted)
            {
                yield break;
            }

            // The flag is set before the thread is created, so a tick that lands while the worker
            // is still running takes the early exit above.
            TestPing.isStarted = true;
            UnityThreadHelper.CreateThread(TestPing.DoPing);

            // WaitUntil re-evaluates the lambda every frame, so the coroutine stays suspended
            // until the worker sets TestPing.isDone.
            yield return new WaitUntil(() => TestPing.isDone);

            //Execute your code when the work is done                
            bool result = TestPing.status;

            // Clearing the flag lets the next 7 s tick start a fresh check.
            TestPing.isStarted = false;

            if (result == true)
            {
                // Reconnects only when a previous failed check set isLostConnection and a channel
                // is still set. clearInfo empties Globals.channelId, so after leaving a room no
                // reconnect is tried.
                if (Globals.isLostConnection == true && Globals.channelId != "")
                {
                    Debug.Log("[DNDNetworkController] DoPing Reconnect");
                    NetworkAPIManager.connect(Globals.channelId, true);
                }
            }
            else
            {
                Debug.Log("[DNDNetworkController] DoPing not connected");
                // Only marks the loss. The actual reconnect waits for the next successful check.
                Globals.isLostConnection = true;
            }
        }

        public void joinVirtualConferenceRoom()
        {
            Debug.Log("joinVirtualConferenceRoom");
            virtualConferenceCall.joinRoom(Globals.channelId);
        }

        public void initUser()
        {

        }

        /// <summary>
        /// Resets the roster lists and the channel code in this class, in Globals and in
        /// NetworkAPIManager.instance. It leaves the player buttons alone; clearPlayerContainer
        /// removes those.
        /// </summary>
        public void clearInfo()
        {
            userIds.Clear();
            dndUsers.Clear();
            roomCode = "";
            Globals.channelId = "";
            NetworkAPIManager.instance.channelId = "";
        }

        /// <summary>
        /// Asks the server for a new channel, flagged with the current
        /// DndConfig.IS_THIRD_PARTY_STREAMING value. The returned code becomes roomCode,
        /// Globals.user.channelId and Globals.channelId, and is saved under PlayerPrefs
        /// "currentChannel". updatingChannel(true) then connects as the dungeon master. On error
        /// nothing changes apart from a log line.
        /// </summary>
        public void dmCreateChannel()
        {
            NetworkAPIManager.addChannel(new Channel() { isThirdPartyStreaming = DndConfig.IS_THIRD_PARTY_STREAMING }, (channel) =>
            {
                Debug.Log("addChannel success");
                roomCode = channel;
                Globals.user.channelId = channel;
                // Globals.channelId has to be set before updatingChannel, because connect and
                // initReconnect both read it.
                Globals.channelId = channel;

                // PlayerPrefs persists across application runs, so the last created channel code
                // survives a restart.
                PlayerPrefs.SetString("currentChannel", channel);

                updatingChannel(true);
            }, (error) =>
            {
                Debug.Log("dmCreateChannel Error");
            });
        }

        /// <summary>
        /// Joins in two server round-trips: an existence check on the upper-cased code, then
        /// getChannel to copy the channel's streaming flag, then updatingChannel(false).
        /// Upper-casing makes "ab12c" and "AB12C" the same room.
        /// </summary>
        public void playerJoinChannel()
        {
            string roomCodeInput = UIDndGameController.instance.playerRoomCodeInputField.text.ToUpper();

            NetworkAPIManager.isChannelExist(roomCodeInput, (isChannelExistBoolean) =>
            {
                if (isChannelExistBoolean == true)
                {
                    Debug.Log("channelId exists");
                    roomCode = roomCodeInput;
                    // Set before getChannel because channelInfo is built from Globals.channelId on
                    // the next lines.
                    Globals.channelId = roomCodeInput;
                    roomNotFoundText.SetActive(false);

                    Dictionary<string, object> channelInfo = new Dictionary<string, object>
                    {
                        { "channelId", Globals.channelId }
                    };

                    NetworkAPIManager.getChannel(channelInfo, (channel) =>
                    {
                        Debug.Log("[DndNetworkController] playerJoinChannel success");
                        // Players take the streaming flag from the channel rather than from local
                        // config. That flag later suppresses sendCharacterProperty and the dice
                        // shown above videos.
                        DndConfig.IS_THIRD_PARTY_STREAMING = channel.isThirdPartyStreaming;
                        updatingChannel(false);
                    }, (error) =>
                    {
                        Debug.Log("[DndNetworkController] playerJoinChannel error");
                    });

                }
                else
                {
                    // Stays visible until the input changes, through onPlayerCodeInputValueChange.
                    roomNotFoundText.SetActive(true);
                    Debug.Log("channelId does not exists");
                }
            }, (error) =>
            {
                Debug.Log("error isChannelExist");
            });
        }

        /// <summary>
        /// When isDisonnect is true, disconnect runs only after the server confirms the removal. A
        /// failed removal is logged and leaves the connection open. The "userLeft" case calls this
        /// for a departing dungeon master.
        /// </summary>
        public void removeChannel(string channelId, bool isDisonnect = false)
        {
            NetworkAPIManager.removeChannel(channelId, (isRemoveChannel) =>
            {
                Debug.Log("removed channel");
                if (isDisonnect)
                {
                    disconnect();
                }
            }, (error) =>
            {
                Debug.Log("error removing channel");
            });
        }

        /// <summary>
        /// Tells the room which video connection belongs to this user by pairing the local user id
        /// with the given connection id.
        /// </summary>
        public void sendVideoUserId(string callAcceptedConnectionId)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                {"state", "videoCreated" },
                {"userId", Globals.user.userId },
                {"callAcceptedConnectionId", callAcceptedConnectionId },
                {"channelId", roomCode }
            };
            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Debounces the count broadcast. Each call cancels the pending coroutine and starts a new
        /// one, so calls at t=0 s and t=3 s produce a single broadcast at about t=8 s.
        /// </summary>
        public void sendNumberOfVideoPlayers()
        {
            if (_sendNumOfPlayersCoroutine != null)
            {
                StopCoroutine(_sendNumOfPlayersCoroutine);
            }

            _sendNumOfPlayersCoroutine = StartCoroutine(sendingNumberOfVideoPlayers());
        }

        IEnumerator sendingNumberOfVideoPlayers()
        {
            // ConnectionCount is read after this wait, so the broadcast reflects the connection
            // count five seconds after the last request.
            yield return new WaitForSeconds(5.0f);

            // The flag is raised before sending and cleared 12 s later by resetSentNumOfPlayers,
            // which Invoke calls by its name string.
            _sentNumOfPlayers = true;
            Invoke("resetSentNumOfPlayers", 12.0f);

            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                {"state", "numVideoPlayers" },
                {"userId", Globals.user.userId },
                {"numOfPlayers", VirtualConferenceCall.instance.ConnectionCount },
                {"channelId", roomCode }
            };
            NetworkAPIManager.sendEvent("game", message);
        }

        void resetSentNumOfPlayers()
        {
            _sentNumOfPlayers = false;
        }

        /// <summary>
        /// Sends nothing in third-party streaming mode or while the main menu is open. Receivers
        /// update the name on the sender's video and in the combat list.
        /// </summary>
        public void sendCharacterProperty()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING || UIDndGameController.instance.mainMenuCanvas.activeSelf) return;
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                {"state", "characterProperty" },
                {"characterName", UIDndCharacterController.instance.characterName },
                {"playerCurrentHp", UIDndCharacterController.instance.currentHp },
                {"characterRace", UIDndCharacterController.instance.race },
                {"characterProfileURL", UIDndCharacterController.instance.profilePhotoUrl },
                {"userId", Globals.user.userId },
                {"channelId", roomCode }
            };
            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// The text argument is ignored. Any edit hides the not-found message.
        /// </summary>
        public void onPlayerCodeInputValueChange(string s)
        {
            roomNotFoundText.SetActive(false);
        }

        /// <summary>
        /// Shared last step of creating and joining a channel. It connects, then calls
        /// initReconnect, whose first call only arms the repeating reconnect timer. The dungeon
        /// master switches to the dungeon master UI state. A player switches to video mode and
        /// announces itself 1.5 s later through Invoke. Both roles then start pinging.
        /// </summary>
        void updatingChannel(bool isDM)
        {
            Debug.Log("[DndNetworkController] updatingChannel");
            NetworkAPIManager.connect(Globals.channelId);
            initReconnect();

            if (isDM == true)
            {
                UIDndGameController.instance.setUIState(UIDndGameController.UIState.DungeonMasterGame);
            }
            else
            {
                UIDndGameController.instance.setPlayerVideoMode();
                Invoke("sendEventUserInfo", 1.5f);
            }

            enablePing(true);
        }

        void addListeners()
        {
            // Several cases below compare the event's userId with the local user's id so that this
            // client ignores its own broadcasts.
            DorreRel.EventManager.instance.eventGame.AddListener(onEventGame);
        }

        void OnDestroy()
        {
            DorreRel.EventManager.instance.eventGame.RemoveListener(onEventGame);
        }

        /// <summary>
        /// Broadcasts a "join" carrying this client's role and character data. addUser also calls
        /// it for each newly added player. For example, when A receives B's join, A adds B and
        /// replies; B adds A and replies; A already has B in userIds, so the exchange stops there.
        /// </summary>
        void sendEventUserInfo()
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "join" },
                { "isDM", UIDndGameController.instance.isDungeonMaster },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "playerCurrentHp", UIDndCharacterController.instance.currentHp },
                { "characterRace", UIDndCharacterController.instance.race },
                { "characterProfileURL", UIDndCharacterController.instance.profilePhotoUrl },
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Sends the local ishideMic value under "isShow". Receivers scale micMutedIsolated to 1
        /// when it is true and to 0 when it is false. The dungeon master sends it after each join
        /// it handles.
        /// </summary>
        public void sendEventMicStatus()
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "micStatus" },
                { "isShow", UIDndAudioController.instance.ishideMic },
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Every receiver, the sender included if its own event comes back, calls
        /// UIDungeonMasterController.clearEffects.
        /// </summary>
        public void sendEventClearEffectsAllPlayers()
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "clearEffectsAllPlayers" },
                {"channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// On receipt, the dungeon master also updates its combat entry with AC and HP, and every
        /// client updates the HP shown on the sender's video using current and max HP.
        /// </summary>
        public void sendACandHP(int playerAC, int playerCurrentHp, int playerMaxHp)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "sendPlayerACAndHP" },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "playerAC", playerAC},
                { "playerCurrentHp", playerCurrentHp},
                { "playerMaxHp", playerMaxHp},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Dropped before the game starts, with no local display either. Receivers show the text
        /// with the character name, except on the sender's own client.
        /// </summary>
        public void sendUserMessage(string message)
        {
            if (UIDndGameController.instance.isGameStart == false)
            {
                return;
            }

            Dictionary<string, object> userMessage = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "userMessage" },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "thing", message},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", userMessage);
        }

        /// <summary>
        /// Before the game starts, the dice only animate on the local video and nothing is sent.
        /// After that, every receiver shows the dice above the sender's video unless streaming, and
        /// the other clients also show the text.
        /// </summary>
        public void sendUserDiceMessage(string message, string diceResults)
        {
            if (UIDndGameController.instance.isGameStart == false)
            {
                UIDndDiceController.instance.generateDiceAnimOnLocalVideo(diceResults);

                return;
            }

            Dictionary<string, object> userMessage = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "userDiceMessage" },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "diceResults", diceResults},
                { "thing", message},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", userMessage);
        }

        /// <summary>
        /// Handled like a dice message. In addition, the dungeon master's combat controller records
        /// the init value for this user.
        /// </summary>
        public void sendInitiative(string initMessage, int init, string diceResults)
        {
            if (UIDndGameController.instance.isGameStart == false)
            {
                UIDndDiceController.instance.generateDiceAnimOnLocalVideo(diceResults);

                return;
            }

            Dictionary<string, object> userMessage = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "initiative" },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "diceResults", diceResults},
                { "thing", initMessage},
                { "init", init},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", userMessage);
        }

        /// <summary>
        /// Carries no userId, so every receiver applies the map, a uniform map scale on
        /// map2DQuadParent, the background, the music and the weather.
        /// </summary>
        public void sendEnvironmentEffectToAllPlayers(string backgroundSelected, string mapSelected, float mapScale, string musicSelected, string weatherSelected)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "effectAllEnvironment" },
                { "backgroundSelected", backgroundSelected },
                { "mapSelected", mapSelected},
                { "mapScale", mapScale},
                { "musicSelected", musicSelected},
                { "weatherSelected", weatherSelected},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Carries the target's userId, and only that client applies it. A dungeon master target
        /// keeps its own music, and this variant sends no map scale.
        /// </summary>
        public void sendEnvironmentEffectToPlayer(string userId, string backgroundSelected, string mapSelected, string musicSelected, string weatherSelected)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "effectPlayerEnvironment" },
                { "backgroundSelected", backgroundSelected },
                { "mapSelected", mapSelected},
                { "musicSelected", musicSelected},
                { "weatherSelected", weatherSelected},
                { "userId", userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// An empty userId shows the item on every client. Any other id shows it only on the client
        /// whose user id matches.
        /// </summary>
        public void sendEventShowItem(string userId, string item)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "showItem" },
                { "thing", item},
                { "userId", userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Uses the same targeting rule as sendEventShowItem: an empty userId reaches all clients,
        /// and an id reaches one.
        /// </summary>
        public void sendEventCondition(string userId, string[] conditions)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "showCondition" },
                { "conditions", conditions},
                { "userId", userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// The fog state travels as a single string. Only clients that are not the dungeon master
        /// import it, through FogOfWarController.importFOW.
        /// </summary>
        public void sendFogBytes(string fogBytes)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "isDM", UIDndGameController.instance.isDungeonMaster },
                { "state", "sendFog" },
                { "userId", Globals.user.userId},
                { "fogBytes", fogBytes},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Sends a "fowRequest" tagged with this user's id.
        /// </summary>
        public void requestFOWUpdate()
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "fowRequest" },
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Clients that are not the dungeon master reinitialize their fogOfWarTeam on receipt.
        /// </summary>
        public void resetFogOfWar()
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "resetFogOfWar" },
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Every receiver except the sender sets the fog quad's active state to isShow.
        /// </summary>
        public void setFogofWarQuadActive(bool isShow)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "fogOfWarState" },
                { "isShow", isShow},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Applied by every receiver except the sender, and only while the receiver's conference
        /// call object is active.
        /// </summary>
        public void sendEventCharacterTextActive(bool isShow)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "characterTextActive" },
                { "userId", Globals.user.userId},
                { "isShow", isShow},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Applied only on clients that are not the dungeon master.
        /// </summary>
        public void sendFogOfWarCircleRadius(float radiusValue)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "fogOfWarRadius" },
                {"radiusValue", radiusValue},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Applied only on clients that are not the dungeon master, through setMap2DScaling.
        /// </summary>
        public void sendMap2DScale(float mapScale)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "setMapScale" },
                {"mapScale", mapScale},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Vector3 values go into the payload as they are; receivers read them back with
        /// Parser.getVector3. Clients that are not the dungeon master pass all fields to
        /// MapController.adjustCreature.
        /// </summary>
        public void sendMapCreature(string mediaId, string mediaUrl, string mediaName, Vector3 mediaPos, Vector3 mediaRot, float mediaScale)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "mapCreature" },
                {"mediaId", mediaId},
                {"mediaName", mediaName},
                {"mediaUrl", mediaUrl},
                {"mediaPos", mediaPos},
                {"mediaRot", mediaRot},
                {"mediaScale", mediaScale},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Clients that are not the dungeon master remove the creature with this mediaId.
        /// </summary>
        public void deleteMapCreature(string mediaId)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "deleteMapCreature" },
                {"mediaId", mediaId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// A targetUserId of "all" moves every player's spawn point to mediaPos. Otherwise a player
        /// client that is the target moves its background camera, and other player clients move the
        /// target's token. The dungeon master moves the token unless the target or the sender is
        /// itself.
        /// </summary>
        public void sendUserBGVectors(string targetUserId, string race, Vector3 mediaPos, Vector3 mediaRot)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "userBGVectors" },
                {"mediaPos", mediaPos},
                {"mediaRot", mediaRot},
                { "userId", Globals.user.userId},
                { "targetUserId", targetUserId},
                { "race", race},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Clients that are not the dungeon master apply the position, rotation and size to the
        /// image with this mediaId.
        /// </summary>
        public void sendAdjustImageTransform(string mediaId, string mediaUrl, Vector3 mediaPos, Vector3 mediaRot, float mediaWidth, float mediaHeight)
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "adjustImage" },
                { "mediaId", mediaId },
                { "mediaUrl", mediaUrl},
                { "mediaPos", mediaPos},
                { "mediaRot", mediaRot},
                { "mediaWidth", mediaWidth},
                { "mediaHeight", mediaHeight},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }

        /// <summary>
        /// Clients that are not the dungeon master delete the image with this mediaId.
        /// </summary>
        public void sendEventDeleteImage(string mediaId)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "deleteImage" },
                {"mediaId", mediaId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Every other client applies these values to this user's green-screen video.
        /// </summary>
        public void sendGreenScreenPlayerComponents(Vector3 greenScreenPos, Vector3 greenScreenEulerAngles, Vector3 greenScreenScale, float greenScreenAlpha)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "greenScreenPlayerComponents" },
                {"greenScreenPos", greenScreenPos},
                {"greenScreenEulerAngles", greenScreenEulerAngles},
                {"greenScreenScale", greenScreenScale},
                {"greenScreenAlpha", greenScreenAlpha},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Same payload as sendGreenScreenPlayerComponents, under its own state. Receivers pass an
        /// extra true to adjustGreenScreenPlayer.
        /// </summary>
        public void sendGreenScreenPlayerMapComponents(Vector3 greenScreenPos, Vector3 greenScreenEulerAngles, Vector3 greenScreenScale, float greenScreenAlpha)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "greenScreenPlayerMapComponents" },
                {"greenScreenPos", greenScreenPos},
                {"greenScreenEulerAngles", greenScreenEulerAngles},
                {"greenScreenScale", greenScreenScale},
                {"greenScreenAlpha", greenScreenAlpha},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Every receiver drops the user from its roster. The leaving client's own copy then
        /// removes the channel and disconnects if isDM is true, or just disconnects otherwise.
        /// </summary>
        public void sendEventOnUserLeave(bool isDM)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "userLeft" },
                { "isDM", isDM},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// The caller's dictionary is nested as it is under "diceVectors".
        /// </summary>
        public void sendDiceVectors(Dictionary<string, object> diceVectors)
        {
            Dictionary<string, object> content = new Dictionary<string, object>()
            {
                { "game", "DND" },
                { "state", "diceRoll" },
                {"diceVectors", diceVectors},
                { "userId", Globals.user.userId},
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", content);
        }

        /// <summary>
        /// Announces departure as the current role, so quitting the dungeon master's client also
        /// triggers channel removal when the echo arrives.
        /// </summary>
        void OnApplicationQuit()
        {
            sendEventOnUserLeave(UIDndGameController.instance.isDungeonMaster);
        }

        /// <summary>
        /// Destroys every player button in both containers except the child named
        /// "affectAllPlayers". Unity defers Destroy to the end of the frame, so iterating the
        /// Transform while destroying its children does not skip any.
        /// </summary>
        public void clearPlayerContainer()
        {
            foreach (Transform child in playersContainer)
            {
                if (child.name != "affectAllPlayers")
                {
                    GameObject.Destroy(child.gameObject);
                }
            }

            foreach (Transform child in playersToolbarContainer)
            {
                if (child.name != "affectAllPlayers")
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// A new non-dungeon-master id gets an entry in userIds, two buttons, a combat entry and a
        /// DndUser, then a join reply. A dungeon master id only sets dmUserId and is added to
        /// userIds. A non-dungeon-master id already in userIds changes nothing.
        /// </summary>
        void addUser(string userId, string characterProfileURL, string characterNameIn, string characterRaceIn, int playerHP, int playerAC, bool isDM)
        {
            if (userIds.Contains(userId) == false && isDM == false)
            {
                userIds.Add(userId);
                createPlayerButton(userId, characterNameIn);
                UIDndCombatController.instance.generatePlayerCombatPrefab(userId, characterNameIn, playerHP, playerAC);

                Debug.Log(userId + " " + characterNameIn);

                DndUser dndUser = new DndUser();
                dndUser.userId = userId;
                dndUser.playerName = characterNameIn;
                dndUser.characterRace = characterRaceIn;
                dndUser.profileTextureURL = characterProfileURL;

                // With a URL, the DndUser reaches dndUsers only when the download coroutine ends,
                // so dndUsers can briefly have fewer entries than userIds.
                if (characterProfileURL != "")
                {
                    StartCoroutine(loadOnlineImageToUserTexture(characterProfileURL, dndUser, false));
                }
                else
                {
                    dndUsers.Add(dndUser);
                }
                // This reply is what lets a newcomer learn about players who were already in the
                // room.
                sendEventUserInfo();
            }
            else if (isDM == true) //Is DM
            {
                dmUserId = userId;

                if (userIds.Contains(dmUserId) == false)
                {
                    userIds.Add(dmUserId);
                }
            }
        }

        /// <summary>
        /// Makes one button for each container. Passing false to SetParent keeps the prefab's local
        /// layout values instead of its world position.
        /// </summary>
        void createPlayerButton(string userId, string playerName)
        {
            GameObject eventSystemGO = Instantiate(playerSelectionPrefab);
            GameObject eventSystemGO2 = Instantiate(playerSelectionPrefab);

            eventSystemGO.transform.SetParent(playersContainer, false);
            eventSystemGO2.transform.SetParent(playersToolbarContainer, false);

            eventSystemGO.GetComponent<PlayerPanelSelection>().setInfo(userId, playerName);
            eventSystemGO2.GetComponent<PlayerPanelSelection>().setInfo(userId, playerName);
        }

        /// <summary>
        /// Removes the id from userIds, dndUsers, both button containers and the combat list. An id
        /// that is not present leaves all of them unchanged.
        /// </summary>
        public void removeUser(string userIdIn)
        {
            if (userIds.Contains(userIdIn))
            {
                userIds.Remove(userIdIn);
            }

            for (int i = 0; i < dndUsers.Count; i++)
            {
                if (dndUsers[i].userId == userIdIn)
                {
                    dndUsers.Remove(dndUsers[i]);
                }
            }

            for (int i = 0; i < playersContainer.childCount; i++)
            {
                if (playersContainer.GetChild(i).GetComponent<PlayerPanelSelection>().userId == userIdIn)
                {
                    GameObject.Destroy(playersContainer.GetChild(i).gameObject);
                }
            }

            for (int i = 0; i < playersToolbarContainer.childCount; i++)
            {
                if (playersToolbarContainer.GetChild(i).GetComponent<PlayerPanelSelection>().userId == userIdIn)
                {
                    GameObject.Destroy(playersToolbarContainer.GetChild(i).gameObject);
                }
            }

            UIDndCombatController.instance.removeUserLeaveCombatPrefab(userIdIn);
        }

        /// <summary>
        /// Clearing Globals.isReconnect and cancelling the repeating initReconnect stops further
        /// reconnect attempts. Otherwise the next tick would reconnect to Globals.channelId.
        /// </summary>
        public void disconnect()
        {
            NetworkAPIManager.disconnect();
            Globals.isReconnect = false;
            CancelInvoke("initReconnect");
        }

        /// <summary>
        /// Works in two modes. The first call, with isReconnect false, only schedules itself to
        /// repeat every Config.INTERVAL_WEBSOCKET_RECONNECT and returns. Each later tick calls
        /// connect again while Globals.channelId is not empty, and sets isReconnecting.
        /// </summary>
        void initReconnect()
        {
            if (Globals.isReconnect == false)
            {
                Globals.isReconnect = true;
                InvokeRepeating("initReconnect", Config.INTERVAL_WEBSOCKET_RECONNECT, Config.INTERVAL_WEBSOCKET_RECONNECT);
                return;
            }

            if (Globals.channelId != "")
            {
                Globals.isReconnecting = true;
                NetworkAPIManager.connect(Globals.channelId);
            }
        }

        /// <summary>
        /// isMapToken picks where the user goes: false adds it to dndUsers, true makes a map token
        /// through MapController.instance. Either way the user is handed on after the request
        /// finishes, with or without a texture.
        /// </summary>
        IEnumerator loadOnlineImageToUserTexture(string MediaUrl, DndUser dndUser, bool isMapToken)
        {
            Debug.Log("loadOnlineImageToUserTexture mediaURL: " + MediaUrl);
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            yield return request.SendWebRequest();

            // A failed download leaves the user without a picture, as one with no profile URL.
            if (request.isNetworkError || request.isHttpError)
                Debug.Log(request.error);
            else
            {
                // The cast holds because UnityWebRequestTexture.GetTexture attaches a
                // DownloadHandlerTexture.
                Texture loadedTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                dndUser.profileTexture = loadedTexture;
            }

            if (isMapToken == false)
            {
                dndUsers.Add(dndUser);
            }
            else //Is Map Creature
            {
                MapController.instance.playerJoinCreateMapToken(dndUser);
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then applies the transform and alpha to the user's
        /// green-screen video, passing the current is2DMap value as the last argument.
        /// </summary>
        IEnumerator adjustingPlayerJoinTransform(string userId, Vector3 playerJoinPos, Vector3 playerJoinRot, Vector3 playerJoinScale, float playerJoinAlpha)
        {
            yield return new WaitForEndOfFrame();

            if (MapController.instance.is2DMap)
            {
                VirtualConferenceCall.instance.adjustGreenScreenPlayer(userId, playerJoinPos, playerJoinRot, playerJoinScale, playerJoinAlpha, true);
            }
            else
            {
                VirtualConferenceCall.instance.adjustGreenScreenPlayer(userId, playerJoinPos, playerJoinRot, playerJoinScale, playerJoinAlpha, false);
            }
        }

        /// <summary>
        /// Parses every field any state might use before the switch, and each case reads only the
        /// fields its sender sets. A return inside a case ends the handler just as break does,
        /// since nothing follows the switch. Unknown states do nothing.
        /// </summary>
        public void onEventGame(EventData eventData)
        {
            Debug.Log("[DndNetworkController] onEventGame: " + eventData.stringify());

            var data = eventData.data;
            string state = Parser.getString(data, "state");
            string userId = Parser.getString(data, "userId");
            bool isShow = Parser.getBoolean(data, "isShow");
            int numOfPlayers = Parser.getInt(data, "numOfPlayers");

            string characterName = Parser.getString(data, "characterName");
            string characterRace = Parser.getString(data, "characterRace");
            string characterProfileURL = Parser.getString(data, "characterProfileURL");
            int playerHP = Parser.getInt(data, "playerCurrentHp");
            int playerMaxHp = Parser.getInt(data, "playerMaxHp");
            int playerAC = Parser.getInt(data, "playerAC");
            int init = Parser.getInt(data, "init");
            bool isDM = Parser.getBoolean(data, "isDM");
            string thing = Parser.getString(data, "thing");
            string diceResults = Parser.getString(data, "diceResults");
            string[] conditions = Parser.getStringArray(data, "conditions");
            string effectBackgroundSelected = Parser.getString(data, "backgroundSelected");
            string effectMapSelected = Parser.getString(data, "mapSelected");
            string effectMusicSelected = Parser.getString(data, "musicSelected");
            string effectWeatherSelected = Parser.getString(data, "weatherSelected");
            float mapScale = Parser.getFloat(data, "mapScale");
            float radiusValue = Parser.getFloat(data, "radiusValue");


            //MAP TOKEN VARIABLES
            string targetUserId = Parser.getString(data, "targetUserId");
            string race = Parser.getString(data, "race");
            Vector3 mediaPos = Parser.getVector3(data, "mediaPos");
            Vector3 mediaRot = Parser.getVector3(data, "mediaRot");

            Vector3 greenScreenPos = Parser.getVector3(data, "greenScreenPos");
            Vector3 greenScreenEulerAngles = Parser.getVector3(data, "greenScreenEulerAngles");
            Vector3 greenScreenScale = Parser.getVector3(data, "greenScreenScale");
            float greenScreenAlpha = Parser.getFloat(data, "greenScreenAlpha");
            float mediaPosX = Parser.getFloat(data, "posX");
            float mediaPosY = Parser.getFloat(data, "posY");
            float mediaRotZ = Parser.getFloat(data, "rotZ");
            float mediaScaleX = Parser.getFloat(data, "scaleX");
            float mediaScaleY = Parser.getFloat(data, "scaleY");
            float mediaScale = Parser.getFloat(data, "mediaScale");

            string mediaId = Parser.getString(data, "mediaId");
            string mediaName = Parser.getString(data, "mediaName");
            string mediaUrl = Parser.getString(data, "mediaUrl");
            float mediaWidth = Parser.getFloat(data, "mediaWidth");
            float mediaHeight = Parser.getFloat(data, "mediaHeight");
            string fogBytes = Parser.getString(data, "fogBytes");
            string[] diceVectors = Parser.getStringArray(data, "diceVectors");

            switch (state)
            {
                case "join":
                    // Every receiver registers the sender. Only the dungeon master's client then
                    // does the extra welcome work below.
                    addUser(userId, characterProfileURL, characterName, characterRace, playerHP, playerAC, isDM);
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        // Re-sends the current environment to all players, so the newcomer
                        // receives it too.
                        UIDndPlayerPanelController.instance.applyEnvironmentsToAll();

                        DndUser dndUser = new DndUser();
                        dndUser.userId = userId;
                        dndUser.playerName = characterName;
                        dndUser.characterRace = characterRace;
                        dndUser.profileTextureURL = characterProfileURL;

                        if (characterProfileURL != "")
                        {
                            // true routes the loaded user to a map token rather than to dndUsers,
                            // which addUser has already handled.
                            StartCoroutine(loadOnlineImageToUserTexture(characterProfileURL, dndUser, true));
                        }
                        else
                        {
                            MapController.instance.playerJoinCreateMapToken(dndUser);
                        }

                        if (isDM == true && userIds.Contains(userId) == false)
                        {
                            userIds.Add(userId);
                        }

                        if (UIDndGameController.instance.isDungeonMaster == true && MapController.instance.is2DMap == true)
                        {
                            // Fog is pushed only when a 2D map is active.
                            FogOfWarController.instance.sendFogOfWarInfo();
                        }

                        instance.sendEventMicStatus();
                    }
                    break;

                case "ping":
                    // The dungeon master ignores its own ping. Other receivers register the
                    // sender, so a client that missed a "join" still adds that user on the next
                    // ping, and repeats are ignored through userIds.
                    if (UIDndGameController.instance.isDungeonMaster == true && userId == Globals.user.userId)
                    {
                        return;
                    }

                    if (isDM == true && userIds.Contains(userId) == false)
                    {
                        userIds.Add(userId);
                    }
                    addUser(userId, characterProfileURL, characterName, characterRace, playerHP, playerAC, isDM);
                    break;

                case "micStatus":
                    // The mute icon is shown or hidden by scaling it rather than deactivating it.
                    if (isShow == true)
                    {
                        UIDndAudioController.instance.micMutedIsolated.transform.localScale = new Vector3(1, 1, 1);
                    }
                    else
                    {
                        UIDndAudioController.instance.micMutedIsolated.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
                    }
                    break;

                case "numVideoPlayers":
                    // Compares the local connection count with the sender's. For example, local 2
                    // against a reported 3 shows the rejoin button, while 3 against 3 hides it.
                    if (userId == Globals.user.userId) return;

                    if (VirtualConferenceCall.instance.ConnectionCount < numOfPlayers)
                    {
                        UIDndVideoConferenceController.instance.rejoinConferenceCallButton.SetActive(true);
                    }
                    else
                    {
                        UIDndVideoConferenceController.instance.rejoinConferenceCallButton.SetActive(false);
                    }

                    // Within 12 s of this client's own broadcast it does not answer. Otherwise it
                    // schedules its own count broadcast.
                    if (_sentNumOfPlayers == true) return;
                    sendNumberOfVideoPlayers();
                    break;

                case "characterProperty":
                    // Updates the sender's name both on its video and in the combat list.
                    VirtualConferenceCall.instance.adjustVideoCharacterProperties(userId, characterName);
                    UIDndCombatController.instance.adjustPlayerName(userId, characterName);
                    break;

                case "clearEffectsAllPlayers":
                    UIDungeonMasterController.instance.clearEffects();
                    break;

                case "effectAllEnvironment":
                    float scale = 1f;
                    // The received scale replaces the 1 set above and is applied on all three
                    // axes.
                    scale = mapScale;
                    UIDndMapController.instance.setMap(effectMapSelected);
                    UIDndMapController.instance.map2DQuadParent.transform.localScale = new Vector3(scale, scale, scale);
                    UIDndBackgroundController.instance.changeSegmentedBackground(effectBackgroundSelected);
                    DndAudioController.instance.setAmbienceMusic(effectMusicSelected);
                    UIDndWeatherController.instance.onSelectWeather(effectWeatherSelected);
                    break;
                case "effectPlayerEnvironment":
                    // Only the targeted client applies it. The dungeon master keeps its own music.
                    if (Globals.user.userId != userId) return;

                    if (UIDndGameController.instance.isDungeonMaster == false)
                    {
                        DndAudioController.instance.setAmbienceMusic(effectMusicSelected);
                    }

                    UIDndMapController.instance.setMap(effectMapSelected);
                    UIDndBackgroundController.instance.changeSegmentedBackground(effectBackgroundSelected);
                    UIDndWeatherController.instance.onSelectWeather(effectWeatherSelected);

                    break;

                case "characterTextActive":
                    // Ignores its own event and any event that arrives while the conference call
                    // object is inactive.
                    if (userId == Globals.user.userId || UIDndVideoConferenceController.instance.virtualConferenceCall.gameObject.activeSelf == false) return;
                    VirtualConferenceCall.instance.showPlayerCharacterText(userId, isShow);
                    break;

                case "userMessage":
                    // The sender already has its text, so only the other clients add it.
                    if (Globals.user.userId != userId)
                        UIDndMessageController.instance.generateUserMessage(characterName, thing);

                    break;

                case "userDiceMessage":
                    // Not shown while third-party streaming. The sender's own client also draws
                    // the dice above its video.
                    if (DndConfig.IS_THIRD_PARTY_STREAMING == false) VirtualConferenceCall.instance.generateDicesAbovePlayerVideo(userId, diceResults);
                    if (Globals.user.userId != userId)
                        UIDndMessageController.instance.generateUserDiceMessage(thing);

                    break;

                case "initiative":
                    if (DndConfig.IS_THIRD_PARTY_STREAMING == false) VirtualConferenceCall.instance.generateDicesAbovePlayerVideo(userId, diceResults);
                    if (Globals.user.userId != userId)
                        UIDndMessageController.instance.generateUserDiceMessage(thing);

                    // Only the dungeon master's combat controller tracks initiative order.
                    if (UIDndGameController.instance.isDungeonMaster == false) return;
                    UIDndCombatController.instance.playerRollInit(userId, init);
                    break;

                case "sendPlayerACAndHP":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        // Only the dungeon master updates the combat list, but every client
                        // updates the HP shown on the video.
                        UIDndCombatController.instance.playerAdjustAcAndHp(userId, playerAC, playerHP);
                    }
                    VirtualConferenceCall.instance.adjustVideoCharacterHp(userId, playerHP, playerMaxHp);

                    break;

                case "showItem":
                    // An empty userId means every client; otherwise only the matching client shows
                    // the item.
                    if (userId != "" && userId != Globals.user.userId) return;
                    UIDndItemController.instance.showItem(thing);

                    break;

                case "showCondition":
                    if (userId != "" && userId != Globals.user.userId) return;
                    UIDndConditionController.instance.showCondition(conditions);

                    break;

                case "setMapScale":
                    // The dungeon master's client skips this and the following map, image and
                    // creature states.
                    if (UIDndGameController.instance.isDungeonMaster) return;

                    UIDndMapController.instance.setMap2DScaling(mapScale);

                    break;

                case "fogOfWarRadius":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    VirtualConferenceCall.instance.adjustFogOfWarRadius(radiusValue);
                    break;

                case "adjustImage":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    UIDndImagesController.instance.adjustImage(mediaId, mediaUrl, mediaPos, mediaRot, mediaWidth, mediaHeight);
                    break;

                case "deleteImage":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    UIDndImagesController.instance.deleteImage(mediaId);
                    break;

                //Map Token
                case "mapCreature":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    _mapController.adjustCreature(mediaId, mediaUrl, mediaName, mediaPos, mediaRot, mediaScale);

                    break;

                case "deleteMapCreature":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    _mapController.deletePlayerCreature(mediaId);

                    break;

                case "userBGVectors":
                    // "all" moves every player's spawn point and ends handling; no per-user
                    // routing happens.
                    if (targetUserId == "all") //Set all player spawn point
                    {
                        VirtualConferenceCall.instance.setPlayersSpawn(mediaPos);
                        return;
                    }

                    if (UIDndGameController.instance.isDungeonMaster == false)
                    {
                        // A player ignores its own update. If it is the target it moves its
                        // background camera; if not, it moves the target's token.
                        if (userId == Globals.user.userId) return;

                        if (targetUserId == Globals.user.userId)
                        {
                            UIDndBackgroundController.instance.setBackgroundCameraAndRotation(mediaPos, mediaRot);
                        }
                        else
                        {
                            _mapController.adjustPlayer(targetUserId, race, mediaPos, mediaRot);
                        }
                    }
                    else
                    {
                        // The dungeon master skips updates about itself or sent by itself, and
                        // applies the rest to the target's token.
                        if (targetUserId == Globals.user.userId || userId == Globals.user.userId) return;

                        _mapController.dmAdjustPlayerToken(targetUserId, mediaPos, mediaRot);
                    }
                    break;

                //GREENSCREEN
                case "greenScreenPlayerComponents":
                    // The sender has already applied its own green-screen values, so only the
                    // other clients apply them here.
                    if (userId == Globals.user.userId) return;

                    VirtualConferenceCall.instance.adjustGreenScreenPlayer(userId, greenScreenPos, greenScreenEulerAngles, greenScreenScale, greenScreenAlpha);

                    break;

                case "greenScreenPlayerMapComponents":
                    if (userId == Globals.user.userId) return;

                    VirtualConferenceCall.instance.adjustGreenScreenPlayer(userId, greenScreenPos, greenScreenEulerAngles, greenScreenScale, greenScreenAlpha, true);

                    break;
                //FOG OF WAR
                case "sendFog":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    // Only clients that are not the dungeon master replace their fog with the
                    // received string.
                    FogOfWarController.instance.importFOW(fogBytes);
                    break;

                case "resetFogOfWar":
                    if (UIDndGameController.instance.isDungeonMaster) return;
                    fogOfWarTeam.Reinitialize();
                    break;

                case "fogOfWarState":
                    // The sender's own client is skipped.
                    if (userId == Globals.user.userId) return;
                    FogOfWarController.instance.fogOfWarQuad.SetActive(isShow);
                    break;

                //USER LEFT
                case "userLeft":
                    // Runs on every client, the leaving one included, before the checks below
                    // decide whether this client itself must leave.
                    removeUser(userId);

                    // The departing dungeon master's own client deletes the channel, then
                    // disconnects once removal succeeds. A departing player's own client only
                    // disconnects.
                    if (isDM == true && Globals.user.userId == userId)
                    {
                        removeChannel(Globals.user.channelId, true);
                    }
                    else if (Globals.user.userId == userId)
                    {
                        disconnect();
                    }

                    Debug.Log("[DNDNetwork] userLeft userId: " + userId + " , _dmUserId" + dmUserId);

                    // Other clients see the dungeon-master-left window; the dungeon master's own
                    // client does not.
                    if (userId == dmUserId && Globals.user.userId != dmUserId)
                    {
                        UIDndGameController.instance.showDMLeftWindow(true);
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancels before re-arming, so repeated calls never leave two ping timers running. The
        /// first ping comes after 5 s, then at the dungeon master or player interval from Config.
        /// </summary>
        public void enablePing(bool isEnable)
        {
            if (isEnable)
            {
                CancelInvoke("pinging");

                if (UIDndGameController.instance.isDungeonMaster)
                {
                    InvokeRepeating("pinging", 5.0f, Config.DM_INTERVAL_PING);
                }
                else
                {
                    InvokeRepeating("pinging", 5.0f, Config.PLAYER_INTERVAL_PING);
                }
            }
            else
            {
                CancelInvoke("pinging");
            }
        }

        /// <summary>
        /// Presence beacon carrying role, id, name and race. Receivers register unknown senders
        /// through the "ping" case.
        /// </summary>
        void pinging()
        {
            Dictionary<string, object> message = new Dictionary<string, object>()
            {
                {"game", "DND" },
                { "state", "ping" },
                { "isDM", UIDndGameController.instance.isDungeonMaster },
                { "userId", Globals.user.userId },
                { "characterName", UIDndCharacterController.instance.characterName },
                { "characterRace", UIDndCharacterController.instance.race },
                { "channelId", roomCode }
            };

            NetworkAPIManager.sendEvent("game", message);
        }
    }
}
