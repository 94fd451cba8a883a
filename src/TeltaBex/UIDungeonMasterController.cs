/*
 * Runs the dungeon master's side panel. It opens and closes the tool windows, tints their tabs,
 * and keeps panel selections matched between two parallel sets of containers: a regular layout and
 * a toolbar layout used when DndConfig.IS_TRANSPARENT_WINDOW is set. Custom background, item and
 * map links are checked with a delayed web request, turned into thumbnail panels by download
 * coroutines, and stored as URL lists under ES3 keys that Start reads back on the next run. In
 * toolbar mode, each window that opens records its name before getToolbarConfig runs, so
 * TransparentWindow receives the matching height. Other controllers are reached through their
 * static instance fields.
 */
using Byn.Awrtc.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Wolf3D.ReadyPlayerMe.AvatarSDK;

namespace TeltaBex
{
    public class UIDungeonMasterController : MonoBehaviour
    {

        /// <summary>
        /// Assigned in Start. Scripts that read it before this component's Start has run find the
        /// default null, at least as far as this class sets it.
        /// </summary>
        public static UIDungeonMasterController instance;

        public TransparentWindow transparentWindow;

        /// <summary>
        /// Shown only when DndConfig.IS_THIRD_PARTY_STREAMING is set; see showToolbarTextUI and
        /// onTapSettings.
        /// </summary>
        public GameObject dmToolbarText;
        public TextMeshProUGUI dmPlayerInfoText;
        public TextMeshProUGUI dmRoomCodeText;
        public GameObject dmSettingsWindow;
        public GameObject dmToolbarSettingsWindow;
        /// <summary>
        /// changeColorTab tints these tab images: the chosen tab white, the rest _unSelectedColor.
        /// The names with Toolbar belong to the transparent-window layout, and changeColorTab picks
        /// between the two sets by DndConfig.IS_TRANSPARENT_WINDOW.
        /// </summary>
        public RawImage chatTabRawImage,
            combatTabRawImage,
            costumeTabRawImage,
            dicesTabRawImage,
            effectsTabRawImage,
            notesTabRawImage,
            playerTabRawImage,
            settingsTabRawImage,
            combatToolbarTabRawImage,
            dicesToolbarTabRawImage,
            infoToolbarTabRawImage,
            notesToolbarRawImage,
            playerToolbarTabRawImage,
            cameraToolbarRawImage;

        /// <summary>
        /// These are the windows the onTap handlers show. closeAllWindows hides every one of them
        /// except dicesWindow, which is shown and hidden only by the non-transparent branch of
        /// onTapDiceTab. Because of this, dicesWindow can stay open beside another window.
        /// </summary>
        public GameObject combatWindow,
            costumesWindow,
            dicesWindow,
            effectsWindow,
            infoWindow,
            notesWindow,
            playersWindow,
            settingsWindow,
            combatToolbarWindow,
            dicesToolbarWindow,
            infoToolbarWindow,
            notesToolbarWindow,
            playersToolbarWindow,
            cameraToolbarWindow;

        /// <summary>
        /// Instantiated twice per dungeon master, once for playersContainer and once for
        /// playersToolbarContainer. The root must carry PlayerPanelSelection.
        /// </summary>
        public GameObject playerSelectionPrefab;
        public Transform playersContainer;
        public Transform playersToolbarContainer;

        /// <summary>
        /// This template is used for every custom-link panel. The loading code reads
        /// MoreItemSelection from its root, and PanelSelection and RightClickMenu.RightClickable
        /// from its first child, so the prefab must keep that layout.
        /// </summary>
        [Header("More item")]
        public GameObject moreItemPrefab;

        /// <summary>
        /// Dialogs for entering a custom link. onTapEnterCustomLink and the value-change handlers
        /// read the text of the main field or the toolbar field, depending on
        /// DndConfig.IS_TRANSPARENT_WINDOW.
        /// </summary>
        public GameObject customBackgroundWindow;
        public TMP_InputField customBackgroundLinkInputField;
        public GameObject customItemWindow;
        public TMP_InputField customItemLinkInputField;
        public GameObject customMapWindow;
        public TMP_InputField customMapLinkInputField;

        public GameObject customToolbarBackgroundWindow;
        public TMP_InputField customToolbarBackgroundLinkInputField;
        public GameObject customToolbarItemWindow;
        public TMP_InputField customToolbarItemLinkInputField;
        public GameObject customToolbarMapWindow;
        public TMP_InputField customToolbarMapLinkInputField;

        public GameObject musicScrollView;
        public GameObject dmCharacterScrollView;

        public GameObject musicToolbarScrollView;
        public GameObject dmToolbarCharacterScrollView;

        /// <summary>
        /// The selection loops below treat every child of these containers the same way. Each child
        /// is read for a RawImage used as the selection highlight and for a PanelSelection on its
        /// first child. The player containers instead hold PlayerPanelSelection roots with a child
        /// named glow.
        /// </summary>
        public Transform playerContainer;
        public Transform audioContainer;
        public Transform backgroundContainer;
        public Transform moreBackgroundContainer;
        public Transform conditionContainer;
        public Transform itemContainer;
        public Transform moreItemContainer;
        public Transform mapContainer;
        public Transform moreMapContainer;
        public Transform map3dContainer;
        public Transform musicContainer;
        public Transform weatherContainer;

        public Transform playerToolbarContainer;
        public Transform backgroundToolbarContainer;
        public Transform moreBackgroundToolbarContainer;
        public Transform conditionToolbarContainer;
        public Transform itemToolbarContainer;
        public Transform moreItemToolbarContainer;
        public Transform mapToolbarContainer;
        public Transform moreMapToolbarContainer;
        public Transform map3dToolbarContainer;
        public Transform musicToolbarContainer;
        public Transform weatherToolbarContainer;

        /// <summary>
        /// Switched on each time a toolbar window is opened by one of the onTap handlers, and by
        /// onTapSettings in the streaming case.
        /// </summary>
        public GameObject closeToolbarDMWindows;

        /// <summary>
        /// When CheckIfImage sees a failed request, it shows the invalid markers and disables the
        /// add buttons for both layouts at once. A successful request enables only the button of
        /// the current layout.
        /// </summary>
        [Header("Custom Background")]
        public GameObject invalidCustomBackgroundLink;
        public GameObject invalidToolbarCustomBackgroundLink;
        public Button customBackgroundButton;
        public Button customToolbarBackgroundButton;

        [Header("Custom Item")]
        public GameObject invalidCustomItemLink;
        public GameObject invalidToolbarCustomItemLink;
        public Button customItemButton;
        public Button customToolbarItemButton;

