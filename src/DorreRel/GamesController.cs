/*
 * Drives a shared mini-game session from selection to close. The selecting client stores the game
 * id and rebroadcasts a "game" event with state loadGame every 4 seconds. Each client that is not
 * already loading or loaded loads the scene additively, shows the loading splash and starts a
 * Config.TIMEOUT_READY countdown that Update checks. Uids from loadedGame game events collect in
 * uidsLoaded; once their count reaches the room's uid count, the resends and countdown stop and a
 * local init event is raised. A timeout broadcasts couldNotLoadGame, and its handler runs
 * closeGame, which unloads the scene, resets the flags shared with DorreRelRoom and reports
 * session time measured from the start or singlePlayer event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BNB;
using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Linq;

namespace DorreRel
{
    /// <summary>
    /// Coordinates loading a shared mini-game across participants: it repeats the load request,
    /// tracks which uids have loaded, times out, and reports session length.
    /// </summary>
    public class GamesController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component's Start has run.
        /// </summary>
        public static GamesController instance;
        [Header("Load Game")]
        public List<string> uidsLoaded = new List<string>();
        /// <summary>
        /// Set by enableGamesListButtonCooldown and cleared by a delayed Invoke;
        /// onTapGamesListButton ignores taps while it is true.
        /// </summary>
        public bool gamesListButtonCooldown = false;
        
        public Dictionary<string, string> uidAndName = new Dictionary<string, string>();
        /// <summary>
        /// Keys are display names and values are status text objects. resetPlayersStatus writes
        /// "name: waiting" into each non-null entry.
        /// </summary>
        public Dictionary<string, GameObject> nameAndStatus = new Dictionary<string, GameObject>();

        /// <summary>
        /// Holds the uid of the client that picked the game, or an empty string when there is none.
        /// onTapSelectGame sets it, resetPlayersState clears it unless isStartGame is true, and
        /// isHost compares it with selfuid.
        /// </summary>
        public string gameSelectorUid = "";

        [Header("Banuba Elements")]
        public GameObject banubaAssets;
        public GameObject faces;
        public bool isBanubaActive = false;
        public GameObject mainCamera;
        public SurfaceController surfaceController;
        public GameObject gameRootObject;
        
        [Header("Dialogue Box Warning")]
        public Image gamesListButton;
        public Sprite joystick;
        public Sprite joystickExit;
        public GameObject endGameWarning;
        public GameObject roomIsFullText;
        public GameObject lutButton;
        public GameObject playerStatus;
        public Transform playerStatusContent;
        public GameObject gameLoadingSplash;
        public TextMeshProUGUI timeoutCountdownText;
        
        public GameObject couldNotLoad;
        public GameObject closedGameGroup;
        public TextMeshProUGUI closedGameText;

        [Header("Game Scene Names")]
        public Dictionary<string, string> dictionaryGameIdScene = new Dictionary<string, string>();
        
        private DorreRelRoom _dorreRelRoom;
        private UILobbyController _uiLobbyController;
        /// <summary>
        /// Holds the id of the current or last selected game. It is read by sendEventLoadGame,
        /// destroyGame and the session analytics, and it is not cleared when a game closes.
        /// </summary>
        [SerializeField]
        private string _game;

        
        /// <summary>
        /// Set for one second by the default branch of onEventGame to prevent stacked loads;
        /// closeGame clears it at once.
        /// </summary>
        private bool _isLoadGameCooldown;
        /// <summary>
        /// Timestamp from TimeUtil.Current taken when a load countdown starts. Update measures
        /// elapsed time from it.
        /// </summary>
        private long _timeInit;
        /// <summary>
        /// Turns the countdown in Update on. It is cleared on timeout, when every uid has loaded,
        /// and in closeGame.
        /// </summary>
        private bool _isTimer = false;

        /// <summary>
        /// Makes activateBanubaElements call enableCameraImageAndFace only on its first run.
        /// </summary>
        private bool _activateCameraImageOnce = false;
        
        /// <summary>
        /// Set when a start or singlePlayer game event arrives. If neither arrives before a close,
        /// the session time is measured from whatever value it held before.
        /// </summary>
        [SerializeField]
        private long _startTime;
        /// <summary>
        /// Caches DorreRelRoom and UILobbyController from the same GameObject, and every handler
        /// depends on them. Listeners are added only here, so events raised before Start are not
        /// received, and EventManager.instance must already exist.
        /// </summary>
        void Start() {
            instance = this;
            _dorreRelRoom = GetComponent<DorreRelRoom>();
            _uiLobbyController = GetComponent<UILobbyController>();
            
            addListeners();
        }

        /// <summary>
        /// Subscribes three handlers; removeListeners detaches the same three.
        /// </summary>
        private void addListeners() {
            EventManager.instance.eventGame.AddListener(onEventGame);
            EventManager.instance.eventSetGameState.AddListener(onEventSetGameState);
            EventManager.instance.eventPlayerState.AddListener(onEventPlayerState);
        }

        private void removeListeners() {
            EventManager.instance.eventGame.RemoveListener(onEventGame);
            EventManager.instance.eventSetGameState.RemoveListener(onEventSetGameState);
            EventManager.instance.eventPlayerState.RemoveListener(onEventPlayerState);
        }

        /// <summary>
        /// Blocks the games-list button for 2.5 seconds after it is enabled, against repeated taps.
        /// </summary>
        public void enableGamesListButtonCooldown() {
            // The flag is set before the reset is scheduled, so any tap in the 2.5-second window
            // is refused. Two calls schedule two resets, and the first one clears the flag.
            gamesListButtonCooldown = true;
            
            Invoke("resetGamesListButtonCooldown", 2.5f);
        }

        private void resetGamesListButtonCooldown() {
            gamesListButtonCooldown = false;
        }
        public void onTapGamesListButton() {
            // Analytics and haptics fire even when the tap is then ignored by the guard below.
            AnalyticsManager.tapButton("onTapGamesListButton");
            
            TapticManager.Impact(ImpactFeedback.Light);
            // The button is ignored while a game is loading or loaded but not yet started, when
            // the room is full, or during the cooldown; once a game is started it opens the
            // end-game warning instead.
            if (!_dorreRelRoom.isGameStarted && _dorreRelRoom.isGameLoading || (!_dorreRelRoom.isGameStarted && _dorreRelRoom.isGameLoaded) || roomIsFullText.activeSelf || gamesListButtonCooldown) {
                return;
            }
            // Before a game starts the tap opens the games list. After that it only shows the
            // warning, and confirming goes through onTapEndGameWarning to
            // DorreRelRoom.closingGame.
            if (!_dorreRelRoom.isGameStarted) {
                UILobbyController.instance.onTapShowGamesList();
            } else {
                endGameWarning.SetActive(true);
            }
        }
        public void onTapCloseEndGameWarning() {
            endGameWarning.SetActive(false);
        }
        public void onTapEndGameWarning() {
            // The warning is hidden before closingGame runs, so it does not stay on screen during
            // the close.
            endGameWarning.SetActive(false);
            DorreRelRoom.instance.closingGame();
        }

        /// <summary>
        /// Re-enables the asset root, the surface controller and three components on mainCamera.
        /// Each of those components must be present, because calling enabled on a missing
        /// GetComponent result throws. The couldNotLoadGame handler calls this after closing a
        /// game.
        /// </summary>
        public void activateBanubaElements() {
            Debug.Log("[GamesController] activateBanubaElements");
            banubaAssets.SetActive(true);
            isBanubaActive = true;
            surfaceController.enabled = true;
            mainCamera.GetComponent<CameraDevice>().enabled = true;
            mainCamera.GetComponent<CameraController>().enabled = true;
            mainCamera.GetComponent<BanubaSDKManager>().enabled = true;

            if (!_activateCameraImageOnce) {
                enableCameraImageAndFace();
                _activateCameraImageOnce = true;
            }
        }
        /// <summary>
        /// Hides only the asset root; the camera components and surfaceController stay enabled.
        /// </summary>
        public void hideBanubaElements() {
            banubaAssets.SetActive(false);
        }
        
        public void enableCameraImageAndFace() {
            // Runs on MEC Timing, not as a Unity coroutine, so the Timing.KillCoroutines call in
            // the couldNotLoadGame handler also stops it.
            Timing.RunCoroutine(_enablingCameraImageAndFace());
        }

        private IEnumerator<float> _enablingCameraImageAndFace() {
            // Waits one frame, then a further quarter second.
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForSeconds(0.25f);
        }

        private void clearFacialRecognitions() {
        }

        
        /// <summary>
        /// Undoes everything loadGame and the loadGame event set up. The session time is read from
        /// _startTime before Config.IS_SINGLE_PLAYER is reset, because submitSessionTimeAnalytics
        /// branches on that flag.
        /// </summary>
        public void closeGame() {
            Debug.Log("[GamesController] closeGame");
            // Clearing isReadyToPlay stops the default branch of onEventGame from starting new
            // loads. Setting REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE back to true lets
            // AudioController update mute badges again, since it checks that flag.
            Globals.isReadyToPlay = false;
            _isLoadGameCooldown = false;
            Config.REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE = true;
            
            UIUtils.setFastUI(false);
            
            // Restores the joystick sprite that the local loadedGame event swapped for
            // joystickExit.
            gamesListButton.sprite = joystick;
            
            clearFacialRecognitions();
            // destroyGame runs before resetPlayersState. It reads _game, which the reset leaves in
            // place; the reset then clears the DorreRelRoom flags, cancels the resend loop and
            // clears the selector.
            destroyGame();
            resetPlayersState();
            resetPlayersStatus();
            DorreRelRoom.instance.resizeRectPushFrame(false);
            // Brings back the add-friend buttons that hideAddFriendButtons removed when the load
            // began.
            showAddFriendButtons();
            
            _isTimer = false;
            timeoutCountdownText.gameObject.SetActive(false);
            
            UIGameInstructionsController.instance.enableInstructionsButton(false);
            UIGameInstructionsController.instance.showInstructions(false);
            UIGameInstructionsController.instance.showWaitingForOtherPlayers(false);

            int sessionTime = TimeUtil.SecondsElapsedInInt(_startTime);
            Debug.Log("[GamesController] sessionTime: " + sessionTime);
            
            submitSessionTimeAnalytics(sessionTime);

            // Together with setFastUI(false) above, this returns the UI to its lobby settings.
            UIUtils.setFPSto30();
            
            Config.IS_SINGLE_PLAYER = false;
            // isPlayingGame is cleared last. Once it is false, OnApplicationQuit no longer reports
            // a session and hideAddFriendButtonAfterUserInvite acts again.
            Globals.isPlayingGame = false;
            Globals.isPushFrame = true;
        }

        private void submitSessionTimeAnalytics(int sessionTime) {
            // Multiplayer sessions of 600000 or more are not reported; single-player sessions are
            // always reported, under a "singlePlayer_" prefix.
            if (sessionTime < 600000 && !Config.IS_SINGLE_PLAYER) {
                AnalyticsManager.sendGameSession(_game, sessionTime);
            } else if (Config.IS_SINGLE_PLAYER) {
                AnalyticsManager.sendGameSession("singlePlayer_" + _game, sessionTime);
                Debug.Log("[GamesController] submitSessionTimeAnalytics singlePlayer");
            }
        }
        
        /// <summary>
        /// The scale-in animation restarts from time 0 on every call. The name goes on the first
        /// line and "ended the game" on the second.
        /// </summary>
        public void playerClosedGame(string name) {
            closedGameGroup.SetActive(true);
            closedGameGroup.GetComponent<Animator>().Play("closedGame_scaleIn", -1, 0f);
            
            closedGameText.text = name + "\nended the game";
        }
        
        /// <summary>
        /// destroyGame unloads the scene only when a root object has been set here and has not been
        /// destroyed, since a destroyed Unity object compares equal to null.
        /// </summary>
        public void setGameRootObject(GameObject rootObject) {
            gameRootObject = rootObject;
        }

        /// <summary>
        /// Makes the local user the selector: it resets state but keeps gameSelectorUid, then
        /// rebroadcasts loadGame every 4 seconds until everyone has loaded or the timeout hits.
        /// </summary>
        public void onTapSelectGame(string game) {
            TapticManager.Impact(ImpactFeedback.Medium);
            // Without an Agora connection no peers can answer, so the game is loaded locally
            // straight away.
            if (Globals.cantConnectAgora) {
                cantConnectLoadGame(game);
                return;
            }
            
            // Resetting first cancels any earlier resend loop, so InvokeRepeating below does not
            // run two loops. It also empties uidsLoaded and uidsReady for the new round.
            resetPlayersState(true);

            _game = game;
            
            // Marks this client ready, which lets the default branch of onEventGame load games for
            // it later.
            Globals.isReadyToPlay = true;
            resetPlayersStatus();
            gameSelectorUid = _dorreRelRoom.selfuid;
            
            // Starts only after _game is set, because each repeat reads _game.
            repeatSendLoadGame();
            
            _uiLobbyController.HideGamesList();

            hideSplashIfActive();
        }

        /// <summary>
        /// Runs the loadGame branch of onEventGame locally, including the splash and the countdown.
        /// It does not hide add-friend buttons or set the selector uid.
        /// </summary>
        private void cantConnectLoadGame(string game) {
            // Setting isGameLoading also makes any later loadGame event return early.
            _dorreRelRoom.isGameLoading = true;
            if (!_dorreRelRoom.isGameStarted) {
                UILobbyController.instance.HideGamesListOnGameStart();
                
                setGameTitle(game);
                gameLoadingSplash.SetActive(true);
                gameLoadingSplash.GetComponent<Animator>().Play("gameLoadingSplash", -1, 0f);
            }
            
            UIGameInstructionsController.instance.showWaitingForOtherPlayers(false);
            loadGame(game);
            Globals.isPlayingGame = true;
            
            timeoutCountdownText.gameObject.SetActive(true);
            timeoutCountdownText.text = Config.TIMEOUT_READY.ToString();
            _timeInit = TimeUtil.Current();
            _isTimer = true;
            
            // Push frames are turned on only when DorreRelRoom is not already sending them.
            if (!_dorreRelRoom.isSendFrame) {
                _dorreRelRoom.enablePushFrames(true);
            }
        }

        private void repeatSendLoadGame() {
            // Repeats from 0 seconds every 4 seconds; it stops only through a CancelInvoke in
            // resetPlayersState, Update or the loadedGame handler.
            InvokeRepeating("sendEventLoadGame", 0f, 4f);
        }

        /// <summary>
        /// Pass isStartGame=true to keep the selector uid when a new selection begins; otherwise
        /// the selector is cleared too.
        /// </summary>
        public void resetPlayersState(bool isStartGame = false) {
            // Clearing all three DorreRelRoom flags lets onTapGamesListButton and the loadGame
            // guard accept input again.
            _dorreRelRoom.isGameStarted = false;
            _dorreRelRoom.isGameLoading = false;
            _dorreRelRoom.isGameLoaded = false;
            
            _dorreRelRoom.uidsReady.Clear();
            uidsLoaded.Clear();
            if (!isStartGame) {
                gameSelectorUid = "";
            }
            // Only the resend loop stops here. _isTimer is left alone, so a running countdown
            // continues in Update.
            CancelInvoke("sendEventLoadGame");
            
            hideSplashIfActive();
        }
        
        private void resetPlayersStatus() {
            // Entries whose status object is null are skipped.
            foreach (KeyValuePair<string, GameObject> entry in nameAndStatus) {
                if (entry.Value != null) {
                    entry.Value.GetComponent<TextMeshProUGUI>().text = entry.Key + ": waiting";
                }
            }
        }
        
        private void hideSplashIfActive() {
            // The splash counts as visible if either of its first two children is active; a splash
            // with fewer than two children makes GetChild throw.
            if (gameLoadingSplash.transform.GetChild(0).gameObject.activeSelf || gameLoadingSplash.transform.GetChild(1).gameObject.activeSelf) {
                hidesplashGameLoaded();
            }
        }
        /// <summary>
        /// Deactivates the splash root at once, without the finish animation that
        /// hidesplashGameLoaded plays.
        /// </summary>
        public void turnSplashScreenInactive() {
            gameLoadingSplash.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Plays the finish animations on the splash and on its circleSplash_mask child, and Find
        /// throws if that child is missing. Only the countdown text is hidden here; the timer is
        /// stopped elsewhere.
        /// </summary>
        public void hidesplashGameLoaded(bool isGameLoaded = false) {
            gameLoadingSplash.GetComponent<Animator>().Play("gameLoadingSplash_finished", -1, 0f);
            gameLoadingSplash.transform.Find("circleSplash_mask").GetComponent<Animator>().Play("circularSplash_mask", -1, 0f);
            timeoutCountdownText.gameObject.SetActive(false);

            if (isGameLoaded) {
                UIGameInstructionsController.instance.enableInstructionsButton(true);
                UIToolTipsController.instance.showToolTips(UIToolTipsController.toolTip.instructions);
            }
        }

        /// <summary>
        /// After a reset, gameSelectorUid is empty, so this returns false unless selfuid is also
        /// empty.
        /// </summary>
        public bool isHost() {
            return _dorreRelRoom.selfuid == gameSelectorUid;
        }

        /// <summary>
        /// Counts down Config.TIMEOUT_READY seconds from _timeInit. When it expires, this client
        /// stops resending and broadcasts couldNotLoadGame, and the handler for that event closes
        /// the game.
        /// </summary>
        private void Update() {
            if (_isTimer) {
                // Shows the remaining time, the limit minus elapsed. For example, with a limit of
                // 30 and 12 elapsed, the text reads 18.
                timeoutCountdownText.text = (Config.TIMEOUT_READY - TimeUtil.SecondsElapsed(_timeInit)).ToString();
                // Because the check uses >=, it fires on the first frame when elapsed reaches the
                // limit. Clearing _isTimer makes the event go out only once per countdown.
                if (TimeUtil.SecondsElapsed(_timeInit) >= Config.TIMEOUT_READY) {
                    Debug.Log("GamesController game could not load");
                    CancelInvoke("sendEventLoadGame");
                    _isTimer = false;
                    
                    sendCouldNotLoadEvent();
                }
            }
        }

        /// <summary>
        /// Uses the same uid, userId and channelId keys as the mic events in AudioController, under
        /// state couldNotLoadGame.
        /// </summary>
        private void sendCouldNotLoadEvent() {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("state", "couldNotLoadGame");
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("playerState", data);
            Debug.Log("DorreRelRoom sendEventUserJoined");
        }

        private void showCouldNotLoad() {
            // Reuses the closedGame_scaleIn animation, played from time 0 on the couldNotLoad
            // object.
            couldNotLoad.GetComponent<Animator>().Play("closedGame_scaleIn", -1, 0f);
        }
        
        /// <summary>
        /// Called by name through InvokeRepeating and CancelInvoke, so renaming this method means
        /// changing those strings too.
        /// </summary>
        private void sendEventLoadGame() {
            
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("game", _game);
            data.Add("state", "loadGame");
            data.Add("fullName", Globals.user.name);
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("game", data);
        }

        /// <summary>
        /// Sent as a playerState event. selectingGameUid carries the local uid, the same value as
        /// uid.
        /// </summary>
        private void sendEventPlayerStateAfterLoadedGame() {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("state", "loadedGame");
            data.Add("fullName", Globals.user.name);
            data.Add("selectingGameUid", _dorreRelRoom.selfuid);
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("playerState", data);
        }
        
        /// <summary>
        /// The state in_game has no case of its own in onEventGame, so it reaches the default
        /// branch. A receiving client that is idle and ready to play then starts loading the named
        /// game.
        /// </summary>
        public void sendEventInGame(string game) {
            
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("game", game);
            data.Add("state", "in_game");
            data.Add("uid", _dorreRelRoom.selfuid);
            data.Add("userId", Globals.user.userId);
            data.Add("channelId", Globals.channelId);
            
            NetworkAPIManager.sendEvent("game", data);
        }

        /// <summary>
        /// The scene is looked up from _game in Config.GAME_SCENES, and an id that is not in it
        /// throws KeyNotFoundException.
        /// </summary>
        private void destroyGame() {
            if (gameRootObject != null) {
                Debug.Log("[GamesController] destroyGame _game: " + _game);
                SceneManager.UnloadSceneAsync(Config.GAME_SCENES[_game]);
            }
        }
        
        public void onEventSetGameState(EventData eventData) {
            Debug.Log("[GamesController] onEventSetGameState: " + eventData.stringify());
            
            object data = eventData.data;
            string state = Parser.getString(data, "state", "");
        }
        
        public void showAddFriendButtons() {
            // Visits every uid recorded by userJoined whose user is neither local nor a friend.
            // Each such uid needs an entry in hostSurfaces, or the indexer throws.
            foreach (var item in _dorreRelRoom.userIdsByUid) {
                if (item.Value != Globals.user.userId && !FriendsManager.instance.isFriend(item.Value)) {
                    GameObject addFriendButton = _dorreRelRoom.hostSurfaces[item.Key].transform.parent.transform.Find("addFriendPlayerWindow").gameObject;
                    
                    AddFriendButton addFriendButtonScript = addFriendButton.GetComponent<AddFriendButton>();
                    addFriendButtonScript.userId = item.Value;
                    
                    addFriendButton.SetActive(true);
                }
            }
        }

        public void hideAddFriendButtonAfterUserInvite(string userId) {
            if (Globals.isPlayingGame) {
                return;
            }
            
            // The lookup uses Contains on the userId string, so a partial match can select another
            // uid. When nothing matches, the default key is null, so the uids check decides.
            if (_dorreRelRoom.uids.Contains(_dorreRelRoom.userIdsByUid.FirstOrDefault(x => x.Value.Contains(userId)).Key)) {
                string uid = _dorreRelRoom.userIdsByUid.FirstOrDefault(x => x.Value.Contains(userId)).Key;
                _dorreRelRoom.hostSurfaces[uid].transform.parent.transform.Find("addFriendPlayerWindow").gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Called from the loadGame branch of onEventGame, so remote add-friend buttons are hidden
        /// while a game loads.
        /// </summary>
        private void hideAddFriendButtons() {
            Debug.Log("GamesController hideAddFriendButtons count: " + _dorreRelRoom.hostSurfaces.Count);
            // With one surface or none there are no remote add-friend buttons to hide.
            if (_dorreRelRoom.hostSurfaces.Count <= 1) {
                return;
            }
            
            
            foreach (KeyValuePair<string, GameObject> entry in _dorreRelRoom.hostSurfaces) {
                if (entry.Key != _dorreRelRoom.selfuid) {
                    _dorreRelRoom.hostSurfaces[entry.Key].transform.parent.transform.Find("addFriendPlayerWindow").gameObject.SetActive(false);
                }
            }
            Debug.Log("GamesController hideAddFriendButtons 2");
        }
        
        private void setGameTitle(string game) {
            // The display name comes from Config.GAME_NAMES, and an unknown id throws
            // KeyNotFoundException.
            UIGameInstructionsController.instance.enableLoadingGameInstruction(Config.GAME_NAMES[game]);
        }
        public void onEventPlayerState(EventData eventData) {
            
            Debug.Log("[GamesControllers] onEventPlayerState: " + eventData.stringify());
            
            object data = eventData.data;
            // Missing keys are read as empty strings, so an event without a state matches no case
            // and is ignored.
            string state = Parser.getString(data, "state", "");
            string fullName = Parser.getString(data, "fullName", "");
            string uid = Parser.getString(data, "uid", "");
            string userId = Parser.getString(data, "userId", "");
            
            switch (state) {
                
                case "userJoined":
                    // A repeated userJoined for the same uid keeps the first userId.
                    if (!_dorreRelRoom.userIdsByUid.ContainsKey(uid)) {
                        // The uid-to-userId map filled here is what showAddFriendButtons and
                        // hideAddFriendButtonAfterUserInvite rely on later.
                        _dorreRelRoom.userIdsByUid.Add(uid, userId);
                    }
                    Debug.Log("GamesController isFriend: " + FriendsManager.instance.isFriend(userId) + " userId: " + userId + " fullName: " + fullName + " uid: " + uid);
                    if (userId != Globals.user.userId && !FriendsManager.instance.isFriend(userId)) {
                        Debug.Log("GamesController onEventPlayerState addFriendButton userId: " + userId);
                        // The joining uid must already have a surface in hostSurfaces; otherwise
                        // the indexer throws.
                        GameObject addFriendButton = _dorreRelRoom.hostSurfaces[uid].transform.parent.transform.Find("addFriendPlayerWindow").gameObject;
                        
                        AddFriendButton addFriendButtonScript = addFriendButton.GetComponent<AddFriendButton>();
                        addFriendButtonScript.userId = userId;
                        
                        addFriendButton.SetActive(true);
                    }

                    break;
                
                case "couldNotLoadGame":
                    // closeGame runs first so flags, scene and timer are reset before the failure
                    // banner and camera elements come back. The selfie layout is rearranged last.
                    closeGame();
                    showCouldNotLoad();
                    activateBanubaElements();
                    
                    // Stops both Unity coroutines and MEC coroutines, so any game-side coroutines
                    // are stopped too.
                    StopAllCoroutines();
                    Timing.KillCoroutines();
                    
                    PlayerLayoutsController.instance.arrangeSelfieStreams(false);
                    break;
            }
        }
        /// <summary>
        /// Builds a minimal EventData whose only field is state "init".
        /// </summary>
        private void sendEventInitGame() {
            Dictionary<string, object> eventSetGameStateData = new Dictionary<string, object>();
            eventSetGameStateData.Add("state", "init");
                
            EventData eventSetGameState = new EventData();
            eventSetGameState.data = eventSetGameStateData;
            Debug.Log("GamesController loadedGame init");
            // Raises the init event locally only, through EventManager; it is not sent over the
            // network.
            EventManager.instance.eventSetGameState.Invoke(eventSetGameState);
        }
        
        public void onEventGame(EventData eventData) {
            
            Debug.Log("[GamesController] onEventGame: " + eventData.stringify());
            
            object data = eventData.data;
            // Missing keys read as empty strings. An event with no state therefore goes to the
            // default branch.
            string state = Parser.getString(data, "state", "");
            string uid = Parser.getString(data, "uid", "");
            string game = Parser.getString(data, "game", "");

            switch (state) {
                case "closeGame":
                    break;
                
                case "loadGame":
                    // Repeated loadGame broadcasts arrive every 4 seconds, and this guard makes
                    // each client load the game only once.
                    if (_dorreRelRoom.isGameLoading || _dorreRelRoom.isGameLoaded) {
                        return;
                    }
                    
                    // Set before loadGame runs, so a resend that arrives during the load hits the
                    // guard above.
                    _dorreRelRoom.isGameLoading = true;
                    
                    hideAddFriendButtons();
                    if (!_dorreRelRoom.isGameStarted) {
                        UILobbyController.instance.HideGamesListOnGameStart();
                        
                        setGameTitle(game);
                        gameLoadingSplash.SetActive(true);
                        gameLoadingSplash.GetComponent<Animator>().Play("gameLoadingSplash", -1, 0f);
                    }

                    UIGameInstructionsController.instance.showWaitingForOtherPlayers(false);
                    loadGame(game);
                    // From here on, OnApplicationQuit reports a session and
                    // hideAddFriendButtonAfterUserInvite does nothing.
                    Globals.isPlayingGame = true;
                    
                    timeoutCountdownText.gameObject.SetActive(true);
                    timeoutCountdownText.text = Config.TIMEOUT_READY.ToString();
                    // Restarts the countdown from now, so the limit counts from the moment the
                    // load began on this client.
                    _timeInit = TimeUtil.Current();
                    _isTimer = true;
                    
                    if (!_dorreRelRoom.isSendFrame) {
                        _dorreRelRoom.enablePushFrames(true);
                    }
                    break;
                
                case "loadedGame":
                    // Duplicate loadedGame events for one uid are ignored, so that uid is counted
                    // once.
                    if (!uidsLoaded.Contains(uid)) {
                        uidsLoaded.Add(uid);
                        // Only the local uid's report changes this client's loading flags and
                        // button sprite.
                        if (_dorreRelRoom.selfuid == uid) {
                            _dorreRelRoom.isGameLoading = false;
                            _dorreRelRoom.isGameLoaded = true;
                            gamesListButton.sprite = joystickExit;
                        }
                        // Once every uid in the room has loaded, the game is initialised a single
                        // time; the isGameStarted check stops a late duplicate from initialising
                        // it again.
                        if (uidsLoaded.Count >= _dorreRelRoom.uids.Count) {
                            if (!_dorreRelRoom.isGameStarted) {
                                CancelInvoke("sendEventLoadGame");
                                _isTimer = false;
                                timeoutCountdownText.gameObject.SetActive(false);
                                
                                sendEventInitGame();
                            }
                        }

                        // The playerState follow-up is sent only for the local uid, after the
                        // flags above are set.
                        if (_dorreRelRoom.selfuid == uid) {
                            if (_dorreRelRoom.isGameLoaded) {
                                sendEventPlayerStateAfterLoadedGame();
                            }
                        }
                        
                    }
                    break;
                
                case "start":
                    // start and singlePlayer both restart the session clock. closeGame and
                    // OnApplicationQuit measure from this value.
                    _startTime = TimeUtil.Current();
                    break;
                
                case "singlePlayer":
                    _startTime = TimeUtil.Current();
                    break;
                
                default:
                    // Any other state starts a local load only when ready to play and idle. The
                    // 1-second cooldown stops several events from starting additive loads of the
                    // same scene.
                    if (!_dorreRelRoom.isGameLoaded && !_dorreRelRoom.isGameLoading) {
                        if (!_isLoadGameCooldown && Globals.isReadyToPlay) {
                            _isLoadGameCooldown = true;
                            loadGame(game);
                            UIGameInstructionsController.instance.showWaitingForOtherPlayers(true);
                            Invoke("resetLoadGameCoolDown", 1.0f);
                        }
                    }
                    break;
            }
        }

        private void resetLoadGameCoolDown() {
            _isLoadGameCooldown = false;
        }

        /// <summary>
        /// _game keeps the game id, which the repeated loadGame sends and destroyGame maps to its
        /// scene. An unknown id throws KeyNotFoundException.
        /// </summary>
        private void loadGame(string game) {
            // The unload is started without waiting for it, and the scene load below begins at
            // once.
            Resources.UnloadUnusedAssets();

            _game = game;
            // Additive mode keeps the room scene loaded. The async load is not awaited here, and
            // its completion is not tracked in this method.
            SceneManager.LoadSceneAsync(Config.GAME_SCENES[game], LoadSceneMode.Additive);
            
            Dictionary<string, object> analyticsData = new Dictionary<string, object>();
            analyticsData.Add("game", _game);
            analyticsData.Add("userId", Globals.user.userId);
                
            AnalyticsManager.sendEvent("loadGame", analyticsData);
        }

        private void OnApplicationQuit() {
            // Reports the session only while a game is running, with the same threshold rules as
            // closeGame.
            if (Globals.isPlayingGame) {
                int sessionTime = TimeUtil.SecondsElapsedInInt(_startTime);
                Debug.Log("[GamesControler] sessionTime: " + sessionTime);
                submitSessionTimeAnalytics(sessionTime);
            }
            
        }
    }
}
