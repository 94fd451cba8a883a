/*
 * Drives the player's side panels in two layouts, chosen by DndConfig.IS_TRANSPARENT_WINDOW. In
 * transparent mode, each tab handler toggles one toolbar window and records that window's name. It
 * then sends TransparentWindow a ToolbarConfig whose height comes from a per-window table. In the
 * other mode, tab handlers switch among main-window panels instead. Most handlers clear the
 * current layout's panels through turnOffAllPlayerWindows before activating one. Tab highlighting
 * is handled separately by changeColorTab, and closing a toolbar window schedules a full highlight
 * reset 0.1 seconds later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    /// <summary>
    /// Every method dereferences the public GameObject and RawImage fields without null checks, so
    /// all of them must be assigned before any handler runs.
    /// </summary>
    public class UIDndPlayerController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it stays null until this component has awoken; if several
        /// instances exist, it points to whichever woke last.
        /// </summary>
        public static UIDndPlayerController instance;

        // Main Window
        public GameObject playerToolbarText;
        /// <summary>
        /// Main-window panels, used only when IS_TRANSPARENT_WINDOW is false.
        /// </summary>
        public GameObject playerCharacterSheetWindow;
        public GameObject playerCostumeWindow;
        public GameObject playerEffectsWindow;
        public GameObject playerSkillsWindow;
        public GameObject playerActionWindow;
        public GameObject playerInventoryWindow;
        public GameObject playerChatWindow;
        public GameObject playerNotesWindow;
        public GameObject playerSettingsWindow;

        // Toolbar Mode
        public GameObject playerToolbarCharacterSheetWindow;
        /// <summary>
        /// Toolbar-mode panels, used only when IS_TRANSPARENT_WINDOW is true.
        /// </summary>
        public GameObject playerToolbarDiceWindow;
        public GameObject playerToolbarSkillsWindow;
        public GameObject playerToolbarActionWindow;
        public GameObject playerToolbarInventoryWindow;
        public GameObject playerToolbarChatWindow;
        public GameObject playerToolbarNotesWindow;
        public GameObject playerToolbarSettingsWindow;

        /// <summary>
        /// Transparent-mode settings panel. onTapPlayerSettings toggles it, while
        /// turnOffAllPlayerWindows and hidePlayerSettings hide it.
        /// </summary>
        public GameObject settingsToolbarWindow;

        // Image Tab
        public RawImage actionsTabRawImage;
        /// <summary>
        /// Main tab images recolored by changeColorTab. Costume and effects have no toolbar
        /// counterpart, so these two images are the ones highlighted in either mode.
        /// </summary>
        public RawImage costumeTabRawImage;
        public RawImage dicesTabRawImage;
        public RawImage effectsTabRawImage;
        public RawImage inventoryTabRawImage;
        public RawImage notesTabRawImage;
        public RawImage settingsTabRawImage;
        public RawImage skillsTabRawImage;
        public RawImage statsTabRawImage;

        // Image Tab Toolbar
        public RawImage actionsToolbarTabRawImage;
        /// <summary>
        /// Toolbar tab images, highlighted instead of the main ones when IS_TRANSPARENT_WINDOW is
        /// true.
        /// </summary>
        public RawImage dicesToolbarTabRawImage;
        public RawImage inventoryToolbarTabRawImage;
        public RawImage notesToolbarTabRawImage;
        public RawImage settingsToolbarTabRawImage;
        public RawImage skillsToolbarTabRawImage;
        public RawImage statsToolbarTabRawImage;

        /// <summary>
        /// Shown whenever a toolbar window opens, and hidden by turnOffAllPlayerWindows only in
        /// transparent mode.
        /// </summary>
        public GameObject closeToolbarPlayerWindows;

        // Transparent config
        public float widthToolbar;
        public float heightToolbar;
        public float widthToolbarGameWindow;

        /// <summary>
        /// Keys for heightToolbarGameWindow; the handlers store one of them in
        /// _activeToolbarGameWindowName before building a config.
        /// </summary>
        public const string PLAYER_GAME_DICE_WINDOW = "playerGameDiceWindow";
        public const string PLAYER_GAME_STATS_WINDOW = "playerGameStatsWindow";
        public const string PLAYER_GAME_SKILLS_WINDOW = "playerGameSkillsWindow";
        public const string PLAYER_GAME_ACTIONS_WINDOW = "playerGameActionsWindow";
        public const string PLAYER_GAME_INVENTORY_WINDOW = "playerGameInventoryWindow";
        public const string PLAYER_GAME_INFO_WINDOW = "playerGameInfoWindow";
        public const string PLAYER_GAME_NOTES_WINDOW = "playerGameNotesWindow";
        public const string PLAYER_GAME_CAMERA_WINDOW = "playerGameCameraWindow";
        public const string PLAYER_GAME_SETTINGS_WINDOW = "playerGameSettingsWindow";
        public const string PLAYER_GAME_MAP_MODE_WINDOW = "playerGameMapModeWindow";

        /// <summary>
        /// Game-window height for each toolbar window. For example, the dice window gets 215 and
        /// the map-mode window gets 720, which matches the fallback used for unknown names.
        /// </summary>
        private Dictionary<string, float> heightToolbarGameWindow = new Dictionary<string, float>()
        {
            { PLAYER_GAME_DICE_WINDOW, 215f },
            { PLAYER_GAME_STATS_WINDOW, 710f },
            { PLAYER_GAME_SKILLS_WINDOW, 660f },
            { PLAYER_GAME_ACTIONS_WINDOW, 660f },
            { PLAYER_GAME_INVENTORY_WINDOW, 660f },
            { PLAYER_GAME_INFO_WINDOW, 610f },
            { PLAYER_GAME_NOTES_WINDOW, 560f },
            { PLAYER_GAME_CAMERA_WINDOW, 590f },
            { PLAYER_GAME_SETTINGS_WINDOW, 635f },
            { PLAYER_GAME_MAP_MODE_WINDOW, 720f },
        };

        /// <summary>
        /// Name of the last toolbar window opened or set. Closing a window does not clear it, so
        /// later configs keep that window's height.
        /// </summary>
        private string _activeToolbarGameWindowName;


        /// <summary>
        /// Grey applied to every unselected tab image; the selected one is set to Color.white.
        /// </summary>
        private Color32 _unSelectedColor = new Color32(100, 100, 100, 255);

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Builds a new config on each call, looking up the height by the active window name and
        /// falling back to 720. For example, after onTapPlayerNotesTab the height is 560.
        /// </summary>
        public ToolbarConfig getToolbarConfig()
        {
            return new ToolbarConfig()
            {
                widthToolbar = widthToolbar,
                heightToolbar = heightToolbar,
                widthToolbarGameWindow = widthToolbarGameWindow,
                heightToolbarGameWindow =  heightToolbarGameWindow.ContainsKey(_activeToolbarGameWindowName) ? heightToolbarGameWindow[_activeToolbarGameWindowName] : 720f
            };
        }

        /// <summary>
        /// Greys every tab image in both sets, then whitens at most one, picked by the tab string
        /// and the current mode. Any string that matches no case, such as "", leaves them all grey.
        /// </summary>
        public void changeColorTab(string tab)
        {
            actionsTabRawImage.color = _unSelectedColor;
            costumeTabRawImage.color = _unSelectedColor;
            dicesTabRawImage.color = _unSelectedColor;
            effectsTabRawImage.color = _unSelectedColor;
            inventoryTabRawImage.color = _unSelectedColor;
            notesTabRawImage.color = _unSelectedColor;
            settingsTabRawImage.color = _unSelectedColor;
            skillsTabRawImage.color = _unSelectedColor;
            statsTabRawImage.color = _unSelectedColor;

            actionsToolbarTabRawImage.color = _unSelectedColor;
            settingsToolbarTabRawImage.color = _unSelectedColor;
            dicesToolbarTabRawImage.color = _unSelectedColor;
            inventoryToolbarTabRawImage.color = _unSelectedColor;
            notesToolbarTabRawImage.color = _unSelectedColor;
            skillsToolbarTabRawImage.color = _unSelectedColor;
            statsToolbarTabRawImage.color = _unSelectedColor;

            switch (tab)
            {
                // For tabs that exist in both layouts, transparent mode whitens the toolbar image
                // and the other mode whitens the main image.
                case "actions":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        actionsToolbarTabRawImage.color = Color.white;
                    else
                        actionsTabRawImage.color = Color.white;
                    break;
                // Costume has only a main image, so it is whitened regardless of mode.
                case "costume":
                    costumeTabRawImage.color = Color.white;
                    break;
                case "dice":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        dicesToolbarTabRawImage.color = Color.white;
                    else
                        dicesTabRawImage.color = Color.white;
                    break;
                // Effects likewise has only a main image.
                case "effect":
                    effectsTabRawImage.color = Color.white;
                    break;
                case "inventory":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        inventoryToolbarTabRawImage.color = Color.white;
                    else
                        inventoryTabRawImage.color = Color.white;
                    break;
                case "notes":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        notesToolbarTabRawImage.color = Color.white;
                    else
                        notesTabRawImage.color = Color.white;
                    break;
                case "settings":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        settingsToolbarTabRawImage.color = Color.white;
                    else
                        settingsTabRawImage.color = Color.white;
                    break;
                case "skills":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        skillsToolbarTabRawImage.color = Color.white;
                    else
                        skillsTabRawImage.color = Color.white;
                    break;
                case "stats":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                        statsToolbarTabRawImage.color = Color.white;
                    else
                        statsTabRawImage.color = Color.white;
                    break;
            }
        }

        /// <summary>
        /// Marks the map-mode window as active and pushes its 720 height to TransparentWindow. It
        /// activates no panel itself.
        /// </summary>
        public void setMapModeWindowClickthroughSize()
        {
            // The name must be set before getToolbarConfig runs, since that call reads it to
            // choose the height.
            _activeToolbarGameWindowName = PLAYER_GAME_MAP_MODE_WINDOW;
            TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
            TransparentWindow.instance.setWindowConfig(getToolbarConfig());
        }
        // Main Function
        public void onTapPlayerSettings()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // A tap while the panel is hidden opens it; a tap while it is shown closes it.
                if (!settingsToolbarWindow.activeSelf)
                {
                    // Clearing first is required because turnOffAllPlayerWindows also hides
                    // settingsToolbarWindow; activating it first would hide it again straight
                    // away.
                    turnOffAllPlayerWindows();
                    settingsToolbarWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_SETTINGS_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    // Closing settings does not schedule the tab colour reset that the other
                    // toolbar tabs do.
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                }
            }
            else
            {
                // In the main-window layout, the toolbar text is shown on every tap, before the
                // branch.
                playerToolbarText.SetActive(true);
                if (!playerSettingsWindow.activeSelf)
                {
                    // When the settings panel is hidden, a normal session asks UIDndGameController
                    // to show the return-to-home prompt, while a third-party streaming session
                    // clears the panels and shows the close button. Neither branch activates
                    // playerSettingsWindow.
                    if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                        UIDndGameController.instance.showPlayerReturnToHomeScreen(true);
                    else
                    {
                        turnOffAllPlayerWindows();
                        closeToolbarPlayerWindows.SetActive(true);
                    }
                }
                else
                    turnOffAllPlayerWindows();
            }
        }

        /// <summary>
        /// Shows the toolbar text object with no other changes.
        /// </summary>
        public void showPlayerToolbarText()
        {
            playerToolbarText.SetActive(true);
        }

        /// <summary>
        /// Hides only the transparent-mode settings panel, leaving the close button and
        /// TransparentWindow state untouched.
        /// </summary>
        public void hidePlayerSettings()
        {
            settingsToolbarWindow.SetActive(false);
        }

        /// <summary>
        /// In transparent mode, a second tap on the open action window closes it; in the other
        /// mode, every tap opens the action panel.
        /// </summary>
        public void onTapPlayerActionTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarActionWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarActionWindow.SetActive(true);

                    // Set before getToolbarConfig so the config carries the actions height of 660.
                    _activeToolbarGameWindowName = PLAYER_GAME_ACTIONS_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    // TransparentWindow is told the game window is closed before the panels are
                    // hidden.
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    // Invoke looks up the private method by name and, after 0.1 seconds, greys
                    // every tab image. The string must stay equal to the method's name.
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerActionWindow.SetActive(true);
            }
        }
        /// <summary>
        /// Activates the costume panel in either mode. In transparent mode, turnOffAllPlayerWindows
        /// does not touch this panel, so it is not cleared by other toolbar tabs.
        /// </summary>
        public void onTapPlayerCostumeTab()
        {
            turnOffAllPlayerWindows();
            playerCostumeWindow.SetActive(true);
        }

        /// <summary>
        /// Has only a transparent-mode branch, so a tap in the main-window layout does nothing.
        /// </summary>
        public void onTapPlayerDiceTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarDiceWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarDiceWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_DICE_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
        }

        /// <summary>
        /// Behaves like the costume tab, using the effects panel.
        /// </summary>
        public void onTapPlayerEffectTab()
        {
            turnOffAllPlayerWindows();
            playerEffectsWindow.SetActive(true);
        }

        /// <summary>
        /// Same toggle pattern as the action tab, using the inventory windows and the inventory
        /// height of 660.
        /// </summary>
        public void onTapPlayerInventoryWindow()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarInventoryWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarInventoryWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_INVENTORY_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerInventoryWindow.SetActive(true);
            }
        }

        /// <summary>
        /// In transparent mode this toggles playerToolbarSettingsWindow sized with the camera
        /// height of 590; in the other mode it opens playerSettingsWindow.
        /// </summary>
        public void onTapPlayerCameraWindow()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarSettingsWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarSettingsWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_CAMERA_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerSettingsWindow.SetActive(true);
            }
        }

        /// <summary>
        /// The toolbar chat window is sized with the info-window height of 610.
        /// </summary>
        public void onTapPlayerChatTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarChatWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarChatWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_INFO_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerChatWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Same toggle pattern, using the skills windows and a height of 660.
        /// </summary>
        public void onTapPlayerSkillsTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarSkillsWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarSkillsWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_SKILLS_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerSkillsWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Toggles the character sheet window, using the stats height of 710 in transparent mode.
        /// </summary>
        public void onTapPlayerStatsTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarCharacterSheetWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarCharacterSheetWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_STATS_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerCharacterSheetWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Same toggle pattern, using the notes windows and a height of 560.
        /// </summary>
        public void onTapPlayerNotesTab()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (!playerToolbarNotesWindow.activeSelf)
                {
                    turnOffAllPlayerWindows();
                    playerToolbarNotesWindow.SetActive(true);

                    _activeToolbarGameWindowName = PLAYER_GAME_NOTES_WINDOW;
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(true);
                    TransparentWindow.instance.setWindowConfig(getToolbarConfig());

                    closeToolbarPlayerWindows.SetActive(true);
                }
                else
                {
                    TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
                    turnOffAllPlayerWindows();
                    Invoke("turnOffTabColor", 0.1f);
                }
            }
            else
            {
                turnOffAllPlayerWindows();
                playerNotesWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Tells TransparentWindow the game window is closed on every call, in either mode, and
        /// then clears the panels. Tab colours are left as they are.
        /// </summary>
        public void onTapTurnOffAllWindows()
        {
            TransparentWindow.instance.setIsToolbarGameWindowOpen(false);
            turnOffAllPlayerWindows();
        }

        /// <summary>
        /// Hides only the current mode's panel set. In transparent mode it also hides the close
        /// button, settingsToolbarWindow and, through UIDndLayoutController, the pin window.
        /// </summary>
        public void turnOffAllPlayerWindows()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                closeToolbarPlayerWindows.SetActive(false);
                playerToolbarDiceWindow.SetActive(false);
                playerToolbarActionWindow.SetActive(false);
                playerToolbarSettingsWindow.SetActive(false);
                playerToolbarDiceWindow.SetActive(false);
                playerToolbarInventoryWindow.SetActive(false);
                playerToolbarChatWindow.SetActive(false);
                playerToolbarNotesWindow.SetActive(false);
                playerToolbarSkillsWindow.SetActive(false);
                playerToolbarCharacterSheetWindow.SetActive(false);
                settingsToolbarWindow.SetActive(false);
                UIDndLayoutController.instance.showPinWindow(false);
            }
            else
            {
                playerActionWindow.SetActive(false);
                playerCostumeWindow.SetActive(false);
                playerEffectsWindow.SetActive(false);
                playerInventoryWindow.SetActive(false);
                playerChatWindow.SetActive(false);
                playerNotesWindow.SetActive(false);
                playerSettingsWindow.SetActive(false);
                playerSkillsWindow.SetActive(false);
                playerCharacterSheetWindow.SetActive(false);
            }
        }

        /// <summary>
        /// Public entry point for other callers to schedule the same 0.1-second highlight reset.
        /// </summary>
        public void delayTurnOffTabColor()
        {
            Invoke("turnOffTabColor", 0.1f);
        }

        /// <summary>
        /// Passes an empty string, which matches no case in changeColorTab, so every tab image ends
        /// up grey.
        /// </summary>
        private void turnOffTabColor()
        {
            changeColorTab("");
        }
    }
}