        [Header("Custom Map")]
        public GameObject invalidCustomMapLink;
        public GameObject invalidToolbarCustomMapLink;
        public Button customMapButton;
        public Button customToolbarMapButton;

        /// <summary>
        /// A single handle is shared by the background, item and map link fields. An edit in any of
        /// them stops the check still pending from any other, so at most one link check runs at a
        /// time.
        /// </summary>
        private Coroutine checkingLinkCoroutine;

        /// <summary>
        /// Selects the group of selections that clearPanelSelections resets.
        /// </summary>
        public enum Categories
        {
            environments, items, conditions
        }
        /// <summary>
        /// Copied unchanged into each ToolbarConfig that getToolbarConfig builds.
        /// </summary>
        public float widthToolbar, heightToolbar, widthToolbarGameWindow;

        /// <summary>
        /// These names are both the keys of heightToolbarGameWindow and the values stored in
        /// _activeToolbarGameWindowName, so the two must use the same constants.
        /// </summary>
        public const string DM_GAME_PLAYERS_WINDOW = "dmToolbarPlayersWindow";
        public const string DM_GAME_DICE_WINDOW = "dmGameDiceWindow";
        public const string DM_GAME_COMBAT_WINDOW = "dmToolbarCombatWindow";
        public const string DM_GAME_INFO_WINDOW = "dmToolbarInfoWindow";
        public const string DM_GAME_NOTES_WINDOW = "dmToolbarNotesWindow";
        public const string DM_GAME_CAMERA_WINDOW = "dmToolbarCameraWindow";
        public const string DM_GAME_SETTINGS_WINDOW = "dmToolbarSettingsWindow";
        /// <summary>
        /// Holds the height sent to TransparentWindow for each toolbar window. For example, opening
        /// the dice window sends 215 and opening the players window sends 680. Names missing from
        /// this table fall back to 720 in getToolbarConfig.
        /// </summary>
        Dictionary<string, float> heightToolbarGameWindow = new Dictionary<string, float>
    {
        {DM_GAME_PLAYERS_WINDOW, 680},
        {DM_GAME_DICE_WINDOW, 215},
        {DM_GAME_COMBAT_WINDOW, 560},
        {DM_GAME_INFO_WINDOW, 575},
        {DM_GAME_NOTES_WINDOW, 560},
        {DM_GAME_CAMERA_WINDOW, 420},
        {DM_GAME_SETTINGS_WINDOW, 630}
    };
        /// <summary>
        /// Each transparent-mode onTap handler sets this just before it calls getToolbarConfig.
        /// Closing a window does not clear it, so it keeps the name of the last window that was
        /// opened.
        /// </summary>
        private string _activeToolbarGameWindowName;


        /// <summary>
        /// Keeps the name given to instantiateDMPrefab until the delayed instantiatingDMPrefab call
        /// reads it one second later.
        /// </summary>
        private string _dmName;
        /// <summary>
        /// An opaque mid grey with all three channels at 100 of 255. It marks the tabs that are not
        /// selected.
        /// </summary>
        private Color32 _unSelectedColor = new Color32(100, 100, 100, 255);

        // Start is called before the first frame update
        void Start()
        {
            instance = this;

            // The custom links saved by onTapEnterCustomLink come back into their lists.
            if (ES3.KeyExists("_savedOnlineBackgrounds"))
                foreach (string urlLink in ES3.Load<List<string>>("_savedOnlineBackgrounds")) loadSavedOnlineTexturesToContainer(urlLink, "background");
            // Each ES3 key maps to the category string that getContainer and loadCustomPanel
            // switch on. Saved items use "image", so they land in the item containers.
            if (ES3.KeyExists("_savedOnlineItems"))
                foreach (string urlLink in ES3.Load<List<string>>("_savedOnlineItems")) loadSavedOnlineTexturesToContainer(urlLink, "image");
            if (ES3.KeyExists("_savedOnlineMaps"))
                foreach (string urlLink in ES3.Load<List<string>>("_savedOnlineMaps")) loadSavedOnlineTexturesToContainer(urlLink, "map");
        }




        /// <summary>
        /// Restores one saved link as two panels, one for the regular more-container and one for
        /// the toolbar more-container. The two panels are flagged identically and each gets its own
        /// download. A panel joins its container only after its download succeeds. On a failed
        /// request, only the error is logged and the panel stays without a parent, so each restored
        /// link costs two web requests.
        /// </summary>
        public void loadSavedOnlineTexturesToContainer(string mediaURL, string mediaCategory)
        {

            GameObject emptyPanel = Instantiate(moreItemPrefab);
            GameObject emptyPanelForToolbar = Instantiate(moreItemPrefab);

            loadCustomPanel(emptyPanel, mediaCategory);
            loadCustomPanel(emptyPanelForToolbar, mediaCategory);

            // The URL is stored as effectName before the download starts. This lets
            // deleteOnlineItem, deleteOnlineMap and the selectPanelsIn methods find the panel by
            // its link.
            emptyPanel.transform.GetChild(0).GetComponent<PanelSelection>().effectName = mediaURL;
            emptyPanelForToolbar.transform.GetChild(0).GetComponent<PanelSelection>().effectName = mediaURL;

            StartCoroutine(loadingOnlineImageToThumbnail(mediaURL, emptyPanel, getContainer(mediaCategory)));
            StartCoroutine(loadingOnlineImageToThumbnail(mediaURL, emptyPanelForToolbar, getContainerToolbar(mediaCategory)));
        }

        /// <summary>
        /// Maps a category string to its regular more-container. Any string other than background,
        /// image or map yields null. SetParent with null then leaves the panel at the scene root
        /// instead of inside a list.
        /// </summary>
        Transform getContainer(string mediaCategory)
        {
            switch (mediaCategory)
            {
                case "background": return moreBackgroundContainer;

                case "image": return moreItemContainer;

                case "map": return moreMapContainer;

                default: return null;
            }
        }

        /// <summary>
        /// This is the toolbar counterpart of getContainer, with the same three strings and the
        /// same null result for any other string.
        /// </summary>
        Transform getContainerToolbar(string mediaCategory)
        {
            switch (mediaCategory)
            {
                case "background": return moreBackgroundToolbarContainer;

                case "image": return moreItemToolbarContainer;

                case "map": return moreMapToolbarContainer;

                default: return null;
            }
        }

