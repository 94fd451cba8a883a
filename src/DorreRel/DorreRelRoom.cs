/*
 * Keeps the local user's membership in a video channel: it joins from a deep link, a backend-made
 * channel, a friend's channel or a public room, tracks remote users' video surfaces, reacts to
 * join, leave and quit events, and sends matching events to the backend. Start must run first,
 * since it sets the static instance and subscribes the EventManager handlers that route remote
 * join, leave and quit events into onUserJoined and onUserOffline. The uids, hostSurfaces,
 * otherUserIds and userIdsByUid collections, the player counter and Globals.channelId form shared
 * state that join fills and leaveChannel clears. leaveChannel ends by re-running autoJoinChannel
 * when _leavingThenAutoJoining was set beforehand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using Newtonsoft.Json;
using TMPro;
using Wolf3D.ReadyPlayerMe.AvatarSDK;

namespace DorreRel {

    public class DorreRelRoom : MonoBehaviour
    {
        /// <summary>
        /// Ids are removed from this list in removeOfflineUser and removeUserOfflineProperties when
        /// a user goes away.
        /// </summary>
        public List<string> uidsReady   = new List<string>();
        /// <summary>
        /// Ids of everyone in the channel, self included (added in onJoinChannelSuccess);
        /// destroyOtherVideoSurfaces pairs its indexes with hostSurfaces, so each entry is expected
        /// to be a hostSurfaces key.
        /// </summary>
        public List<string> uids = new List<string>();
        /// <summary>
        /// Filled with Dictionary.Add in onJoinChannelSuccess, which throws on a duplicate key, so
        /// it has to be cleared by leaveChannel before the same user joins again.
        /// </summary>
        public Dictionary<string, string> userIdsByUid = new Dictionary<string, string>();
        /// <summary>
        /// Maps each user id to that user's video surface; the local user maps to selfiePushFrame.
        /// </summary>
        public Dictionary<string, GameObject> hostSurfaces = new Dictionary<string, GameObject>();
        /// <summary>
        /// Assigned in Start rather than Awake, so it is still null while other objects run their
        /// Awake.
        /// </summary>
        public static DorreRelRoom instance;
        public Camera banubaCamera;
        public Canvas lobbyCanvas;
        public GameObject selfieStreams;
        public Transform selfieContainer;
        public GameObject selfieCamera;
        public GameObject selfiePushFrame;
        /// <summary>
        /// Remote users only; the local id never goes in here.
        /// </summary>
        public List<string> otherUserIds = new List<string>();
        public GameObject lutButton;
        public Transform roomTitleText;
        public GameObject loadingSplash;
        public GameObject loadingBoxOverlayCanvas;
        public bool isGameStarted = false;
        public bool isGameLoading = false;
        public bool isGameLoaded = false;
        
        [SerializeField] int _timestamp = 100;
        /// <summary>
        /// setPlayerState sends the member name through ToString as the "state" value, so renaming
        /// a member changes what listeners receive.
        /// </summary>
        enum playerState {
            onUserJoined = 0,
            onUserOffline = 1,
            leavingChannel = 2,
            closeGame = 3
        };
        PlayerLayoutsController _playerLayoutsController;

        UILobbyController _uiLobbyController;
        [Header("Dialogue Box Warning")]
        public GameObject leaveChannelWarning;
        
        public bool isSendFrame = false;
        public GameObject banubaAssets;
        public RectTransform banubaCameraPlane;
        [HideInInspector] public float banubaCameraPlaneWidth;
        [HideInInspector] public float banubaCameraPlaneHeight;
        Vector3 _banubaCameraPlaneLocalEulerAngles;
        public string selfuid;
        
        /// <summary>
        /// Set when the app loses focus while alone in the channel; _focusingApplication clears it
        /// on refocus.
        /// </summary>
        bool _audioDisabled;
        /// <summary>
        /// Read by OnLeaveChannelHandler at the end of leaveChannel to decide whether to auto-join
        /// a new channel.
        /// </summary>
        bool _leavingThenAutoJoining = false;
        bool _banubaActive = false;
        bool _setBanubaCameraPlane = false;
        /// <summary>
        /// Counts self plus remote users: +1 in onJoinChannelSuccess and onUserJoined, -1 in
        /// onUserOffline, reset to 0 in leaveChannel; checkIfRoomFull compares it with the player
        /// limit.
        /// </summary>
        [SerializeField] int _playersInChannel = 0;
        [SerializeField] bool _isJoinTimer;
        /// <summary>
        /// Incremented by join and reset to 0 by onJoinChannelSuccess, which join calls right
        /// afterwards.
        /// </summary>
        int _joinIndex;
        bool _initJoining = false;
        bool _joiningSelfieCam = false;
        
        bool _onTapLeaveChannel = false;
        // Mono ---------------------------------------------------------
        void Awake() {

        }

        void Start()
        {
            instance = this;
            _playerLayoutsController = GetComponent<PlayerLayoutsController>();
            _uiLobbyController       = GetComponent<UILobbyController>();
            // Paired with removeListeners in OnDestroy so a destroyed room no longer receives
            // EventManager callbacks.
            addListeners();
        }

        // Banubaextn -----------------------------------------------------
        public void loadEngine() {
        }
        public void unloadEngine() {
        }
        public void EnableVideo(bool paused) {
        }
        public void MuteMicrophone(bool isMute) {
        }
        


        // Join ------------------------------------------------------------
        public void autoJoinChannel() {
            // Two paths: a pending deep link supplies the channel id, otherwise the backend
            // creates one; both connect before calling join.
            Debug.Log("[DorreRelRoom] calling autojoinChannel");

            if (Globals.urlDeepLink != "") {

                string channelId = Parser.getStringFromUrlParametersString(Globals.urlDeepLink, "c");
                // Cleared once read, so the link is used once and the next auto-join asks the
                // backend for a fresh channel.
                Globals.urlDeepLink = "";

                Debug.Log("[DorreRelRoom] deepLinkJoin channelId: "+channelId);

                Timing.RunCoroutine(_updateSplashScreenText("Counting the bits"));

                NetworkAPIManager.connect(channelId);
                join(channelId);

            } else {
                // Asks the backend for a new channel id. On error it logs and tries again after
                // INTERVAL_REJOIN_CONFERENCE seconds.
                NetworkAPIManager.newChannel((channelId) => {

                    Debug.Log("[DorreRelRoom] autojoin channelId: "+channelId);

                    Timing.RunCoroutine(_updateSplashScreenText("Counting the bits")); 
                    
                    NetworkAPIManager.connect(channelId);
                    join(channelId);
                    
                }, (error) => {
                    Debug.Log("[DorreRelRoom] failed to form a new channelId");
                    // Invoke goes by method name, so this retries until newChannel succeeds and
                    // breaks silently if the method is renamed.
                    Invoke("autoJoinChannel", Config.INTERVAL_REJOIN_CONFERENCE);
                });
            }
        }

        void addListeners() {
            EventManager.instance.eventChat.AddListener(onEventChat);
            EventManager.instance.eventDeepLink.AddListener(onEventDeepLink);
            EventManager.instance.eventJoin.AddListener(onEventJoin);
            EventManager.instance.eventLeave.AddListener(onEventLeave);
            EventManager.instance.eventQuitApp.AddListener(onEventQuitApp);
        }
        void removeListeners() {
            EventManager.instance.eventChat.RemoveListener(onEventChat);
            EventManager.instance.eventDeepLink.RemoveListener(onEventDeepLink);
            EventManager.instance.eventJoin.RemoveListener(onEventJoin);
            EventManager.instance.eventLeave.RemoveListener(onEventLeave);
            EventManager.instance.eventQuitApp.RemoveListener(onEventQuitApp);
        }
        void OnDestroy() {
            removeListeners();
        }
        /// <summary>
        /// Sets the global channel id, treats the join as immediately successful by calling
        /// onJoinChannelSuccess, then broadcasts a "join" event so other clients reach onUserJoined
        /// through onEventJoin.
        /// </summary>
        public void join(string channelId) {
            Debug.Log("[DorreRelRoom] calling join (channel = "+channelId+")");
            Globals.channelId = channelId;

            Debug.Log("[DorreRelRoom] Joining Channel");
            Timing.RunCoroutine(_updateSplashScreenText("Give me a sec."));

            // Only the first join ever sets the join timer flag; onJoinChannelSuccess clears it
            // again.
            if(!_initJoining) {
                _isJoinTimer = true;
                _initJoining = true;
            }

            _joinIndex++;

            // Example: with _joinIndex at 2 the splash reads "Pew 2"; at 1 it reads just "Pew".
            if(_joinIndex > 1) {
                Timing.RunCoroutine(_updateSplashScreenText("Pew "+_joinIndex)); 

            }else{
                Timing.RunCoroutine(_updateSplashScreenText("Pew")); 
            }

            if(_onTapLeaveChannel) {
                _onTapLeaveChannel = false;
            }

            onJoinChannelSuccess(channelId, Globals.user.userId);

            Dictionary<string, object> data = new Dictionary<string, object>() {

                {"userId", Globals.user.userId},
                {"channelId", Globals.channelId}
            };

            NetworkAPIManager.sendEvent("join", data);
        }

        /// <summary>
        /// True starts the push-frame coroutine; false shows the splash, hides the selfie push
        /// frame and re-lays the streams unless the user is signing out.
        /// </summary>
        public void enablePushFrames(bool isEnablePushFrame, bool isEnableLocalVideoWhenDisablingPushingFrames = true, bool isSignout = false) {
            if (isEnablePushFrame) {
                Timing.RunCoroutine(_enablingPushFrames());
            } else {
                loadSplash();

                UIUtils.setFastUI(false);
                _banubaActive = false;
                selfiePushFrame.SetActive(false);

                if(!isSignout){
                    _playerLayoutsController.arrangeSelfieStreams();
                }
            }
        }

        public void enableAgoraCamera() {
            Timing.RunCoroutine(_enablingAgoraCamera());
        }

        /// <summary>
        /// Waits a frame before the UI change and another after it before logging.
        /// </summary>
        IEnumerator<float> _enablingAgoraCamera() {
            yield return Timing.WaitForOneFrame;

            UIUtils.setFastUI(false);

            selfiePushFrame.SetActive(false);

            _playerLayoutsController.arrangeSelfieStreams();
            
            yield return Timing.WaitForOneFrame;
            Debug.Log("[DorreRelRoom] _enablingAgoraCamera");
        }

        /// <summary>
        /// Waits one frame, positions the camera plane, then waits one second and a frame before
        /// laying out the streams, skipping the layout once a game has started.
        /// </summary>
        IEnumerator<float> _enablingPushFrames() {

            yield return Timing.WaitForOneFrame;
            setBanubaCameraPlane();
            yield return Timing.WaitForSeconds(1.0f);
            yield return Timing.WaitForOneFrame;

            if(!isGameStarted) {
                _playerLayoutsController.arrangeSelfieStreams(true);
            }
        }

        void setBanubaCameraPlane() {
            Debug.Log("[DorreRelRoom] setBanubaCameraPlane eulerAnglesY: "+_banubaCameraPlaneLocalEulerAngles);
        }

        /// <summary>
        /// Tells the backend through a "game" event that this user closed the game.
        /// </summary>
        void setGameStateEventGameClosed() {

            Dictionary<string, object> data = new Dictionary<string, object>() {
                {"state", "closeGame"},
                {"uid", selfuid},
                {"userId", Globals.user.userId},
                {"channelId", Globals.channelId}
            };

            NetworkAPIManager.sendEvent("game", data);
        }
        /// <summary>
        /// Runs as the last step of leaveChannel; the flag is cleared after the auto-join call so
        /// one leave triggers at most one rejoin.
        /// </summary>
        void OnLeaveChannelHandler() {
            if(_leavingThenAutoJoining) {
                autoJoinChannel();
                _leavingThenAutoJoining = false;
            }
        }

        /// <summary>
        /// Order matters: status events go out while Globals.channelId is still set, then surfaces
        /// are destroyed before the collections are cleared, then lobby UI and game are reset, and
        /// last the "leave" event is sent with the saved id.
        /// </summary>
        public void leaveChannel(bool isSignOut = false) {
            Debug.Log("[DorreRelRoom] leaveChannel");

            // On sign-out neither the local status event nor the backend status event is sent.
            if(!isSignOut) {
                triggerEventStatusLeaveChannel();
                sendEventStatusLeaveChannel();
            }
            Debug.Log("[DorreRelRoom] leaveChannel triggered");

                // The "leave" event sent below names the channel left, kept here before the id is cleared.
                string channelId = Globals.channelId;
                Globals.channelId = "";

                // Must run before the Clear calls below, because it looks surfaces up through uids
                // and hostSurfaces.
                destroyOtherVideoSurfaces();

                uids.Clear();
                hostSurfaces.Clear();
                otherUserIds.Clear();
                userIdsByUid.Clear();

                _playersInChannel = 0;
                resizeRectPushFrame(false);

                _playerLayoutsController.arrangeSelfieStreams(isSignOut);

                _uiLobbyController.leftChannel();
                updateRoomTitleText("");
                GamesController.instance.closeGame();
                Globals.isJoinedRoom = false;
                UILobbyController.instance.updateBackground();

                // Passes isSignOut on so the audio controller can treat sign-out differently when
                // setting the mic.
                AudioController.instance.setMic(true, isSignOut);

                UILobbyController.instance.showRoomFullText(false);

                Dictionary<string, object> data = new Dictionary<string, object>() {

                    {"userId", Globals.user.userId},
                    {"channelId", channelId}
                };

                NetworkAPIManager.sendEvent("leave", data);
                Debug.Log("[DorreRelRoom] left channel");

                OnLeaveChannelHandler();
        }

        /// <summary>
        /// Called before leaveChannel clears Globals.channelId, so the event still names the
        /// channel being left.
        /// </summary>
        void sendEventStatusLeaveChannel() {

            Dictionary<string, object> data = new Dictionary<string, object>() {
                {"state", "leaveChannel"},
                {"uid", selfuid},
                {"userId", Globals.user.userId},
                {"channelId", Globals.channelId}
            };

            NetworkAPIManager.sendEvent("status", data);
        }

        /// <summary>
        /// Raised only on the local EventManager, not sent to the backend.
        /// </summary>
        void triggerEventStatusJoinChannel() {
            Dictionary<string, object> confData = new Dictionary<string, object> {
                {"isSelfJoinChannel", true},
                {"isOnline", true},
                {"channelId", Globals.channelId}
            };

            Dictionary<string, object> eventData = new Dictionary<string, object> {
                { "action", "status"},
                { "data", confData}
            };

            EventData chat = new EventData(eventData);
            
            EventManager.instance.eventStatus.Invoke(chat);
        }

        void triggerEventStatusLeaveChannel() {
            Dictionary<string, object> confData = new Dictionary<string, object> {
                {"isSelfLeftChannel", true},
                {"channelId", Globals.channelId}
            };

            Dictionary<string, object> eventData = new Dictionary<string, object> {
                { "action", "status"},
                { "data", confData}
            };

            EventData chat = new EventData(eventData);
            
            EventManager.instance.eventStatus.Invoke(chat);
        }
        
        /// <summary>
        /// Pairs index i of uids with a hostSurfaces key and keeps the local surface, whose name
        /// was set to selfuid in onJoinChannelSuccess. Destroy takes effect at the end of the
        /// frame, so the dictionary is not changed while looping.
        /// </summary>
        void destroyOtherVideoSurfaces() {
            for (var i = 0; i < hostSurfaces.Count; i++) {
                if (hostSurfaces[uids[i]].name != selfuid) {
                    Destroy(hostSurfaces[uids[i]]);
                }
            }
        }

        // events ------------------------------------------------------------
        void onJoinChannelSuccess(string channelId, string userId) {
            // Registers the local user as a channel member: resets join counters, maps selfuid to
            // selfiePushFrame, counts the player, then schedules the joined event, room-full check
            // and splash hiding.
            Debug.Log("JoinChannelSuccessHandler: userId = " + userId + " channelId = " + channelId);
            _joinIndex = 0;
            _isJoinTimer = false;
            
            Timing.RunCoroutine(_updateSplashScreenText("Pew Issa Chopper!")); 
            // Puts the selfie camera view back at its anchor origin.
            selfieCamera.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            selfuid = userId;
            // Naming the push frame after the user lets GameObject.Find(userId) and the name check
            // in destroyOtherVideoSurfaces recognise it.
            selfiePushFrame.name = userId;
            
            hostSurfaces[selfuid] = selfiePushFrame;

            userIdsByUid.Add(userId, Globals.user.userId);
            uids.Add(userId);
            _playersInChannel++;


            Timing.RunCoroutine(_updateSplashScreenText("LOL! Lets Go!")); 

            // Links the channel to the current Globals.roomId on the backend.
            NetworkAPIManager.updateChannel(channelId, Globals.roomId);
            
            Timing.RunCoroutine(_updateSplashScreenText("You’re in!")); 

            triggerEventStatusJoinChannel();

            // When joinining the room
            Invoke("sendEventUserJoined", 1.5f);
            // Checked 2 s after joining so that remote joins arriving meanwhile are counted.
            Invoke("checkIfRoomFull", 2f);
            hideLoadingSplash(3f);

            // Update Game Gallery
            UILobbyController.instance.updateGameGalleryCards();
            
        }

        /// <summary>
        /// Strictly greater: with a limit of 4, the room-full text shows only once 5 players are
        /// counted.
        /// </summary>
        void checkIfRoomFull() {
            if(_playersInChannel > Config.MAXIMUM_NUM_OF_PLAYERS) {
                UILobbyController.instance.showRoomFullText(true);
            }
        }

        public void resizeRectPushFrame(bool isResizePushFramesInGame = false) {
        }

        public void resizeRectSmallWindow(bool isSmallWindow) {
        }

        /// <summary>
        /// Adds a remote user: records the id, builds a video surface for them, counts them,
        /// re-lays the streams and re-announces the local user.
        /// </summary>
        void onUserJoined(string userId) {
            Debug.Log("DorreRelRoom onUserJoined");

        TapticManager.Impact(ImpactFeedback.Light);
            
            // uids includes the local user, so with a limit of 4 at most 3 remote ids are recorded
            // here.
            if (uids.Count < Config.MAXIMUM_NUM_OF_PLAYERS) {

                if(!uids.Contains(userId)) {
                    uids.Add(userId);
                }

                if(!otherUserIds.Contains(userId)) {
                    otherUserIds.Add(userId);
                }
            }

            // If an object with this name already exists, the surface is not rebuilt and the
            // counter is not incremented again.
            if(GameObject.Find(userId) != null) {
                return;
            }

            // The user's video surface, named after the user, in the selfie container until it is laid out, as the
            // video engine makes it for a remote user.
            hostSurfaces[userId] = new GameObject(userId, typeof(RectTransform), typeof(RawImage));
            // worldPositionStays false keeps the new surface in the container's local layout
            // space.
            hostSurfaces[userId].transform.SetParent(selfieContainer, false);
                
            _playersInChannel++;
            UILobbyController.instance.updateBackground();

            PlayerLayoutsController.instance.arrangeSelfieStreams(false);

            resizeRectPushFrame(false);
            Debug.Log("DorreRelRoom onUserJoined arrangeSelfieStreams");

            // Local setGameState event only, carrying the joined user's id.
            setPlayerState(playerState.onUserJoined, userId);

            // Re-sends the local user's playerState userJoined 1.5 s after each newcomer appears.
            Invoke("sendEventUserJoined", 1.5f);

            // Update Game Gallery
            UILobbyController.instance.updateGameGalleryCards();
        }

        /// <summary>
        /// Sends the local user's name and ids as a playerState "userJoined" event; returns early
        /// when the local user is alone.
        /// </summary>
        void sendEventUserJoined() {
            if(uids.Count <= 1){
                return;
            }
            Debug.Log("sendEventUserJoined fullname: "+Globals.user.name
            +" userId: "+Globals.user.userId+" channelId: "+Globals.channelId);

            Dictionary<string, object> data = new Dictionary<string, object>() {
                {"state", "userJoined"},
                {"fullName", Globals.user.name},
                {"uid", selfuid},
                {"userId", Globals.user.userId},
                {"channelId", Globals.channelId}
            };

            NetworkAPIManager.sendEvent("playerState", data);
            Debug.Log("DorreRelRoom sendEventUserJoined");
        }

        /// <summary>
        /// Ids not in uids are ignored, so repeated leave or quit events for one user do nothing.
        /// </summary>
        void onUserOffline(string userId) {
            if (!uids.Contains(userId)) {
                return;
            }
            
            Debug.Log("onUserOffline: userId = " + userId);
            
            Debug.Log("[DorreRelRoom] onUserOffline isGameStarted: "+isGameStarted+" hostingCount: "+uids.Count);

            // Looks the user up directly in hostSurfaces, so that key must exist when this runs.
            hideAddFriendShortcutButton(userId);

            // Three cases: game running only reports the state change; game loaded but not started
            // closes it and resets the lobby; otherwise just resets the lobby.
            if (isGameStarted){
                Debug.Log("DorreRelRoom onUserOffline isGameStarted true");
                setPlayerState(playerState.onUserOffline, userId);

            }else if (!isGameStarted && isGameLoaded) {
                GamesController.instance.closeGame();
                resetLobbyUI(userId);

            }else{
                Debug.Log("DorreRelRoom onUserOffline isGameStarted false");
                
                resetLobbyUI(userId);
            }

            _playersInChannel--;
            UILobbyController.instance.updateBackground();

            // resetLobbyUI has already removed the user in the two lobby cases; this removal
            // matters for the game-running case, and only while not playing.
            if (!Globals.isPlayingGame) {
                removeOfflineUser(userId);
            }
        }

        /// <summary>
        /// Destroys any object named after the user, drops the id from every collection and
        /// refreshes the gallery cards.
        /// </summary>
        void removeOfflineUser(string userId) {
            var offlineSelfieCamGO = GameObject.Find(userId);

            if (offlineSelfieCamGO != null) {
                Destroy(offlineSelfieCamGO);
            }

            otherUserIds.Remove(userId);
            uids.Remove(userId);
            hostSurfaces.Remove(userId);
            uidsReady.Remove(userId);
            userIdsByUid.Remove(userId);

            UILobbyController.instance.updateGameGalleryCards();
        }

        /// <summary>
        /// An empty uid returns at once; otherwise the "addFriendPlayerWindow" child of the
        /// surface's parent is hidden when present.
        /// </summary>
        void hideAddFriendShortcutButton(string uid) {

            if (uid == "") {
                return;
            }
            var parentTransform = hostSurfaces[uid].transform.parent;

            if (parentTransform.transform.Find("addFriendPlayerWindow") != null) {
                parentTransform.transform.Find("addFriendPlayerWindow").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Like removeOfflineUser, but it also destroys the stored surface and resizes the push
        /// frame instead of refreshing the gallery; the uid must be a hostSurfaces key.
        /// </summary>
        public void removeUserOfflineProperties(string uid) {
            var offlineSelfieCamGO = GameObject.Find(uid);

            if (offlineSelfieCamGO != null) {
                Destroy(offlineSelfieCamGO);
            }

            if(hostSurfaces[uid] != null) {
                Destroy(hostSurfaces[uid]);
            }

            otherUserIds.Remove(uid);
            uids.Remove(uid);
            hostSurfaces.Remove(uid);
            uidsReady.Remove(uid);
            userIdsByUid.Remove(uid);

            resizeRectPushFrame(false);
        }

        /// <summary>
        /// Collections are changed only when hostSurfaces holds the uid; uidsReady is left
        /// untouched here.
        /// </summary>
        void resetLobbyUI(string uid) {
            var offlineSelfieCamGO = GameObject.Find(uid);

            if (offlineSelfieCamGO != null) {
                Destroy(offlineSelfieCamGO);
            }

            if(hostSurfaces.ContainsKey(uid)) {
                Destroy(hostSurfaces[uid]);

                otherUserIds.Remove(uid);
                uids.Remove(uid);
                hostSurfaces.Remove(uid);
                userIdsByUid.Remove(uid);
            }
            
            _playerLayoutsController.arrangeSelfieStreams();
            UILobbyController.instance.setUIToLobby();
        }

        void OnApplicationPause(bool pause) {

        }

        /// <summary>
        /// Skipped until authenticated; losing focus while alone disconnects, and regaining focus
        /// starts the reconnect coroutine.
        /// </summary>
        void OnApplicationFocus(bool hasFocus) {
            if (!DorreRelAuth.instance.isAuthenticated) {
                return;
            }

            if (uids.Count < 2 && !hasFocus) {
                NetworkAPIManager.disconnect();

                _audioDisabled = true;
            }

            if(hasFocus) {
                Timing.RunCoroutine(_focusingApplication());
            }
        }

        /// <summary>
        /// Both branches reconnect; the flag only decides whether _audioDisabled is cleared first.
        /// </summary>
        IEnumerator<float> _focusingApplication() {

            yield return Timing.WaitForOneFrame;
            if (_audioDisabled) {
                Debug.Log("[DorreRelRoom] _focusingApplication");
                _audioDisabled = false;
                networkManagerConnectChannel();
                yield break;
            }

            networkManagerConnectChannel();
        }

        /// <summary>
        /// Does nothing when no channel id is stored, as after leaveChannel.
        /// </summary>
        void networkManagerConnectChannel() {
            if (Globals.channelId != "") {
                Debug.Log("[DorreRelRoom] networkManagerConnectChannel");
                NetworkAPIManager.connect(Globals.channelId);
            }
        }

        /// <summary>
        /// Enables push frames one frame in, then waits about four seconds and two frames.
        /// </summary>
        IEnumerator<float> onApplicationFocusEnableFrames() {
            yield return Timing.WaitForOneFrame;
            enablePushFrames(true);
            
            yield return Timing.WaitForSeconds(3.0f);

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            yield return Timing.WaitForSeconds(1.0f);
        }

        /// <summary>
        /// Sends a "quit" event so other clients can drop this user through onEventQuitApp.
        /// </summary>
        void OnApplicationQuit() {
            string channelId = Globals.channelId;

            Dictionary<string, object> data = new Dictionary<string, object>() {

                {"state", "quitApp"},
                {"uid", selfuid},
                {"channelId", channelId},
                {"userId", Globals.user.userId}
            };

            NetworkAPIManager.sendEvent("quit", data);
            Debug.Log("[DorreRelRoom] onApplicationQuit");
        }

        public void onTapOpenLeaveChannelWarning()
        {
            // Alone and not in a joined room, the tap only gives a heavy haptic and no warning
            // shows.
            if(uids.Count <= 1 && !Globals.isJoinedRoom) {
                TapticManager.Impact(ImpactFeedback.Heavy);
                return;
            }
            TapticManager.Impact(ImpactFeedback.Light);
            leaveChannelWarning.SetActive(true);
        }

        public void onTapCloseLeaveChannelWarning()
        {
            TapticManager.Impact(ImpactFeedback.Light);
            leaveChannelWarning.SetActive(false);
        }

        /// <summary>
        /// Leaves through leavingChannel, which also schedules an auto-join into a new channel.
        /// </summary>
        public void onTapLeaveChannel()
        {
            Debug.Log("[DorreRelRoom] onTapLeaveChannel channelId: "+Globals.channelId);

            Timing.RunCoroutine(_updateSplashScreenText("Leaving room")); 

            leavingChannel();

            _onTapLeaveChannel = true;
        }

        /// <summary>
        /// Reports the leavingChannel state, resets the push frame, sets the auto-join flag before
        /// leaveChannel reads it, and hides the splash after 5 s.
        /// </summary>
        void leavingChannel() {
            Debug.Log("[DorreRelRoom] leaving channel");
            setPlayerState(playerState.leavingChannel, selfuid); 

            PlayerLayoutsController.instance.resetSelfiePushFrame();

            hideLoadingSplash(5.0f);
            _leavingThenAutoJoining = true;
            leaveChannel(false);

            GamesController.instance.closeGame();
        }

        /// <summary>
        /// Starts auto-joining after 1 s and unsubscribes RoomsManager from its channel events.
        /// </summary>
        public void joinSelfieCam() {
            Debug.Log("[DorreRelRoom] joinSelfieCam");
            DorreRelAuth.instance.updateSplashScreenStatsText("Got some stuff");
            
            GamesController.instance.activateBanubaElements();
            _joiningSelfieCam = true;
            Invoke("autoJoinChannel", 1f);

            RoomsManager.instance.unsubscribeChannelEvents();
        }

        public void closingGame() {
            setPlayerState(playerState.closeGame, selfuid); 
        }

        public void loadSplash() {
            loadingSplash.SetActive(true);
        }

        /// <summary>
        /// Hiding goes through Invoke, so the splash stays up until the delay has passed.
        /// </summary>
        public void hideLoadingSplash(float timeDelay = 0) {
            Debug.Log("[DorreRelRoom] hideLoadingSplash");
            Invoke("hidingLoadingSplash", timeDelay);
        }

        void hidingLoadingSplash() {
            loadingSplash.SetActive(false);
        }

        /// <summary>
        /// Each text is applied one frame after it is queued, so texts queued in the same frame are
        /// all applied in the next one.
        /// </summary>
        IEnumerator<float> _updateSplashScreenText(string status) {
            yield return Timing.WaitForOneFrame;
            SplashScreenController.instance.setLoadingScreenStatus(status);
        }

        public void onEventChat(EventData eventData) {
            Debug.Log("[DorreRelRoom] onEventChat: "+eventData.stringify());
        }
 
        /// <summary>
        /// Local-only event whose "name" value is this component's GameObject name.
        /// </summary>
        void setPlayerState(playerState state, string uid = "") {
            Dictionary<string, object> confData = new Dictionary<string, object> {
                {"state", state.ToString()},
                {"uid", uid},
                {"name", this.name},
            };
            var eventData = new EventData(null);
            eventData.data = confData;
            EventManager.instance.eventSetGameState.Invoke(eventData);
        }

        /// <summary>
        /// Asks the backend for the friend's channel; on success the switch runs in _joiningFriend,
        /// on failure the loading overlay is hidden and the error passed on.
        /// </summary>
        public void joinFriend(string userId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError) {
            Dictionary<string, object> data = new Dictionary<string, object>() {
                {"userId", userId}
            };

            NetworkAPIManager.getChannel(data, (channel) => {

                Debug.Log("joiningFriend channelId");

                Globals.isJoinedRoom = false;
                Timing.RunCoroutine(_joiningFriend(channel.channelId, onSuccess));

            }, (error) => {
                Debug.Log("joiningFriend error");
                _uiLobbyController.enableLoadingBoxOverlayCanvas(false, "loading");
                onError(error);
            });
        }

        /// <summary>
        /// Leaves the current channel, directly or through onTapLeaveChannel while a game is
        /// playing, then joins the new channel 1.5 s later through joiningChannel.
        /// </summary>
        public void joinPublicRoom(string channelId, string roomName) {
            Debug.Log("[DorreRelRoom] channelId: "+channelId+" roomName: "+roomName);
            
            hideLoadingSplash(2.0f);
            
            if(!Globals.isPlayingGame){
                leaveChannel(false);
            }else{
                onTapLeaveChannel();
            }

            // Has to follow the leave, since leaveChannel clears Globals.channelId.
            Globals.channelId = channelId;
            Globals.isReadyToPlay = true;
            
            Invoke("joiningChannel", 1.5f);

            _uiLobbyController.enableLoadingBoxOverlayCanvas(false, "loading");

            // Set after the leave because leaveChannel sets it to false.
            Globals.isJoinedRoom = true;
            UILobbyController.instance.updateBackground();
            updateRoomTitleText(roomName);
        }

        /// <summary>
        /// Writes the same text into every child's TextMeshProUGUI, so each child needs that
        /// component.
        /// </summary>
        void updateRoomTitleText(string roomName) {
            for(int i = 0; i < roomTitleText.transform.childCount; i++) {
                roomTitleText.GetChild(i).GetComponent<TextMeshProUGUI>().text = roomName;
            }
        }

        public void clearRoomTitleText() {
            for(int i = 0; i < roomTitleText.transform.childCount; i++) {
                roomTitleText.GetChild(i).GetComponent<TextMeshProUGUI>().text = "";
            }
        }

        /// <summary>
        /// Leaves, waits a frame, stores the friend's channel, schedules the join for 1 s later and
        /// reports success before that join has run.
        /// </summary>
        IEnumerator<float> _joiningFriend(string channelId, Delegate.BooleanDelegate onSuccess) {
            leaveChannel(false);

            yield return Timing.WaitForOneFrame;
            Globals.channelId = channelId;
            Globals.isReadyToPlay = true;
            
            Invoke("joiningChannel", 1.0f);

            onSuccess(true);

            _uiLobbyController.HideFriendsList();
            _uiLobbyController.enableLoadingBoxOverlayCanvas(false, "loading");
        }

        /// <summary>
        /// Reads Globals.channelId when invoked, so the id stored before the delay is used.
        /// </summary>
        void joiningChannel() {
            Debug.Log("joiningChannel");
            join(Globals.channelId);
        }

        public void switchToNativeCamera() {
            Timing.RunCoroutine(_switchingToNativeCamera());
        }

        IEnumerator<float> _switchingToNativeCamera() {
            yield return Timing.WaitForOneFrame;
            autoJoinChannel();
        }

        /// <summary>
        /// Reports true on any success callback, whatever value waveUser passes.
        /// </summary>
        public void waveFriend(string userId, Delegate.BooleanDelegate onSuccess, Delegate.ErrorDelegate onError) {
            Dictionary<string, object> data = new Dictionary<string, object>() {
                {"wavedUserId", userId}
            };

            NetworkAPIManager.waveUser(data, (isSuccess) => {
                onSuccess(true);
            }, (error) => onError(error));
        }

        /// <summary>
        /// The channelId argument is only logged; autoJoinChannel reads Globals.urlDeepLink. When
        /// already in a channel it leaves first and auto-joins in OnLeaveChannelHandler.
        /// </summary>
        public void onEventDeepLink(string channelId) {
            Debug.Log("[DorreRelRoom] onEventDeepLink: channelId: "+channelId);
            if(Globals.channelId != "") {
                _leavingThenAutoJoining = true;
                leaveChannel(false);
            }else{
                autoJoinChannel();
            }
        }

        public void onEventJoin(EventData eventData) {
            Debug.Log("[DorreRelRoom] onEventJoin: "+eventData.stringify());

            string userId = Parser.getString(eventData.data, "userId");

            // Skips the echo of the local user's own join event.
            if(userId != Globals.user.userId) {
                onUserJoined(userId);
            }
        }

        public void onEventLeave(EventData eventData) {
            Debug.Log("[DorreRelRoom] onEventJoin: "+eventData.stringify());

            string userId = Parser.getString(eventData.data, "userId");

            // Skips the local user's own leave event.
            if(userId != Globals.user.userId) {
                onUserOffline(userId);
            }
        }

        public void onEventQuitApp(EventData eventData) {
            Debug.Log("[DorreRelRoom] onEventQuitApp: "+eventData.stringify());

            var data = eventData.data;
            string state    = Parser.getString(data, "state", "");
            string uid      = Parser.getString(data, "uid", "");
            string userId   = Parser.getString(data, "userId", "");

            // Only userId is used; the parsed state and uid are not passed on.
            onUserOffline(userId);
        }
    }
}
