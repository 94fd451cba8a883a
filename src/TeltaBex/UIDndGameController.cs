/*
 * Runs the app's top-level screen flow as a singleton that turns groups of UI objects on and off
 * for each UIState and hands network, camera and media work to other controllers through their
 * static instances. Button handlers (host or join, enter server, return home, quit, sign out,
 * erase data) end in setUIState. The two game-state cases then call setPlayerUI or setDmUI, which
 * choose the window layout from DndConfig.IS_THIRD_PARTY_STREAMING and the saved windowed-mode
 * preference. isDungeonMaster, set by the Player and DungeonMaster states, picks the role branch
 * in several handlers. instance is assigned in Awake, and Start wires the input fields and
 * restores saved preferences.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DorreRel;
using static DorreRel.Delegate;
using UnityEngine.UI;

namespace TeltaBex {
public class UIDndGameController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it holds whichever component awoke last.
    /// </summary>
    public static UIDndGameController instance;
    /// <summary>
    /// Each value is one case of setUIState. Player and DungeonMaster are the setup screens shown
    /// before a session; PlayerGame and DungeonMasterGame are the in-session screens.
    /// </summary>
    public enum UIState { Auth, MainMenu, Character, Player, DungeonMaster, PlayerGame, DungeonMasterGame }
    public VirtualConferenceCall virtualConferenceCall;
    public GameObject mainCamera;
    /// <summary>
    /// Set false by the Player state and true by the DungeonMaster state. onTapEnterServer,
    /// showQuitAppWindow, showCameraWindow and onTapConfirmReturnToHomeScreen branch on it.
    /// </summary>
    public bool isDungeonMaster = false;
    public GameObject websiteText;
    [Header("Video Mode")]
    public GameObject selectVideoModeGroup;
    public GameObject dmMacAudioInstructions;
    public GameObject playerMacAudioInstructions;

    [Header("UI States")]
    public GameObject authGroup;
    public GameObject quitAppCanvas; // # quit canvas
    public GameObject cameraUI; // # camera canvas
    public GameObject mainMenuCanvas; // # main menu canvas
    public GameObject gameCanvas;
    public GameObject playerInfoCanvas;
    public GameObject playerInfoStatsBar;
    public GameObject dmInfo;
    public GameObject playerInfo;
    public GameObject dungeonMasterCanvas;
    public GameObject cameraGameCanvas;
    
    [Header("Main Menu")]
    public GameObject mainMenu;
    public GameObject playerJoinWindow;
    public GameObject playerJoinRoomButton;
    public GameObject dungeonMasterScreen;
    public GameObject selectCharacterScreen;
    public TMP_InputField playerRoomCodeInputField;
    public Button playerRoomEnterButton;
    public GameObject settingsWindow;

    [Header("Dungeon Master")]
    public TextMeshProUGUI dmRoomCodeText;
    public TextMeshProUGUI dmToolbarRoomCodeText;
    public TMP_InputField dungeonMasterNameInputField;
    public Button dungeonMasterEnterButton;
    public GameObject dmReturnToHomeScreen;
    public GameObject dmToolbarReturnToHomeScreen;
    public GameObject createCampaignFrame;
    public GameObject dmEnterServerButton;
    public GameObject createCampaignBackButton;
    public GameObject loadingStatusText;
    public RawImage createCampaignBG;
    public GameObject dmToolbarQuitWindow;
    public GameObject dmMicAndSpeakerGroup;

    [Header("Player")]
    public Button playerEnterRoomButton;
    public TextMeshProUGUI playerRoomCodeText;
    public TextMeshProUGUI playerToolbarRoomCodeText;
    public GameObject playerReturnToHomeScreen;
    public GameObject playerToolbarReturnToHomeScreen;
    public GameObject playerToolbarQuitWindow;
    public GameObject playerMicAndSpeakerGroup;
    public GameObject playerEnableToolbarStatsToggle;
    public GameObject playerEnableToolbarNameToggle;
    public GameObject playerCameraResolutionGroup;
    public GameObject dmLeftWindow;
    public GameObject dmLeftWindowToolbar;
    /// <summary>
    /// True only after entering PlayerGame or DungeonMasterGame; the MainMenu state clears it.
    /// </summary>
    public bool isGameStart = false;

    [Header("Settings")]
    public GameObject eraseDataWindow;
    public Toggle settingsWindowModeToggle;

    void Awake() {
        instance = this;
        // Hidden at startup. Apart from here, only the MainMenu and DungeonMaster states touch it,
        // and both hide it.
        cameraUI.SetActive(false);
    }

    void Start() {
        // Registers Quit so DndConfig.APP_QUITTING is set once the application starts quitting,
        // including the Application.Quit call at the end of quttingApp.
        Application.quitting += Quit;
        
        addInputFieldListeners();
        fillDMInputField();
        checkWindowedModeSetting();
    }

    // # checks if turn off all other resolution setting is on or off
    void checkWindowedModeSetting() {
        // A missing key reads as 0 from PlayerPrefs.GetInt, so on a first run the toggle starts
        // off.
        if (PlayerPrefs.GetInt("_checkWindowedMode") == 1) {
            settingsWindowModeToggle.isOn = true;
        }
        else {
            settingsWindowModeToggle.isOn = false;
        }
    }
    void addInputFieldListeners() {
        // Trims the text and writes it back, so surrounding spaces never reach the length checks
        // in onTapEnterServer.
        playerRoomCodeInputField.onEndEdit.AddListener(delegate(string fieldValue) {
            fieldValue = fieldValue.Trim();
            playerRoomCodeInputField.text = fieldValue;
            // onEndEdit also fires when the field loses focus. Checking that Submit is held
            // separates pressing Enter from clicking elsewhere, and only Enter tries to join.
            if (Input.GetButton("Submit")) {
                onTapEnterServer();
            }
            playerRoomEnterButton.Select();
        });

        // Same handling as the room-code field. onTapEnterServer takes its branch from
        // isDungeonMaster, not from which field raised the event.
        dungeonMasterNameInputField.onEndEdit.AddListener(delegate(string fieldValue) {
            fieldValue = fieldValue.Trim();
            dungeonMasterNameInputField.text = fieldValue;
            if (Input.GetButton("Submit")) {
                onTapEnterServer();
            }
            dungeonMasterEnterButton.Select();
        });
    }

    void fillDMInputField() {
        // Restores the name that onTapEnterServer saved the last time a DM created a channel.
        if (PlayerPrefs.HasKey("_dmNameInputField"))
            dungeonMasterNameInputField.text = PlayerPrefs.GetString("_dmNameInputField");
    }

    static void Quit() {
        DndConfig.APP_QUITTING = true;
    }

    public void showPlayerJoinRoomWindow(bool isShow) {
        playerJoinWindow.SetActive(isShow);
        // Moves focus into the room-code field so the player can type immediately.
        if (isShow)
            playerRoomCodeInputField.Select();
    }

    public void showSelectVideoMode(bool isShow) {
        selectVideoModeGroup.SetActive(isShow);
    }

    public void setPlayerVideoMode() {
        StartCoroutine(settingPlayerVideoMode());
    }

    /// <summary>
    /// Re-runs the handler for whichever video mode the flag already holds. After the end of the
    /// frame and a further 0.25 s it enters PlayerGame. That state's call to setPlayerUI reads the
    /// same flag, so the mode must be set before this coroutine runs.
    /// </summary>
    IEnumerator settingPlayerVideoMode() {
        if (DndConfig.IS_THIRD_PARTY_STREAMING)
            onTapThirdPartyVideoMode();
        else
            onTapInAppVideoMode();

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.25f);
        setUIState(UIState.PlayerGame);
        // A socket that opened before this state skipped the call; one still connecting joins it
        // when it opens.
        if (!DndConfig.IS_THIRD_PARTY_STREAMING && !Globals.isConnecting)
            DndNetworkController.instance.joinVirtualConferenceRoom();
    }

    /// <summary>
    /// In-app video: turns off UnityCapture and turns on ConferenceVirtualCamera with its canvas.
    /// This is the same camera setup the DungeonMaster state applies.
    /// </summary>
    public void onTapInAppVideoMode() {
        selectVideoModeGroup.SetActive(false);
        DndConfig.IS_THIRD_PARTY_STREAMING = false;
        mainCamera.GetComponent<UnityCapture>().enabled = false;
        UIDndVideoConferenceController.instance.virtualCameraCanvas.SetActive(true);
        mainCamera.GetComponent<ConferenceVirtualCamera>().enabled = true;


    }

    /// <summary>
    /// Third-party video: the reverse of onTapInAppVideoMode. UnityCapture is initialised after it
    /// is enabled, and the streaming flag is set last.
    /// </summary>
    public void onTapThirdPartyVideoMode() {
        selectVideoModeGroup.SetActive(false);
        UIDndVideoConferenceController.instance.virtualCameraCanvas.SetActive(false);

        mainCamera.GetComponent<ConferenceVirtualCamera>().enabled = false;
        mainCamera.GetComponent<UnityCapture>().enabled = true;
        mainCamera.GetComponent<UnityCapture>().initUnityCapture();
        UIDndSetUpCameraController.instance.checkIfSetUpInstructionsShown();
        DndConfig.IS_THIRD_PARTY_STREAMING = true;
    }

    /// <summary>
    /// Each time the window opens, the user record is fetched and the settings field is filled from
    /// the response. On error the failure is only logged and the field keeps its previous text.
    /// Globals.user must be set before the window opens.
    /// </summary>
    public void showingSettingsWindow(bool isShow) {
        settingsWindow.SetActive(isShow);

        if (isShow) {
            Dictionary<string, object> req = new Dictionary<string, object>() {
                { "userId", Globals.user.userId }
            };
            NetworkAPIManager.getUser(req, (User user) => {
                TalmeRixAuth.instance.settingsDiscordInputField.text = user.discordUsername;
            }, (string error) => {
                Debug.Log("[UIDndGameController] showingSettingsWindow getUser error");
            });
        }
    }

    /// <summary>
    /// Stores 1 or 0 under the key read by checkWindowedModeSetting, setPlayerUI and setDmUI. With
    /// 0, a third-party session calls changeToWindowedMode(false, true); with 1 it takes the same
    /// windowed path as in-app mode.
    /// </summary>
    public void onTapWindowedModeSetting() {
        if (settingsWindowModeToggle.isOn)
            PlayerPrefs.SetInt("_checkWindowedMode", 1);
        else
            PlayerPrefs.SetInt("_checkWindowedMode", 0);
    }
    
    public void showEraseDataWindow(bool isShow) {
        eraseDataWindow.SetActive(isShow);
    }

    /// <summary>
    /// If the save file is missing, nothing happens, not even sign-out. Otherwise it signs out
    /// first (Auth state, disconnect), then deletes every key ES3.GetKeys returns, clears the file
    /// through ES3File and wipes all PlayerPrefs. Wiping PlayerPrefs also removes the windowed-mode
    /// choice and the saved DM name.
    /// </summary>
    public void onTapEraseAllData() {
        if (!ES3.FileExists("SaveFile.es3")) {
            Debug.Log("File does not exist");
            return;
        }

        onTapSignOut();

        string[] keys = ES3.GetKeys();
        foreach (string key in keys)
        {
            ES3.DeleteKey(key);
        }

        ES3File file = new ES3File("SaveFile.es3");
        file.Clear();

        PlayerPrefs.DeleteAll();

        showEraseDataWindow(false);
    }

    /// <summary>
    /// Goes to the DM setup screen or the player setup screen, then hides the main-menu panel. The
    /// main-menu canvas itself is left to the chosen state.
    /// </summary>
    public void onTapHostOrJoinButton(bool isHost) {
        if (isHost) // send it to dungeon master screen
            setUIState(UIState.DungeonMaster);
        else // join room as a player
            setUIState(UIState.Player);

        mainMenu.SetActive(false);
    }

    public void onTapEnterServer() {
        if (isDungeonMaster) {
            // A DM needs a non-empty, already trimmed name. If the name is empty the tap is
            // ignored without any message.
            if (dungeonMasterNameInputField.text.Length < 1)
                return;

            // Hides the campaign controls, greys the background to RGB 150 and shows the loading
            // text while the channel is created. resetDmUI restores them one second after setDmUI
            // runs.
            createCampaignFrame.SetActive(false);
            createCampaignBackButton.SetActive(false);
            dmEnterServerButton.SetActive(false);
            createCampaignBG.color = new Color32(150, 150, 150, 255);
            loadingStatusText.SetActive(true);

            DndNetworkController.instance.dmCreateChannel();
            PlayerPrefs.SetString("_dmNameInputField", dungeonMasterNameInputField.text);
        }
        else {
            // Codes shorter than 4 characters never reach the network. For example, "AB1" shows
            // the room-not-found text and returns.
            if (playerRoomCodeInputField.text.Length < 4) {
                DndNetworkController.instance.roomNotFoundText.SetActive(true);
                return;
            }

            playerEnterRoomButton.interactable = false;
            // The button stays disabled for 1.25 s, so repeated taps in that window can't send
            // another join. Invoke finds the method by its string name, so renaming
            // enableEnterRoomButton silently breaks this.
            Invoke("enableEnterRoomButton", 1.25f);
            DndNetworkController.instance.playerJoinChannel();
        }
    }

    void enableEnterRoomButton() {
        playerEnterRoomButton.interactable = true;
    }

    // Player joins without code/no dungeon master
    public void onTapJoinEmptyRoom() {
        setUIState(UIState.PlayerGame);
    }

    public void onTapCreateCharacter() {
        setUIState(UIState.Character);
    }

    public void onTapBackToMainMenu() {
        // Hides the video-mode chooser first, because the MainMenu state does not hide it.
        showSelectVideoMode(false);
        setUIState(UIState.MainMenu);
    }

    public void showDMReturnToHomeScreen(bool isShow) {
        // A transparent window uses the toolbar copy of the dialog; otherwise the normal copy is
        // used. showPlayerReturnToHomeScreen follows the same rule.
        if (DndConfig.IS_TRANSPARENT_WINDOW)
            dmToolbarReturnToHomeScreen.SetActive(isShow);
        else    
            dmReturnToHomeScreen.SetActive(isShow);
    }

    public void showPlayerReturnToHomeScreen(bool isShow) {
        if (DndConfig.IS_TRANSPARENT_WINDOW)
            playerToolbarReturnToHomeScreen.SetActive(isShow);
        else
            playerReturnToHomeScreen.SetActive(isShow);
    }

    public void onTapConfirmReturnToHomeScreen() {
        // A leave event is sent only while in a channel (channelId non-empty). Unlike
        // onTapConfirmDMLeft, this path does not call disconnect.
        if (Globals.channelId != "")
            DndNetworkController.instance.sendEventOnUserLeave(isDungeonMaster);

        // Both roles' dialogs are hidden regardless of role, so whichever one was open is closed.
        showDMReturnToHomeScreen(false);
        showPlayerReturnToHomeScreen(false);
        UIDndPlayerController.instance.turnOffAllPlayerWindows();
        UIDungeonMasterController.instance.closeAllWindows();
        resetInfo();
        setUIState(UIState.MainMenu);
    }

    public void showQuitAppWindow(bool isShow) {
        // Picks the toolbar quit window by role only, without checking the transparent-window flag
        // the return-home dialogs use.
        if (isDungeonMaster)
            dmToolbarQuitWindow.SetActive(isShow);
        else
            playerToolbarQuitWindow.SetActive(isShow);
    }

    public void onTapConfirmQuitApp() {
        StartCoroutine(quttingApp());
        
    }

    /// <summary>
    /// Shows the quit canvas and switches to windowed mode, then waits the end of a frame plus 0.5
    /// s before Application.Quit.
    /// </summary>
    IEnumerator quttingApp() {
        yield return new WaitForEndOfFrame();
        quitAppCanvas.SetActive(true);
        UIDndLayoutController.instance.changeToWindowedMode(true, false);
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }

    /// <summary>
    /// Clears the room-code input and all four room-code labels, then has each session controller
    /// drop its data: players, conditions, messages, dice, combat, map, music and weather. Ping is
    /// turned off last. Both return-home paths call this before entering MainMenu.
    /// </summary>
    void resetInfo() {
        playerRoomCodeInputField.text = "";
        dmRoomCodeText.text = "";
        dmToolbarRoomCodeText.text = "";
        playerRoomCodeText.text = "";
        playerToolbarRoomCodeText.text = "";

        DndNetworkController.instance.clearInfo();
        DndNetworkController.instance.clearPlayerContainer();
        UIDndConditionController.instance.hideAllConditions();
        UIDndMessageController.instance.clearMessages();
        UIDndDiceController.instance.resetInputFields();
        UIDndCombatController.instance.clearCombatContainer();

        UIDndMapController.instance.setMap("");
        UIDndCameraController.instance.enableCameraRawViewImage(true);
        DndAudioController.instance.turnOffMusic();
        UIDndWeatherController.instance.turnOffAllWeather();
        
        DndNetworkController.instance.enablePing(false);
    }
    
    void disableMainMenu() {
        mainMenuCanvas.SetActive(false);
    }

    /// <summary>
    /// Clears the authenticated flag and the session, disconnects, and shows the auth screen.
    /// onTapEraseAllData calls this before deleting saved data.
    /// </summary>
    public void onTapSignOut() {
        AuthenticationManager.setIsAuthenticated(false);
        AuthenticationManager.clearUserSession();

        DndNetworkController.instance.disconnect();
        setUIState(UIState.Auth);
    }

    /// <summary>
    /// Undoes the loading look that onTapEnterServer sets for a DM. setDmUI schedules it for one
    /// second later.
    /// </summary>
    void resetDmUI() {
        loadingStatusText.SetActive(false);
        createCampaignFrame.SetActive(true);
        createCampaignBackButton.SetActive(true);
        dmEnterServerButton.SetActive(true);
        createCampaignBG.color = Color.white;
    }

    /// <summary>
    /// Opens the camera tab and highlights it in the controller for the current role.
    /// </summary>
    public void showCameraWindow() {
        if (!isDungeonMaster) {
            UIDndPlayerController.instance.onTapPlayerCameraWindow();
            UIDndPlayerController.instance.changeColorTab("camera");
        }
        else {
            UIDungeonMasterController.instance.onTapCameraTab();
            UIDungeonMasterController.instance.changeColorTab("camera");
        }
    }

    public void showDMLeftWindow(bool isShow) {
        // Showing picks one copy by the transparent-window flag; hiding always turns both copies
        // off.
        if (isShow) {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
                dmLeftWindowToolbar.SetActive(true);
            else
                dmLeftWindow.SetActive(true);
        }
        else {
            dmLeftWindow.SetActive(false);
            dmLeftWindowToolbar.SetActive(false);
        }
    }

    /// <summary>
    /// Same teardown as returning home, but no leave event is sent and the network is disconnected
    /// before entering MainMenu.
    /// </summary>
    public void onTapConfirmDMLeft() {
        showDMLeftWindow(false);
        showPlayerReturnToHomeScreen(false);
        UIDndPlayerController.instance.turnOffAllPlayerWindows();
        UIDungeonMasterController.instance.closeAllWindows();
        resetInfo();
        DndNetworkController.instance.disconnect();
        setUIState(UIState.MainMenu);
    }

    /// <summary>
    /// Runs after the end of the frame in which the DungeonMaster state activated
    /// dungeonMasterScreen. It places the caret after the last character of any restored name and
    /// refreshes the label.
    /// </summary>
    IEnumerator selectDMNameInputField() {
        yield return new WaitForEndOfFrame();

        dungeonMasterNameInputField.Select();
        dungeonMasterNameInputField.caretPosition = dungeonMasterNameInputField.text.Length;
        dungeonMasterNameInputField.ForceLabelUpdate();
    }

    public void showUniversalToolbarOnlyDice(bool isShow) {
        // Showing hides the mic and video buttons but shows the toolbar; hiding turns off the
        // whole toolbar.
        if (isShow) {
            UIDndVideoConferenceController.instance.micButton.SetActive(false);
            UIDndVideoConferenceController.instance.videoButton.SetActive(false);
            UIDndLayoutController.instance.universalToolbar.SetActive(true);
            Debug.Log("turn off video and mic");
        }
        else
            UIDndLayoutController.instance.universalToolbar.SetActive(false);
    }

    void loadCustomMedia() {
        UIDndImagesController.instance.getCustomImages();
    }

    /// <summary>
    /// isJoinRoom is false from the Player state and true from PlayerGame. In in-app mode, only the
    /// joined call shows the camera-resolution and mic/speaker groups and refreshes the devices.
    /// Third-party mode instead shows the name and stats toggles.
    /// </summary>
    void setPlayerUI(bool isJoinRoom) {
        if (!DndConfig.IS_THIRD_PARTY_STREAMING) {
            UIDndLayoutController.instance.universalToolbar.SetActive(true);
            UIDndVideoConferenceController.instance.micButton.SetActive(true);
            UIDndVideoConferenceController.instance.videoButton.SetActive(true);
            UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(true);
            
            if (isJoinRoom)
                playerCameraResolutionGroup.SetActive(true);
            if (isJoinRoom) {
                playerMicAndSpeakerGroup.SetActive(true);
                UIDndAudioController.instance.refreshMicAndSpeaker();
            }
        }
        else {
            playerEnableToolbarNameToggle.SetActive(true);
            playerEnableToolbarStatsToggle.SetActive(true);
        }

        // In-app mode always hides the main-menu canvas after 0.25 s and goes windowed. In
        // third-party mode with the saved value 0, it calls changeToWindowedMode(false, true) and
        // shows the miniature, and the main-menu canvas is not hidden here. With 1 it uses the
        // in-app path.
        if (!DndConfig.IS_THIRD_PARTY_STREAMING) {
            // Invoke finds disableMainMenu by its string name, so the method must keep that name.
            Invoke("disableMainMenu", 0.25f);
            UIDndLayoutController.instance.showTransparentPlayerToolbar(false);
            UIDndLayoutController.instance.changeToWindowedMode(true, false);
        }
        else {
            
            if (PlayerPrefs.GetInt("_checkWindowedMode") == 0) {
                UIDndLayoutController.instance.changeToWindowedMode(false, true);
                UIDndMapController.instance.showMiniature();
            }    
            else {
                Invoke("disableMainMenu", 0.25f);
                UIDndLayoutController.instance.showTransparentPlayerToolbar(false);
                UIDndLayoutController.instance.changeToWindowedMode(true, false);
            }
        }
    }

    /// <summary>
    /// In-app mode restores the muted-mic icon's scale, which the Player state zeroes. It also
    /// shows the mic, video and loading indicators, puts the chroma-key texture on the background
    /// material with the green-screen parent, and refreshes the DM's devices. Third-party mode only
    /// swaps in the other texture.
    /// </summary>
    void setDmUI() {
        if (!DndConfig.IS_THIRD_PARTY_STREAMING) {
            UIDndAudioController.instance.micMutedIsolated.transform.localScale = new Vector3(1f, 1f, 1f);
            UIDndVideoConferenceController.instance.micButton.SetActive(true);
            UIDndVideoConferenceController.instance.videoButton.SetActive(true);
            UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(true);
            UIDndBackgroundController.instance.dndBackgroundMaterial.SetTexture("_MainTex", UIDndBackgroundController.instance.chromaKeyTexture);
            UIDndBackgroundController.instance.greenScreenBlackBG.SetActive(true);
            UIDndBackgroundController.instance.dmGreenScreenBackgroundParent.gameObject.SetActive(true);
            dmMicAndSpeakerGroup.SetActive(true);
            UIDndAudioController.instance.refreshMicAndSpeaker();
        }
        else {
            UIDndBackgroundController.instance.dndBackgroundMaterial.SetTexture("_MainTex", UIDndBackgroundController.instance.teltabexTexture);
        }

        // Restores the create-campaign screen one second later. The layout choice below matches
        // setPlayerUI except that no miniature is shown.
        Invoke("resetDmUI", 1f);
        if (!DndConfig.IS_THIRD_PARTY_STREAMING) {
            Invoke("disableMainMenu", 0.25f);
            UIDndLayoutController.instance.showTransparentPlayerToolbar(false);
            UIDndLayoutController.instance.changeToWindowedMode(true, false);
        }
        else {
            if (PlayerPrefs.GetInt("_checkWindowedMode") == 0) {
                UIDndLayoutController.instance.changeToWindowedMode(false, true);
            }
            else {
                Invoke("disableMainMenu", 0.25f);
                UIDndLayoutController.instance.showTransparentPlayerToolbar(false);
                UIDndLayoutController.instance.changeToWindowedMode(true, false);
            }
        }
        
    }

    /// <summary>
    /// Each case sets only the objects it names, so states entered from the main menu rely on
    /// MainMenu having reset the rest.
    /// </summary>
    public void setUIState(UIState state) {
        switch (state) {
            case UIState.Auth:
                // Closes settings and the main-menu panel and shows the sign-in group on the
                // main-menu canvas.
                settingsWindow.SetActive(false);
                mainMenu.SetActive(false);
                mainMenuCanvas.SetActive(true);
                authGroup.SetActive(true);

                break;

            case UIState.MainMenu:
                // Returns to a pre-session state: it clears the game flag, the streaming mode and
                // the DM user id, hides every game, DM and player group, and stops the camera and
                // conference monitoring.
                isGameStart = false;

                DndConfig.IS_THIRD_PARTY_STREAMING = false;
                DndNetworkController.instance.dmUserId = "";
                SwitchCameraController.instance.forceAspectRatioSwitching(false);
                websiteText.SetActive(false);
                authGroup.SetActive(false);
                cameraUI.SetActive(false);
                playerCameraResolutionGroup.SetActive(false);

                playerReturnToHomeScreen.SetActive(false);
                playerToolbarReturnToHomeScreen.SetActive(false);
                dmReturnToHomeScreen.SetActive(false);

                gameCanvas.SetActive(false);
                playerInfoCanvas.SetActive(false);

                dungeonMasterCanvas.SetActive(false);
                dungeonMasterScreen.SetActive(false);
                selectCharacterScreen.SetActive(false);

                playerMicAndSpeakerGroup.SetActive(false);
                dmMicAndSpeakerGroup.SetActive(false);
                dmMacAudioInstructions.SetActive(false);
                playerMacAudioInstructions.SetActive(false);
                UIDndAudioController.instance.micMutedIsolated.SetActive(false);

                playerEnableToolbarNameToggle.SetActive(false);
                playerEnableToolbarStatsToggle.SetActive(false);

                UIDndMapController.instance.inAppMapTools.SetActive(false);
                UIDndMapController.instance.thirdPartyMapTools.SetActive(false);
                UIDndBackgroundController.instance.greenScreenBlackBG.SetActive(false);
                UIDndBackgroundController.instance.dmGreenScreenBackgroundParent.gameObject.SetActive(false);
                UIDndBackgroundController.instance.playerGreenScreenBackgroundParent.gameObject.SetActive(false);
                GreenScreenPlayerController.instance.showLocalVideo(false);

                UIDndMapController.instance.waitingForDmWarning.SetActive(false);

                playerJoinRoomButton.SetActive(false);
                mainMenu.SetActive(true);
                mainMenuCanvas.SetActive(true);
                UIDndCameraController.instance.enableDMRoomCodeToggle.isOn = true;
                UIDndCameraController.instance.resetNameBar();

                UIDndCameraController.instance.disableCamera();
                UIDndLayoutController.instance.universalToolbar.SetActive(false);

                UIDndVideoConferenceController.instance.stopMonitorConferenceCall();

                UIDndMapController.instance.resetToMainMenu();
                UIDndCameraController.instance.playCamera(false);  
                UIDndLayoutController.instance.hidePlayerAndDmLayouts();

                // The virtual conference call is shut down only when its object is active in the
                // hierarchy.
                if (virtualConferenceCall.gameObject.activeInHierarchy)
                    virtualConferenceCall.ShutdownButtonPressed();

                UIDndVideoConferenceController.instance.virtualCameraCanvas.SetActive(false);
                break;

            case UIState.Character:
                mainMenuCanvas.SetActive(false);

                // Starts the camera for character creation with the raw view image turned off.
                UIDndCameraController.instance.enableCameraRawViewImage(false);
                UIDndCameraController.instance.enableBanuba();
                UIDndCameraController.instance.playCamera(true);
                break;

            case UIState.Player:
                // Sets the player role with the default name "Player". The muted-mic icon is
                // hidden by scaling it to zero, and PlayerGame restores it. The local green-screen
                // preview and the join button are shown.
                isDungeonMaster = false;
                mainMenuCanvas.SetActive(false);
                UIDndCharacterController.instance.characterName = "Player";
                UIDndAudioController.instance.micMutedIsolated.transform.localScale = Vector3.zero;
                UIDndLayoutController.instance.playerGameToolbarInApp.SetActive(true);
                setPlayerUI(false);
                UIDndBackgroundController.instance.greenScreenBlackBG.SetActive(true);
                UIDndBackgroundController.instance.playerGreenScreenBackgroundParent.gameObject.SetActive(true);
                GreenScreenPlayerController.instance.showLocalVideo(true);
                playerJoinRoomButton.SetActive(true);

                UIDndCameraController.instance.enableCameraRawViewImage(false);
                UIDndCameraController.instance.enableBanuba();
                UIDndCameraController.instance.enableBodyAndFaceTracking();
                UIDndCameraController.instance.playCamera(true);

                break;

            case UIState.DungeonMaster:
                cameraUI.SetActive(false);
                isDungeonMaster = true;
                dungeonMasterScreen.SetActive(true);
                // Forces in-app video mode with the same component toggles as onTapInAppVideoMode,
                // then focuses the name field after a frame.
                DndConfig.IS_THIRD_PARTY_STREAMING = false;
                mainCamera.GetComponent<UnityCapture>().enabled = false;
                UIDndVideoConferenceController.instance.virtualCameraCanvas.SetActive(true);
                mainCamera.GetComponent<ConferenceVirtualCamera>().enabled = true;
                StartCoroutine(selectDMNameInputField());
                break;

            case UIState.PlayerGame:
                isGameStart = true;
                GreenScreenPlayerController.instance.showLocalVideo(false);
                GreenScreenPlayerController.instance.resetPlayerSliderValues();
                playerJoinRoomButton.SetActive(false);
                showPlayerJoinRoomWindow(false);
                UIDndHotkeyController.instance.canHotkey = true;
                // Loads notes for the current characterName, which the Player state set to
                // "Player" unless a later step changed it.
                UIDndNotesController.instance.loadCharacterNotes(UIDndCharacterController.instance.characterName);
                DndAudioController.instance.resetVolumeLevel();
                
            
                dmInfo.SetActive(false);
                gameCanvas.SetActive(true);
                cameraGameCanvas.SetActive(true);
                playerInfoStatsBar.SetActive(true);
                playerInfo.SetActive(true);

                UIDndCameraController.instance.checkIfCameraViewImageActive(); // check if camera view image was active before joining room, and set it active
                
                // Player labels show the code upper-cased, and the toolbar copy puts it on its own
                // line. The DM labels in DungeonMasterGame show the code as stored.
                playerRoomCodeText.text = "Room Code: " + DndNetworkController.instance.roomCode.ToUpper();
                playerToolbarRoomCodeText.text = "Room Code:\n" + DndNetworkController.instance.roomCode.ToUpper();
                
                UIDndCameraController.instance.enableBanuba();
                UIDndPlayerController.instance.showPlayerToolbarText();
                UIDndAudioController.instance.micMutedIsolated.transform.localScale = new Vector3(1f, 1f, 1f);
                setPlayerUI(true);
                FogOfWarController.instance.setFogTransparency();

                // The player info canvas is shown only in third-party mode.
                if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    playerInfoCanvas.SetActive(true);

                break;

            case UIState.DungeonMasterGame:
                isGameStart = true;
                playerInfoStatsBar.SetActive(false);
                playerInfo.SetActive(false);
                dmInfo.SetActive(true);
                dungeonMasterCanvas.SetActive(true);
                
                websiteText.SetActive(true);
                cameraGameCanvas.SetActive(true);
                dmRoomCodeText.text = "Room Code: " + DndNetworkController.instance.roomCode;
                dmToolbarRoomCodeText.text = "Room Code:\n" + DndNetworkController.instance.roomCode;
                // The name field is already trimmed, so "Ari" becomes "Ari(DM)".
                UIDndCharacterController.instance.characterName = dungeonMasterNameInputField.text + "(DM)";
                UIDungeonMasterController.instance.instantiateDMPrefab(dungeonMasterNameInputField.text);
                UIDungeonMasterController.instance.updatePlayerInfoDM(dungeonMasterNameInputField.text);

       
                UIDndHotkeyController.instance.canHotkey = true;

                UIDndNotesController.instance.loadDMNotes();
                UIDndNPCController.instance.loadDmNPCs();
                UIDndShortcutsController.instance.loadShortCuts();
                UIDndShortcutsController.instance.refreshShortcutContainer();
                DndAudioController.instance.resetVolumeLevel();
                FogOfWarController.instance.setFogTransparency();

                if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    playerInfoCanvas.SetActive(true);

                // Adds the local user's id once, so entering this state again adds no duplicate.
                if (!DndNetworkController.instance.userIds.Contains(Globals.user.userId))
                    DndNetworkController.instance.userIds.Add(Globals.user.userId);

                // setDmUI reads the streaming flag, which must already hold the chosen mode before
                // this state is entered.
                setDmUI();
                loadCustomMedia();

                UIDndCameraController.instance.enableCameraRawViewImage(false);
                UIDndCameraController.instance.enableBanuba();
                UIDndCameraController.instance.enableBodyAndFaceTracking();
                UIDndCameraController.instance.playCamera(true);
                UIDungeonMasterController.instance.showToolbarTextUI();
                break;
                
        }
    }
    
}
}