        /// <summary>
        /// Combines the fixed toolbar sizes with the height of the window named by
        /// _activeToolbarGameWindowName. For example, after onTapNotesTab the height is 560, and a
        /// name missing from the table gives 720.
        /// </summary>
        public ToolbarConfig getToolbarConfig()
        {
            ToolbarConfig tConfig = new ToolbarConfig();

            tConfig.widthToolbar = this.widthToolbar;
            tConfig.heightToolbar = this.heightToolbar;
            tConfig.widthToolbarGameWindow = this.widthToolbarGameWindow;
            tConfig.heightToolbarGameWindow = this.heightToolbarGameWindow.ContainsKey(_activeToolbarGameWindowName) ? this.heightToolbarGameWindow[_activeToolbarGameWindowName] : 720f;
            return tConfig;
        }

        /// <summary>
        /// Writes the header texts. For example, the name "Rogue" shows as "Rogue (DM)", and the
        /// room code is read from DndNetworkController.instance at the time of the call.
        /// </summary>
        public void updatePlayerInfoDM(string playerName)
        {
            dmPlayerInfoText.text = playerName + " (DM)";
            dmRoomCodeText.text = "Room code: " + DndNetworkController.instance.roomCode;
        }

        /// <summary>
        /// The panels are built one second later by Invoke. If a second call arrives within that
        /// second, it overwrites _dmName, and both pending invocations then use the later name.
        /// </summary>
        public void instantiateDMPrefab(string dmName)
        {
            _dmName = dmName;
            Invoke("instantiatingDMPrefab", 1f);

        }
        void instantiatingDMPrefab()
        {

            // Two identical panels are created, one per container set. Both are flagged as dungeon
            // master and given the current user id from Globals together with the stored name.
            GameObject playerSelectionPanel = Instantiate(playerSelectionPrefab);
            playerSelectionPanel.GetComponent<PlayerPanelSelection>().isDungeonMaster = true;
            playerSelectionPanel.GetComponent<PlayerPanelSelection>().setInfo(Globals.user.userId, _dmName);

            GameObject playerSelectionPanelToolbar = Instantiate(playerSelectionPrefab);
            playerSelectionPanelToolbar.GetComponent<PlayerPanelSelection>().isDungeonMaster = true;
            playerSelectionPanelToolbar.GetComponent<PlayerPanelSelection>().setInfo(Globals.user.userId, _dmName);

            // Passing false keeps the prefab's local RectTransform values under the new parent,
            // instead of adjusting them to keep its world position.
            playerSelectionPanelToolbar.transform.SetParent(playersToolbarContainer, false);
            playerSelectionPanel.transform.SetParent(playersContainer, false);

        }

        /// <summary>
        /// First greys every listed tab image, then whitens the one chosen by tab name and by
        /// DndConfig.IS_TRANSPARENT_WINDOW. An empty string or any unknown name matches no case and
        /// leaves every tab grey, which is how turnOffTabColor works. dicesTabRawImage is not
        /// touched here.
        /// </summary>
        public void changeColorTab(string tab)
        {
            combatTabRawImage.color = _unSelectedColor;
            chatTabRawImage.color = _unSelectedColor;
            costumeTabRawImage.color = _unSelectedColor;
            effectsTabRawImage.color = _unSelectedColor;
            notesTabRawImage.color = _unSelectedColor;
            playerTabRawImage.color = _unSelectedColor;
            settingsTabRawImage.color = _unSelectedColor;
            cameraToolbarRawImage.color = _unSelectedColor;

            combatToolbarTabRawImage.color = _unSelectedColor;
            dicesToolbarTabRawImage.color = _unSelectedColor;
            infoToolbarTabRawImage.color = _unSelectedColor;
            notesToolbarRawImage.color = _unSelectedColor;
            playerToolbarTabRawImage.color = _unSelectedColor;

            switch (tab)
            {
                // In toolbar mode, the combat name lights the toolbar combat tab; otherwise it
                // lights the regular combat tab.
                case "combat":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        combatToolbarTabRawImage.color = Color.white;
                    }
                    else
                    {
                        combatTabRawImage.color = Color.white;
                    }

                    break;

                // In toolbar mode, the chat name lights the toolbar info tab, because the toolbar
                // has no chat tab of its own.
                case "chat":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        infoToolbarTabRawImage.color = Color.white;
                    }
                    else
                    {
                        chatTabRawImage.color = Color.white;
                    }

                    break;

                // Costume and effects have only one tab image each, so they light the same image
                // in either mode.
                case "costume":
                    costumeTabRawImage.color = Color.white;
                    Debug.Log("on tap costumes");
                    break;

                // Dice lights a tab only in toolbar mode. In the regular layout this name leaves
                // every tab grey.
                case "dice":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        dicesToolbarTabRawImage.color = Color.white;
                    }

                    break;

                case "effects":

                    effectsTabRawImage.color = Color.white;

                    break;

                case "notes":

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        notesToolbarRawImage.color = Color.white;
                    }
                    else
                    {
                        notesTabRawImage.color = Color.white;
                    }

                    break;

                case "players":

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        playerToolbarTabRawImage.color = Color.white;
                    }
                    else
                    {
                        playerTabRawImage.color = Color.white;
                    }
                    break;

                // In toolbar mode, the settings name lights the camera toolbar tab; in the regular
                // layout it lights the settings tab.
                case "settings":

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        cameraToolbarRawImage.color = Color.white;
                    }
                    else
                    {
                        settingsTabRawImage.color = Color.white;
                    }
                    break;
            }
        }

        /// <summary>
        /// In toolbar mode, this toggles the toolbar settings window and reports its open state and
        /// height to TransparentWindow. In the regular layout, it updates dmToolbarText from the
        /// streaming flag, closes the other windows in the streaming case, and then shows
        /// dmSettingsWindow.
        /// </summary>
        public void onTapSettings()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!dmToolbarSettingsWindow.activeSelf)
                {
                    closeAllWindows();
                    dmToolbarSettingsWindow.SetActive(true);
                    this._activeToolbarGameWindowName = DM_GAME_SETTINGS_WINDOW;

                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();
                }
            }
            else
            {
                // Outside streaming, no other window is closed here. In the streaming case,
                // closeToolbarDMWindows is turned on only when the settings window was not already
                // showing. After this branch, dmSettingsWindow is shown in every case, and
                // hidePlayerSettings is what hides it.
                if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                {
                    dmToolbarText.SetActive(false);
                }
                else
                {
                    dmToolbarText.SetActive(true);

                    if (!dmSettingsWindow.activeSelf)
                    {
                        closeAllWindows();
                        closeToolbarDMWindows.SetActive(true);
                    }
                    else
                    {
                        closeAllWindows();
                    }
                }
                dmSettingsWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the toolbar text's visibility from DndConfig.IS_THIRD_PARTY_STREAMING alone, the
        /// same way onTapSettings does in the regular layout.
        /// </summary>
        public void showToolbarTextUI()
        {
            if (!DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                dmToolbarText.SetActive(false);
            }
            else
            {
                dmToolbarText.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the settings window of both layouts. closeAllWindows hides only the toolbar one.
        /// </summary>
        public void hidePlayerSettings()
        {
            dmSettingsWindow.SetActive(false);
            dmToolbarSettingsWindow.SetActive(false);
        }

        /// <summary>
        /// Follows the pattern shared by the toolbar tab handlers. If the toolbar window is hidden,
        /// the handler closes everything, shows the window, records its name, reports it open with
        /// its config, and turns on closeToolbarDMWindows. If the window is already showing, the
        /// handler reports it closed, closes everything and greys the tabs. In the regular layout,
        /// it simply closes everything and shows the regular window.
        /// </summary>
        public void onTapCombatTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!combatToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    combatToolbarWindow.SetActive(true);

                    // The name must be recorded before getToolbarConfig runs, because the config
                    // looks up its height by this name. Setting it afterwards would send the
                    // height of the previously opened window.
                    this._activeToolbarGameWindowName = DM_GAME_COMBAT_WINDOW;

                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();
                    // Calls changeColorTab with an empty name 0.1 seconds later, which greys every
                    // tab.
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                closeAllWindows();
                combatWindow.SetActive(true);
            }
        }
        /// <summary>
        /// Costume has no toolbar variant, so it behaves the same in both modes and never toggles.
        /// </summary>
        public void onTapCostumeTab()
        {
            closeAllWindows();
            costumesWindow.SetActive(true);

        }

        /// <summary>
        /// In the regular layout, the dice window is toggled on its own, without closeAllWindows.
        /// Because closeAllWindows does not hide dicesWindow either, the dice window can stay open
        /// next to any other window.
        /// </summary>
        public void onTapDiceTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!dicesToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    dicesToolbarWindow.SetActive(true);
                    this._activeToolbarGameWindowName = DM_GAME_DICE_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();

                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {

                if (dicesWindow.activeSelf)
                {
                    dicesWindow.SetActive(false);
                }
                else
                {
                    dicesWindow.SetActive(true);
                }
            }
        }

        public void onTapEffectsTab()
        {
            closeAllWindows();
            effectsWindow.SetActive(true);

        }

        public void onTapInfoTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!infoToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    infoToolbarWindow.SetActive(true);
                    this._activeToolbarGameWindowName = DM_GAME_INFO_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();

                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                closeAllWindows();
                infoWindow.SetActive(true);
            }

        }

        /// <summary>
        /// Both the regular and the toolbar players windows are shown in either mode. The open
        /// check in toolbar mode looks only at playersToolbarWindow.
        /// </summary>
        public void onTapPlayersTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playersToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    playersWindow.SetActive(true);
                    playersToolbarWindow.SetActive(true);

                    this._activeToolbarGameWindowName = DM_GAME_PLAYERS_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());


                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();

                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                closeAllWindows();
                playersWindow.SetActive(true);
                playersToolbarWindow.SetActive(true);
            }

        }
        public void onTapNotesTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!notesToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    notesToolbarWindow.SetActive(true);

                    this._activeToolbarGameWindowName = DM_GAME_NOTES_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                closeAllWindows();
                notesWindow.SetActive(true);
            }
        }

        /// <summary>
        /// In the regular layout, the camera tab opens settingsWindow, matching the settings
        /// mapping in changeColorTab.
        /// </summary>
        public void onTapCameraTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!cameraToolbarWindow.activeSelf)
                {
                    closeAllWindows();
                    cameraToolbarWindow.SetActive(true);

                    this._activeToolbarGameWindowName = DM_GAME_CAMERA_WINDOW;

                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarDMWindows.SetActive(true);

                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    closeAllWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }

            }
            else
            {
                closeAllWindows();
                settingsWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Unlike closeAllWindows, this also tells TransparentWindow that no toolbar window is
        /// open, so it is the call to use from a close button in toolbar mode.
        /// </summary>
        public void onTapCloseAllWindows()
        {
            TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
            closeAllWindows();
        }

        /// <summary>
        /// Hides the windows of both layouts and, through UIDndLayoutController, the pin window. It
        /// does not notify TransparentWindow and does not touch dicesWindow or dmSettingsWindow.
        /// </summary>
        public void closeAllWindows()
        {

            combatWindow.SetActive(false);
            costumesWindow.SetActive(false);
            effectsWindow.SetActive(false);
            infoWindow.SetActive(false);
            notesWindow.SetActive(false);
            playersWindow.SetActive(false);
            settingsWindow.SetActive(false);
            cameraToolbarWindow.SetActive(false);

            combatToolbarWindow.SetActive(false);
            dicesToolbarWindow.SetActive(false);
            infoToolbarWindow.SetActive(false);
            notesToolbarWindow.SetActive(false);
            playersToolbarWindow.SetActive(false);

            dmToolbarSettingsWindow.SetActive(false);

            UIDndLayoutController.instance.showPinWindow(false);
        }

        /// <summary>
        /// A public entry to the same 0.1-second tab reset that the tab handlers schedule, for
        /// callers outside this class.
        /// </summary>
        public void delayTurnOffTabColor()
        {
            Invoke("turnOffTabColor", 0.1f);
        }

        void turnOffTabColor()
        {
            changeColorTab("");
        }

        /// <summary>
        /// Audio always goes to UploadManager's audio picker. Background, image and map open either
        /// the toolbar dialog or the regular dialog, depending on DndConfig.IS_TRANSPARENT_WINDOW.
        /// Other strings do nothing.
        /// </summary>
        public void showCustomWindow(string type)
        {

            switch (type)
            {
                case "audio":
                    UploadManager.instance.showSelectCustomAudioWindow(true);
                    break;
                case "background":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        customToolbarBackgroundWindow.SetActive(true);
                    }
                    else
                    {
                        customBackgroundWindow.SetActive(true);
                    }
                    break;
                case "image":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        customToolbarItemWindow.SetActive(true);
                    }
                    else
                    {
                        customItemWindow.SetActive(true);
                    }
                    break;
                case "map":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        customToolbarMapWindow.SetActive(true);
                    }
                    else
                    {
                        customMapWindow.SetActive(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on every edit of a background link field. It hides both invalid markers, cancels
        /// any pending link check, and starts a new check on the text of the field for the current
        /// layout. The text is read from the field itself, not from the argument.
        /// </summary>
        public void onCustomBackgroundLinkInputFieldValueChange(string s)
        {
            invalidCustomBackgroundLink.SetActive(false);
            invalidToolbarCustomBackgroundLink.SetActive(false);

            if (checkingLinkCoroutine != null)
            {
                StopCoroutine(checkingLinkCoroutine);
            }

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // An emptied field returns after the pending check has been cancelled. No check
                // runs, and the add buttons keep whatever state the last completed check gave
                // them.
                if (customToolbarBackgroundLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customToolbarBackgroundLinkInputField.text, "background"));
            }
            else
            {
                if (customBackgroundLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customBackgroundLinkInputField.text, "background"));
            }

        }

        public void onCustomItemLinkInputFieldValueChange(string s)
        {
            invalidCustomItemLink.SetActive(false);
            invalidToolbarCustomItemLink.SetActive(false);


            if (checkingLinkCoroutine != null)
            {
                StopCoroutine(checkingLinkCoroutine);
            }

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // The same cancel-then-restart flow as for backgrounds, but the check is tagged
                // "image" so it drives the item markers and buttons.
                if (customToolbarItemLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customToolbarItemLinkInputField.text, "image"));
            }
            else
            {
                if (customItemLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customItemLinkInputField.text, "image"));
            }

        }

        public void onCustomMapLinkInputFieldValueChange(string s)
        {
            invalidCustomMapLink.SetActive(false);
            invalidToolbarCustomMapLink.SetActive(false);

            if (checkingLinkCoroutine != null)
            {
                StopCoroutine(checkingLinkCoroutine);
            }

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // The same flow again, tagged "map".
                if (customToolbarMapLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customToolbarMapLinkInputField.text, "map"));
            }
            else
            {
                if (customMapLinkInputField.text.Length == 0) return;
                checkingLinkCoroutine = StartCoroutine(CheckIfImage(customMapLinkInputField.text, "map"));
            }
        }

        /// <summary>
        /// Waits for the end of the frame and then 0.25 seconds before sending the request. If
        /// another edit arrives in that time, the field handler stops this coroutine before any
        /// request is made, so fast typing sends only the last text. The link is judged only by
        /// network and HTTP errors on a texture request.
        /// </summary>
        IEnumerator CheckIfImage(string MediaUrl, string type)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);

            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);

            yield return request.SendWebRequest();

            // A failure updates both layouts at once: both invalid markers are shown and both add
            // buttons are disabled for the tagged type.
            if (request.isNetworkError || request.isHttpError)
            {
                if (type == "background")
                {
                    invalidCustomBackgroundLink.SetActive(true);
                    invalidToolbarCustomBackgroundLink.SetActive(true);
                    customBackgroundButton.interactable = false;
                    customToolbarBackgroundButton.interactable = false;
                }
                else if (type == "image")
                {
                    invalidCustomItemLink.SetActive(true);
                    invalidToolbarCustomItemLink.SetActive(true);
                    customItemButton.interactable = false;
                    customToolbarItemButton.interactable = false;
                }
                else if (type == "map")
                {
                    invalidCustomMapLink.SetActive(true);
                    invalidToolbarCustomMapLink.SetActive(true);
                    customMapButton.interactable = false;
                    customToolbarMapButton.interactable = false;
                }

            }
            else
            {
                // A success re-enables only the add button of the current layout. The markers were
                // already hidden when the field changed.
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    Debug.Log("VALID LINK type: " + type);
                    if (type == "background")
                    {
                        customToolbarBackgroundButton.interactable = true;
                    }
                    else if (type == "image")
                    {
                        customToolbarItemButton.interactable = true;
                    }
                    else if (type == "map")
                    {
                        customToolbarMapButton.interactable = true;
                    }
                }
                else
                {
                    if (type == "background")
                    {
                        customBackgroundButton.interactable = true;
                    }
                    else if (type == "image")
                    {
                        customItemButton.interactable = true;
                    }
                    else if (type == "map")
                    {
                        customMapButton.interactable = true;
                    }

                }
            }
        }


        /// <summary>
        /// Closes every link dialog, then builds panels for the entered link by type and saves the
        /// link under its ES3 key. The link text is read from the field of the current layout after
        /// the dialogs are hidden.
        /// </summary>
        public void onTapEnterCustomLink(string type)
        {
            hideCustomWindow();

            switch (type)
            {
                case "background":

                    GameObject emptyPanel = Instantiate(moreItemPrefab);
                    GameObject emptyPanelForToolbar = Instantiate(moreItemPrefab);

                    string txt = "";

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        txt = customToolbarBackgroundLinkInputField.text;
                    }
                    else
                    {
                        txt = customBackgroundLinkInputField.text;
                    }

                    loadCustomPanel(emptyPanel, type);
                    loadCustomPanel(emptyPanelForToolbar, type);

                    emptyPanel.transform.GetChild(0).GetComponent<PanelSelection>().effectName = txt;
                    emptyPanelForToolbar.transform.GetChild(0).GetComponent<PanelSelection>().effectName = txt;

                    // Only one of the two background panels gets a download and a container. With
                    // streaming set, it is the toolbar panel in the toolbar more-background list;
                    // otherwise it is the regular panel in the regular list.
                    if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        StartCoroutine(loadingOnlineImageToThumbnail(txt, emptyPanelForToolbar, moreBackgroundToolbarContainer));
                    }
                    else
                    {
                        StartCoroutine(loadingOnlineImageToThumbnail(txt, emptyPanel, moreBackgroundContainer));
                    }

                    // The link is saved right away, before the download reports any result. On the
                    // next Start, it is restored into both background containers.
                    saveOnlineBackground(txt);

                    break;

                case "image":

                    // In the regular layout, the link becomes a CustomImagePanel in the images
                    // controller's container, loaded by loadingOnlineImageToImageThumbnail. With
                    // streaming set, it becomes a more-item panel in the toolbar item list
                    // instead.
                    GameObject imagePanel = Instantiate(UIDndImagesController.instance.imagePanelPrefab);
                    GameObject emptyPanelForToolbarImage = Instantiate(moreItemPrefab);

                    string txtImage = "";
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        txtImage = customToolbarItemLinkInputField.text;
                    }
                    else
                    {
                        txtImage = customItemLinkInputField.text;
                    }

                    // loadCustomPanel sets item flags only when streaming is set, so outside
                    // streaming this panel keeps the prefab's flags.
                    loadCustomPanel(emptyPanelForToolbarImage, type);

                    emptyPanelForToolbarImage.transform.GetChild(0).GetComponent<PanelSelection>().effectName = txtImage;

                    if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        StartCoroutine(loadingOnlineImageToThumbnail(txtImage, emptyPanelForToolbarImage, moreItemToolbarContainer));
                    }
                    else
                    {
                        StartCoroutine(loadingOnlineImageToImageThumbnail(txtImage, imagePanel, UIDndImagesController.instance.dmImagesContainer));

                        // The add-image entry is moved to the end of its siblings at this point,
                        // while the new panel is still downloading.
                        UIDndImagesController.instance.addImagePanel.SetAsLastSibling();
                    }


                    saveOnlineItem(txtImage);

                    break;

                case "map":

                    GameObject mapPanel = Instantiate(moreItemPrefab);
                    GameObject mapPanelToolbar = Instantiate(moreItemPrefab);

                    string txtMap = "";

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        txtMap = customToolbarMapLinkInputField.text;
                    }
                    else
                    {
                        txtMap = customMapLinkInputField.text;
                    }

                    loadCustomPanel(mapPanel, type);
                    loadCustomPanel(mapPanelToolbar, type);

                    mapPanel.transform.GetChild(0).GetComponent<PanelSelection>().effectName = txtMap;
                    mapPanelToolbar.transform.GetChild(0).GetComponent<PanelSelection>().effectName = txtMap;

                    // Maps are loaded into both the regular and the toolbar more-map lists,
                    // whatever the streaming flag.
                    StartCoroutine(loadingOnlineImageToThumbnail(txtMap, mapPanel, moreMapContainer));
                    StartCoroutine(loadingOnlineImageToThumbnail(txtMap, mapPanelToolbar, moreMapToolbarContainer));

                    saveOnlineMap(txtMap);

                    break;
            }
        }

        /// <summary>
        /// Marks a panel's category on its first child, on both PanelSelection and RightClickable.
        /// Image panels are flagged only when streaming is set, and an unknown type leaves the
        /// panel unchanged.
        /// </summary>
        public void loadCustomPanel(GameObject panel, string type)
        {
            switch (type)
            {
                case "background":
                    panel.transform.GetChild(0).GetComponent<PanelSelection>().isBackground = true;
                    panel.transform.GetChild(0).GetComponent<PanelSelection>().isMoreBackground = true;

                    panel.transform.GetChild(0).GetComponent<RightClickMenu.RightClickable>().isMoreBackground = true;

                    break;
                case "image":
                    if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        panel.transform.GetChild(0).GetComponent<PanelSelection>().isItem = true;
                        panel.transform.GetChild(0).GetComponent<PanelSelection>().isMoreItem = true;

                        panel.transform.GetChild(0).GetComponent<RightClickMenu.RightClickable>().isMoreItem = true;
                    }


                    break;
                case "map":
                    panel.transform.GetChild(0).GetComponent<PanelSelection>().isMap = true;
                    panel.transform.GetChild(0).GetComponent<PanelSelection>().isMoreMap = true;

                    panel.transform.GetChild(0).GetComponent<RightClickMenu.RightClickable>().isMoreMap = true;

                    break;
            }
        }

        /// <summary>
        /// Appends the link to the saved background list only if it is absent, so saving the same
        /// URL twice leaves one entry. The list is written back either way. When the key is
        /// missing, a new one-entry list is stored.
        /// </summary>
        void saveOnlineBackground(string urlLink)
        {
            if (ES3.KeyExists("_savedOnlineBackgrounds"))
            {
                List<string> urls = ES3.Load<List<string>>("_savedOnlineBackgrounds");
                if (!urls.Contains(urlLink))
                {
                    urls.Add(urlLink);
                }
                ES3.Save("_savedOnlineBackgrounds", urls);
            }
            else
            {
                List<string> urls = new List<string>();
                urls.Add(urlLink);
                ES3.Save("_savedOnlineBackgrounds", urls);
            }
        }

        /// <summary>
        /// Same add-if-absent save, applied to the item link list.
        /// </summary>
        void saveOnlineItem(string urlLink)
        {
            if (ES3.KeyExists("_savedOnlineItems"))
            {
                List<string> urls = ES3.Load<List<string>>("_savedOnlineItems");
                if (!urls.Contains(urlLink))
                {
                    urls.Add(urlLink);
                }
                ES3.Save("_savedOnlineItems", urls);
            }
            else
            {
                List<string> urls = new List<string>();
                urls.Add(urlLink);
                ES3.Save("_savedOnlineItems", urls);
            }
        }

        /// <summary>
        /// Same add-if-absent save, applied to the map link list.
        /// </summary>
        void saveOnlineMap(string urlLink)
        {
            if (ES3.KeyExists("_savedOnlineMaps"))
            {
                List<string> urls = ES3.Load<List<string>>("_savedOnlineMaps");
                if (!urls.Contains(urlLink))
                {
                    urls.Add(urlLink);
                }
                ES3.Save("_savedOnlineMaps", urls);
            }
            else
            {
                List<string> urls = new List<string>();
                urls.Add(urlLink);
                ES3.Save("_savedOnlineMaps", urls);
            }
        }

        public void deleteOnlineBackground(string urlLink)
        {
        }

        /// <summary>
        /// Destroys every panel whose effectName equals the link in both item more-containers, then
        /// removes the link from the saved item list. Destroy takes effect after the current
        /// frame's update, so the loops still walk the whole child list.
        /// </summary>
        public void deleteOnlineItem(string urlLink)
        {

            foreach (Transform item in moreItemContainer)
            {
                if (item.transform.GetChild(0).GetComponent<PanelSelection>().effectName == urlLink)
                    Destroy(item.gameObject);
            }

            foreach (Transform item in moreItemToolbarContainer)
            {
                if (item.transform.GetChild(0).GetComponent<PanelSelection>().effectName == urlLink)
                    Destroy(item.gameObject);
            }

            List<string> urls = ES3.Load<List<string>>("_savedOnlineItems");
            if (urls.Contains(urlLink))
            {
                // The save methods keep the list free of duplicates, so removing the first match
                // removes the link completely.
                urls.Remove(urlLink);
            }
            ES3.Save("_savedOnlineItems", urls);

        }

        /// <summary>
        /// Same removal as for items, over both map more-containers and the saved map list.
        /// </summary>
        public void deleteOnlineMap(string urlLink)
        {
            foreach (Transform item in moreMapContainer)
            {
                if (item.transform.GetChild(0).GetComponent<PanelSelection>().effectName == urlLink)
                    Destroy(item.gameObject);
            }

            foreach (Transform item in moreMapToolbarContainer)
            {
                if (item.transform.GetChild(0).GetComponent<PanelSelection>().effectName == urlLink)
                    Destroy(item.gameObject);
            }

            List<string> urls = ES3.Load<List<string>>("_savedOnlineMaps");
            if (urls.Contains(urlLink))
            {
                urls.Remove(urlLink);
            }
            ES3.Save("_savedOnlineMaps", urls);
        }

        /// <summary>
        /// A public entry so other scripts can start the thumbnail download on this component.
        /// </summary>
        public void loadOnlineImageToThumbnail(string urlLink, GameObject panel, Transform panelParent)
        {
            StartCoroutine(loadingOnlineImageToThumbnail(urlLink, panel, panelParent));
        }

        /// <summary>
        /// Downloads the link as a texture. On failure, only the error is logged and the panel is
        /// left without a parent. On success, the panel is filled and moved into panelParent, with
        /// a separate path for GIF links.
        /// </summary>
        IEnumerator loadingOnlineImageToThumbnail(string urlLink, GameObject panel, Transform panelParent)
        {

            UnityWebRequest request = UnityWebRequestTexture.GetTexture(urlLink);

            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
            }
            else
            {
                // GIF links skip texture scaling. The URL is handed to MoreItemSelection, which
                // only starts loading while the panel is active, and makes the panel selectable
                // once the first frame is decoded.
                if (StringUtils.getPathExtension(urlLink) == ".gif")
                {
                    panel.GetComponent<MoreItemSelection>().mediaUrl = urlLink;
                    panel.transform.SetParent(panelParent, false);
                    if (panel.activeSelf)
                        panel.GetComponent<MoreItemSelection>().loadGif();
                }
                else
                {
                    Texture2D downloadedTexture = DownloadHandlerTexture.GetContent(request);
                    int originalWidth = downloadedTexture.width;
                    int originalHeight = downloadedTexture.height;

                    //New size - takes up less memory space than large and almost no pixilation
                    int targetWidth = originalWidth / 10;
                    // Integer division shrinks each side to a tenth and drops the remainder. For
                    // example, a 1920 by 1080 image becomes 192 by 108, and a width of 1005
                    // becomes 100.
                    int targetHeight = originalHeight / 10;

                    Texture2D modifiedTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);
                    // ConvertTexture scales the download into the smaller RGBA32 texture. The
                    // full-size original is then destroyed, so only the small copy stays in
                    // memory.
                    Graphics.ConvertTexture(downloadedTexture, modifiedTexture);
                    Destroy(downloadedTexture);

                    // The panel becomes selectable only once its thumbnail is in place. fitTexture
                    // then receives the scaled size so the aspect ratio is kept.
                    panel.GetComponent<MoreItemSelection>().imageTexture.texture = modifiedTexture;
                    panel.GetComponent<MoreItemSelection>().panelSelection.interactable = true;
                    panel.transform.SetParent(panelParent, false);

                    fitTexture(panel.GetComponent<MoreItemSelection>().imageTexture.gameObject, targetWidth, targetHeight);
                }
            }
        }

        IEnumerator loadingOnlineImageToImageThumbnail(string urlLink, GameObject panel, Transform panelParent)
        {

            // This variant is for the image panels from UIDndImagesController. It uses the same
            // request and the same tenfold shrink. On failure, only the error is logged and the
            // panel is never parented.
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(urlLink);

            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
            }
            else
            {
                Texture2D downloadedTexture = DownloadHandlerTexture.GetContent(request);
                int originalWidth = downloadedTexture.width;
                int originalHeight = downloadedTexture.height;

                //New size - takes up less memory space than large and almost no pixilation
                int targetWidth = originalWidth / 10;
                // Same truncating tenth as the thumbnail loader; for example, 800 by 600 becomes
                // 80 by 60.
                int targetHeight = originalHeight / 10;

                Texture2D modifiedTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);
                Graphics.ConvertTexture(downloadedTexture, modifiedTexture);
                Destroy(downloadedTexture);

                // The image panel joins the target container only on a successful download, with
                // its picture and the link that placing it in the scene sends.
                panel.GetComponent<CustomImagePanel>().imageTexture.texture = modifiedTexture;
                panel.GetComponent<CustomImagePanel>().imageURL = urlLink;
                panel.transform.SetParent(panelParent, false);
            }
        }

        /// <summary>
        /// Sets the AspectRatioFitter to width over height, then anchors the image to fill its
        /// parent with no offset. For a 192 by 108 thumbnail, the ratio is about 1.78.
        /// </summary>
        void fitTexture(GameObject img, float width, float height)
        {
            float aspec = width / height;

            img.GetComponent<AspectRatioFitter>().aspectRatio = aspec;
            img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            img.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            img.GetComponent<RectTransform>().anchorMax = Vector2.one;
            img.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Hides all six link dialogs, the regular and toolbar ones alike.
        /// </summary>
        public void hideCustomWindow()
        {
            customBackgroundWindow.SetActive(false);
            customItemWindow.SetActive(false);
            customMapWindow.SetActive(false);

            customToolbarBackgroundWindow.SetActive(false);
            customToolbarItemWindow.SetActive(false);
            customToolbarMapWindow.SetActive(false);
        }

        /// <summary>
        /// Stops every weather effect and the music through their controllers.
        /// </summary>
        public void clearEffects()
        {
            UIDndWeatherController.instance.turnOffAllWeather();
            DndAudioController.instance.turnOffMusic();
        }

        /// <summary>
        /// Resets the selections of one category. It clears the selected names stored on
        /// UIDndPlayerPanelController, clears that controller's more-thing window for the category,
        /// and unmarks every panel of the category in both the regular and toolbar containers.
        /// </summary>
        public void clearPanelSelections(Categories category, bool isSkipShortcut = false)
        {
            switch (category)
            {
                case Categories.environments:
                    UIDndPlayerPanelController.instance.backgroundSelected = "";
                    UIDndPlayerPanelController.instance.mapSelected = "";
                    UIDndPlayerPanelController.instance.musicSelected = "";
                    UIDndPlayerPanelController.instance.weatherSelected = "";

                    // The category passed here is the same lower-case word as the enum name.
                    UIDndPlayerPanelController.instance.clearMoreThingWindow("environments");

                    foreach (Transform item in backgroundContainer)
                    {
                        Debug.Log("child name: " + item.name);
                        // Clearing a panel means hiding its RawImage highlight and setting
                        // isSelected to false on its first child. selectPanelsIn methods undo
                        // exactly these two steps.
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in backgroundToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    foreach (Transform item in mapContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in mapToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    foreach (Transform item in map3dContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in map3dToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    foreach (Transform item in musicContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in musicToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    foreach (Transform item in weatherContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in weatherToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    // NPC entries show selection through a child named selection, not through a
                    // RawImage. The entry named addNPCButton is skipped by name in both NPC
                    // containers.
                    foreach (Transform item in UIDndNPCController.instance.dmNPCContainer)
                    {
                        if (item.name != "addNPCButton")
                        {
                            item.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }

                    foreach (Transform item in UIDndNPCController.instance.dmNPCContainerToolbar)
                    {
                        if (item.name != "addNPCButton")
                        {
                            item.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }

                    break;
                case Categories.items:
                    UIDndPlayerPanelController.instance.itemSelected = "";

                    UIDndPlayerPanelController.instance.clearMoreThingWindow("items");

                    foreach (Transform item in itemContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in itemToolbarContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }

                    break;
                case Categories.conditions:
                    // Conditions are held as a collection that is emptied, not as a single
                    // selected name.
                    UIDndPlayerPanelController.instance.conditionsSelected.Clear();

                    UIDndPlayerPanelController.instance.clearMoreThingWindow("conditions");

                    foreach (Transform item in conditionContainer)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in conditionToolbarContainer)
                    {
                        Debug.Log(item.name);
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Swaps the music scroll view and the character scroll view of the current layout. Showing
        /// one hides the other, and the other layout's pair is left as it is.
        /// </summary>
        public void showDmCharacterScrollView(bool isShow)
        {
            if (isShow)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    musicToolbarScrollView.SetActive(false);
                    dmToolbarCharacterScrollView.SetActive(true);
                }
                else
                {
                    musicScrollView.SetActive(false);
                    dmCharacterScrollView.SetActive(true);
                }

            }
            else
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    dmToolbarCharacterScrollView.SetActive(false);
                    musicToolbarScrollView.SetActive(true);
                }
                else
                {
                    dmCharacterScrollView.SetActive(false);
                    musicScrollView.SetActive(true);
                }

            }
        }
        #region Manage panel selection between containers
        /// <summary>
        /// Unselects every player panel in both player containers, so a later selection starts from
        /// a state where nothing is marked.
        /// </summary>
        public void tappingPlayerPanel()
        {
            foreach (Transform item in playerToolbarContainer)
            {
                item.GetComponent<PlayerPanelSelection>().unSelectPanel();
            }

            foreach (Transform item in playerContainer)
            {
                item.GetComponent<PlayerPanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Hides the child named glow on every player panel in both containers.
        /// </summary>
        public void turnOffPlayerPanelsGlow()
        {
            foreach (Transform item in playerToolbarContainer)
            {
                item.Find("glow").gameObject.SetActive(false);
            }

            foreach (Transform item in playerContainer)
            {
                item.Find("glow").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Audio panels exist only in the regular audio container, so only that list is unselected.
        /// </summary>
        public void tappingAudioPanel()
        {
            foreach (Transform item in audioContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }
        /// <summary>
        /// Unselects background panels in all four lists: regular and toolbar, built-in and
        /// custom-link.
        /// </summary>
        public void tappingBackgroundPanel()
        {
            foreach (Transform item in backgroundToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreBackgroundToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }

            foreach (Transform item in backgroundContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreBackgroundContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Marks every background panel whose effectName equals UIDndPlayerPanelController's
        /// backgroundSelected, in all four lists, so one choice shows in both layouts. Panels that
        /// do not match are left as they are; tappingBackgroundPanel is what clears them.
        /// </summary>
        public void selectPanelsInBackgroundContainers()
        {
            foreach (Transform item in backgroundToolbarContainer)
            {
                // For example, if backgroundSelected holds a given name, each panel carrying that
                // name in any of the four lists gets isSelected set and its RawImage highlight
                // enabled.
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.backgroundSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in moreBackgroundToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.backgroundSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in backgroundContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.backgroundSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in moreBackgroundContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.backgroundSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Unselects item panels in both built-in item lists and both custom-link item lists.
        /// </summary>
        public void tappingItemPanel()
        {
            foreach (Transform item in itemToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreItemToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }

            foreach (Transform item in itemContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreItemContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Unselects map panels in all six map lists: built-in, custom-link and 3D, each in both
        /// layouts.
        /// </summary>
        public void tappingMapPanel()
        {
            foreach (Transform item in mapToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in mapContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreMapContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in moreMapToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in map3dContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
            foreach (Transform item in map3dToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Marks map panels matching mapSelected across the same six lists that tappingMapPanel
        /// clears. Non-matching panels are not unmarked here.
        /// </summary>
        public void selectPanelsInMapContainers()
        {
            foreach (Transform item in mapContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in mapToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in moreMapContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
            foreach (Transform item in moreMapToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in map3dContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
            foreach (Transform item in map3dToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.mapSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Unselects music panels in the regular and toolbar music lists.
        /// </summary>
        public void tappingMusicPanel()
        {
            foreach (Transform item in musicToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }


            foreach (Transform item in musicContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Marks music panels whose effectName equals musicSelected in both music lists, setting
        /// isSelected and enabling the highlight.
        /// </summary>
        public void selectPanelsInMusicContainers()
        {
            foreach (Transform item in musicToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.musicSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in musicContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.musicSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
        }

        public void tappingShortcutPanel()
        {
        }
        public void selectPanelsInShortcutContainers()
        {
        }

        /// <summary>
        /// Unselects weather panels in the regular and toolbar weather lists.
        /// </summary>
        public void tappingWeatherPanel()
        {
            foreach (Transform item in weatherToolbarContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }

            foreach (Transform item in weatherContainer)
            {
                item.GetChild(0).GetComponent<PanelSelection>().unSelectPanel();
            }
        }

        /// <summary>
        /// Marks weather panels whose effectName equals weatherSelected in both weather lists.
        /// Other weather panels keep their current state.
        /// </summary>
        public void selectPanelsInWeatherContainers()
        {
            foreach (Transform item in weatherToolbarContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.weatherSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }

            foreach (Transform item in weatherContainer)
            {
                if (item.GetChild(0).GetComponent<PanelSelection>().effectName == UIDndPlayerPanelController.instance.weatherSelected)
                {
                    if (!item.GetChild(0).GetComponent<PanelSelection>().isSelected)
                    {
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = true;
                    }

                    item.GetComponent<RawImage>().enabled = true;
                }
            }
        }

        #endregion
    }
}
