/*
 * Keeps Easy Save shortcut records in step with two on-screen shortcut lists and two sets of
 * numbered quick-select panels. The user fills a form directly, or onTapEditShortcut fills it from
 * an existing shortcut. onTapAddShortcut checks the name, and setShortcutInfo reads the active
 * form copy and passes the values to saveShortcut. saveShortcut writes the dictionary and appends
 * the name to "savedShortcuts", or reinserts it there when editing. After an add, edit or delete,
 * loadShortCuts rebuilds both shortcut containers from storage and refreshShortcutContainer
 * rebuilds the panels from shortcutNames. The edit fields _isEdit, _openedShortcutName,
 * _shortcutIndex and shortcutObject carry state between these calls, and onTapAddShortcut clears
 * the first two at its end.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Manages scene shortcuts saved through Easy Save: the list of names under "savedShortcuts"
    /// and one dictionary per shortcut under its own name. Every form has a normal and a toolbar
    /// copy, and DndConfig.IS_TRANSPARENT_WINDOW picks which one is read.
    /// </summary>
    public class UIDndShortcutsController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start rather than Awake, so it stays null until this component's Start has
        /// run.
        /// </summary>
        public static UIDndShortcutsController instance;

        /// <summary>
        /// Name field of the normal form; its text is lowercased before it is checked against keys
        /// and before it is saved.
        /// </summary>
        public TMP_InputField nameInputField;

        /// <summary>
        /// Warning shown for an empty or taken name; onNameValueChange hides it again as soon as
        /// the name is edited.
        /// </summary>
        public GameObject nameExists;

        /// <summary>
        /// Dropdowns of the normal form. A chosen option's text is saved lowercased, and the
        /// "--Select--" option stands for no choice and is saved as "".
        /// </summary>
        public TMP_Dropdown backgroundDropdown;

        public TMP_Dropdown weatherDropdown;

        public TMP_Dropdown itemDropdown;

        public TMP_Dropdown musicDropdown;

        /// <summary>
        /// These toolbar fields mirror the fields above one for one; onTapEditShortcut fills both
        /// copies, but a save reads only the active one.
        /// </summary>
        [Header("Toolbar Shortcuts")]
        public TMP_InputField toolbarNameInputField;

        public GameObject toolbarNameExists;

        public TMP_Dropdown toolbarBackgroundDropdown;

        public TMP_Dropdown toolbarWeatherDropdown;

        public TMP_Dropdown toolbarItemDropdown;

        public TMP_Dropdown toolbarMusicDropdown;

        /// <summary>
        /// Holds one object per saved shortcut, built from shortcutPrefab; loadShortCuts destroys
        /// and rebuilds it from storage.
        /// </summary>
        public Transform shortcutsContainer;

        /// <summary>
        /// Holds the wide objects built from shortcutPrefabWide, in the same order and with the
        /// same data as shortcutsContainer.
        /// </summary>
        public Transform shortcutsToolbarContainer;

        /// <summary>
        /// Both prefabs need a Shortcut component on their root, because the result of
        /// GetComponent&lt;Shortcut&gt;() is used without a null check.
        /// </summary>
        public GameObject shortcutPrefab;

        public GameObject shortcutPrefabWide;

        /// <summary>
        /// Opened and closed together with addToolbarShortcutWindow by showAddShortcutWindow.
        /// </summary>
        public GameObject addShortcutWindow;

        /// <summary>
        /// The custom windows are opened by the dropdown handlers when "Custom" is chosen, and all
        /// four are closed by onTapHideCustomizeWindows.
        /// </summary>
        public GameObject customBackgroundWindow;

        public GameObject customItemWindow;

        [Space(10)]
        public GameObject addToolbarShortcutWindow;

        public GameObject customToolbarBackgroundWindow;

        public GameObject customToolbarItemWindow;

        /// <summary>
        /// When "Custom" is chosen, this text is saved exactly as typed, and it is saved even if it
        /// is empty.
        /// </summary>
        public TMP_InputField customBackgroundInputField;

        public TMP_InputField customItemInputField;
        [Space(10)]
        public TMP_InputField customToolbarBackgroundInputField;

        public TMP_InputField customToolbarItemInputField;

        public string selectedShortcut;

        /// <summary>
        /// Holds the numbered quick-select panels built from shortcutPanelPrefab;
        /// refreshShortcutContainer rebuilds it and the toolbar container from shortcutNames.
        /// </summary>
        public Transform playerShortcutContainer;

        public Transform playerShortcutToolbarContainer;

        /// <summary>
        /// The first child of the prefab needs a PanelSelection component and a direct child named
        /// "thing" with a TextMeshProUGUI, or refreshShortcutContainer fails.
        /// </summary>
        public GameObject shortcutPanelPrefab;

        /// <summary>
        /// The shortcut opened for editing; when _isEdit is true, onTapAddShortcut refills and
        /// resaves this same object.
        /// </summary>
        Shortcut shortcutObject;

        /// <summary>
        /// Set by onTapEditShortcut and cleared at the end of onTapAddShortcut. It lets
        /// checkIfShortcutExists accept an unchanged name, and it makes saveShortcut insert the
        /// name instead of appending it.
        /// </summary>
        bool _isEdit;

        /// <summary>
        /// Set by the dropdown handlers and by onTapEditShortcut; setShortcutInfo decides the
        /// custom state from the dropdown value itself.
        /// </summary>
        [SerializeField]
        bool _isCustomBackground;

        bool _isCustomItem;

        /// <summary>
        /// The name of the shortcut under edit, as stored (lowercased); it is compared with the
        /// typed name and used to find the old list position.
        /// </summary>
        string _openedShortcutName;

        /// <summary>
        /// Position of the edited name in "savedShortcuts" before its removal; IndexOf sets it to
        /// -1 when the name is missing.
        /// </summary>
        int _shortcutIndex;

        /// <summary>
        /// The ambient clip that was playing when the add window opened; it is restored when the
        /// window closes.
        /// </summary>
        string _previousMusic;

        float _previousVolumeLevel;

        /// <summary>
        /// Last clip previewed from a music dropdown, lowercased. It is never reset, so it carries
        /// over between window openings, and it is null before the first choice.
        /// </summary>
        string _selectedMusic;

        /// <summary>
        /// Names in saved order with the "" placeholder removed; its order decides the panel
        /// numbers.
        /// </summary>
        public List<string> shortcutNames = new List<string>();

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Opens or closes both window copies together. The ambient clip is recorded on open and
        /// replayed on close so previewing music in the form does not change what is playing.
        /// </summary>
        public void showAddShortcutWindow(bool isShow)
        {
            addShortcutWindow.SetActive(isShow);
            addToolbarShortcutWindow.SetActive(isShow);
            if (isShow)
            {
                // Recorded only on open, so repeated closes all restore the same clip.
                _previousMusic = DndAudioController.instance.currentAmbientClip;
            }
            else
            {
                // onTapAddShortcut closes the window twice in a row, so this same clip is set
                // twice.
                DndAudioController.instance.setAmbienceMusic(_previousMusic);
            }

        }

        /// <summary>
        /// Every matching shortcut is applied, so duplicate names would apply more than once.
        /// </summary>
        public void onTapApplyShortcut(string shortcutName)
        {
            // Only the container of the active layout is searched. Both containers hold the same
            // shortcuts, so searching one gives one apply per matching name.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                foreach (Transform shortcut in shortcutsToolbarContainer)
                {
                    // Assumes every child of the container carries a Shortcut component.
                    if (shortcut.GetComponent<Shortcut>().shortcutName == shortcutName)
                    {
                        shortcut.GetComponent<Shortcut>().applyShortcut();
                    }
                }
                return;
            }

            foreach (Transform shortcut in shortcutsContainer)
            {
                if (shortcut.GetComponent<Shortcut>().shortcutName == shortcutName)
                {
                    shortcut.GetComponent<Shortcut>().applyShortcut();
                }
            }
        }

        /// <summary>
        /// Hides only the warning of the active form, so a warning raised by a failed add stays
        /// visible until the name is edited.
        /// </summary>
        public void onNameValueChange()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                toolbarNameExists.SetActive(false);
                return;
            }

            nameExists.SetActive(false);
        }

        /// <summary>
        /// An empty name or one already used as a save key shows the warning and saves nothing.
        /// </summary>
        public void onTapAddShortcut()
        {
            // Length < 1 rejects only the empty string; a name made of spaces passes and is saved
            // under that key.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (toolbarNameInputField.text.Length < 1 || checkIfShortcutExists())
                {
                    toolbarNameExists.SetActive(true);
                    return;
                }
            }
            else if (nameInputField.text.Length < 1 || checkIfShortcutExists())
            {
                nameExists.SetActive(true);
                return;
            }

            if (_isEdit)
            {
                // The old position is recorded before the name is removed, so saveShortcut can
                // insert the edited entry back at the same place in the list.
                _shortcutIndex = shortcutNames.IndexOf(_openedShortcutName);
                // Removes the old name from the list, deletes its key and clears the PlayerPrefs
                // entry of that name before the new data is written, so a renamed shortcut leaves
                // no old record behind.
                deleteShortcutInfo(_openedShortcutName);
                // _isEdit is still true here, so saveShortcut puts the name back at _shortcutIndex
                // instead of appending it.
                setShortcutInfo(shortcutObject);
                shortcutObject.setShortcutTitle();
                showAddShortcutWindow(false);
            }
            else
            {
                // One object is made for each container, but only the one for the active layout is
                // filled. loadShortCuts below destroys both and rebuilds them from storage, so the
                // blank one does not remain.
                GameObject shortcut = Instantiate(shortcutPrefab);
                shortcut.transform.SetParent(shortcutsContainer, false);

                GameObject shortcutWide = Instantiate(shortcutPrefabWide);
                shortcutWide.transform.SetParent(shortcutsToolbarContainer, false);

                setShortcutInfo(DndConfig.IS_TRANSPARENT_WINDOW ? shortcutWide.GetComponent<Shortcut>() : shortcut.GetComponent<Shortcut>());
                showAddShortcutWindow(false);
            }

            // Reset edit state and rebuild both the shortcut lists and the numbered panels from
            // storage, so the screen follows the saved order.
            showAddShortcutWindow(false);
            _openedShortcutName = "";
            _isEdit = false;
            loadShortCuts();
            refreshShortcutContainer();
        }

        /// <summary>
        /// Numbers the quick-select panels from 1 in list order; the third saved shortcut is
        /// labelled "3" in both containers.
        /// </summary>
        public void refreshShortcutContainer()
        {
            int shortcutNumber = 1;
            // Destroy takes effect at the end of the frame, so the old panels still sit in the
            // containers while the new ones are added after them.
            foreach (Transform child in playerShortcutContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in playerShortcutToolbarContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (string shortcutName in shortcutNames)
            {
                GameObject playerShortcutPanel = Instantiate(shortcutPanelPrefab);
                playerShortcutPanel.transform.SetParent(playerShortcutContainer, false);
                // GetChild(0) assumes that the PanelSelection sits on the prefab's first child; it
                // receives the shortcut name and the isShortcut flag.
                playerShortcutPanel.transform.GetChild(0).GetComponent<PanelSelection>().effectName = shortcutName;
                playerShortcutPanel.transform.GetChild(0).GetComponent<PanelSelection>().isShortcut = true;
                playerShortcutPanel.transform.GetChild(0).transform.Find("thing").GetComponent<TextMeshProUGUI>().text = shortcutNumber.ToString();

                // A second panel with the same name and number goes into the toolbar container, so
                // both layouts show matching numbers.
                GameObject playerShortcutPanelToolbar = Instantiate(shortcutPanelPrefab);
                playerShortcutPanelToolbar.transform.SetParent(playerShortcutToolbarContainer, false);
                playerShortcutPanelToolbar.transform.GetChild(0).GetComponent<PanelSelection>().effectName = shortcutName;
                playerShortcutPanelToolbar.transform.GetChild(0).GetComponent<PanelSelection>().isShortcut = true;
                playerShortcutPanelToolbar.transform.GetChild(0).transform.Find("thing").GetComponent<TextMeshProUGUI>().text = shortcutNumber.ToString();
                shortcutNumber++;
            }
        }

        /// <summary>
        /// Compares with every Easy Save key, not only shortcut names, so a name equal to
        /// "savedShortcuts" or any other key counts as taken. The text is read from the field of
        /// the active layout, and lowercased as names are saved.
        /// </summary>
        bool checkIfShortcutExists()
        {
            string shortcutName = (DndConfig.IS_TRANSPARENT_WINDOW ? toolbarNameInputField : nameInputField).text.ToLower();
            // With no save file there are no keys, so no name can clash.
            if (!ES3.FileExists("SaveFile.es3"))
            {
                return false;
            }

            // Keeping the same name while editing is allowed, since that key is about to be
            // replaced.
            if (_isEdit && shortcutName == _openedShortcutName)
            {
                return false;
            }

            // The comparison is exact and case-sensitive. Because the typed text was lowercased
            // above, typing "Camp" matches a saved key "camp".
            System.Collections.Generic.IEnumerable<string> keys = ES3.GetKeys();
            foreach (string key in keys)
            {
                if (shortcutName == key)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Fills the shortcut from the active form and saves it. "--Select--" becomes an empty
        /// string, and other choices are lowercased, except custom text, which is kept as typed.
        /// </summary>
        void setShortcutInfo(Shortcut shortcut)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // GetComponent<TMP_Dropdown>() on a TMP_Dropdown returns that same component, so
                // options and value come from the field itself.
                List<TMP_Dropdown.OptionData> options = toolbarBackgroundDropdown.GetComponent<TMP_Dropdown>().options;
                int value = toolbarBackgroundDropdown.GetComponent<TMP_Dropdown>().value;
                // For example, the option "Forest" gives "forest", and "--Select--" gives "".
                string backgroundDropdownValue = options[value].text != "--Select--" ? options[value].text.ToLower() : "";

                options = toolbarWeatherDropdown.GetComponent<TMP_Dropdown>().options;
                value = toolbarWeatherDropdown.GetComponent<TMP_Dropdown>().value;
                string weatherDropdownValue = options[value].text != "--Select--" ? options[value].text.ToLower() : "";

                options = toolbarItemDropdown.GetComponent<TMP_Dropdown>().options;
                value = toolbarItemDropdown.GetComponent<TMP_Dropdown>().value;
                string itemDropdownValue = options[value].text != "--Select--" ? options[value].text.ToLower() : "";

                options = toolbarMusicDropdown.GetComponent<TMP_Dropdown>().options;
                value = toolbarMusicDropdown.GetComponent<TMP_Dropdown>().value;
                string musicDropdownValue = options[value].text != "--Select--" ? options[value].text.ToLower() : "";

                // The name is lowercased as in checkIfShortcutExists, so "My Camp" is both checked
                // and saved as "my camp", which is also its Easy Save key.
                shortcut.shortcutName = toolbarNameInputField.text.ToLower();
                shortcut.weather = weatherDropdownValue;
                shortcut.music = musicDropdownValue;
                // FindIndex gives -1 with no "Custom" option, and a dropdown value is never -1, so
                // the flag is then always false.
                if (toolbarBackgroundDropdown.value == toolbarBackgroundDropdown.options.FindIndex(option => option.text == "Custom"))
                {
                    shortcut.isCustomBackground = true;
                }
                else
                {
                    shortcut.isCustomBackground = false;
                }
                if (toolbarItemDropdown.value == toolbarItemDropdown.options.FindIndex(option => option.text == "Custom"))
                {
                    shortcut.isCustomItem = true;
                }
                else
                {
                    shortcut.isCustomItem = false;
                }
                // Custom text replaces the dropdown value, so the dropdown's "custom" string is
                // never saved as the background.
                if (shortcut.isCustomBackground)
                {

                    shortcut.background = customToolbarBackgroundInputField.text;
                }
                else
                {

                    shortcut.background = backgroundDropdownValue;
                }

                if (shortcut.isCustomItem)
                {
                    shortcut.items = customToolbarItemInputField.text;
                }
                else
                {
                    shortcut.items = itemDropdownValue;
                }


                // musicVolume is not set from the form here, so the value already on the shortcut
                // is saved.
                saveShortcut(shortcut.shortcutName, shortcut.background, shortcut.weather, shortcut.items, shortcut.music, shortcut.musicVolume.ToString(), shortcut.isCustomBackground.ToString(), shortcut.isCustomItem.ToString());
                // Clears both form copies after each save, so the next opening starts blank.
                resetShortcutOptions();
                // The return keeps the normal-form branch below from also running and saving a
                // second time.
                return;
            }


            // The normal-form branch repeats the toolbar branch step by step, using the
            // non-toolbar fields.
            List<TMP_Dropdown.OptionData> options2 = backgroundDropdown.GetComponent<TMP_Dropdown>().options;
            int value2 = backgroundDropdown.GetComponent<TMP_Dropdown>().value;
            string backgroundDropdownValue2 = options2[value2].text != "--Select--" ? options2[value2].text.ToLower() : "";

            options2 = weatherDropdown.GetComponent<TMP_Dropdown>().options;
            value2 = weatherDropdown.GetComponent<TMP_Dropdown>().value;
            string weatherDropdownValue2 = options2[value2].text != "--Select--" ? options2[value2].text.ToLower() : "";

            options2 = itemDropdown.GetComponent<TMP_Dropdown>().options;
            value2 = itemDropdown.GetComponent<TMP_Dropdown>().value;
            string itemDropdownValue2 = options2[value2].text != "--Select--" ? options2[value2].text.ToLower() : "";

            options2 = musicDropdown.GetComponent<TMP_Dropdown>().options;
            value2 = musicDropdown.GetComponent<TMP_Dropdown>().value;
            string musicDropdownValue2 = options2[value2].text != "--Select--" ? options2[value2].text.ToLower() : "";

            // Lowercased to match the key that checkIfShortcutExists tested.
            shortcut.shortcutName = nameInputField.text.ToLower();
            shortcut.weather = weatherDropdownValue2;
            shortcut.music = musicDropdownValue2;
            if (backgroundDropdown.value == backgroundDropdown.options.FindIndex(option => option.text == "Custom"))
            {
                shortcut.isCustomBackground = true;
            }
            else
            {
                shortcut.isCustomBackground = false;
            }
            if (itemDropdown.value == itemDropdown.options.FindIndex(option => option.text == "Custom"))
            {
                shortcut.isCustomItem = true;
            }
            else
            {
                shortcut.isCustomItem = false;
            }
            if (shortcut.isCustomBackground)
            {

                shortcut.background = customBackgroundInputField.text;
            }
            else
            {

                shortcut.background = backgroundDropdownValue2;
            }

            if (shortcut.isCustomItem)
            {
                shortcut.items = customItemInputField.text;
            }
            else
            {
                shortcut.items = itemDropdownValue2;
            }

            // musicVolume is not set from this form either, so the value already held by the
            // shortcut is saved.
            saveShortcut(shortcut.shortcutName, shortcut.background, shortcut.weather, shortcut.items, shortcut.music, shortcut.musicVolume.ToString(), shortcut.isCustomBackground.ToString(), shortcut.isCustomItem.ToString());
            // Clears both form copies, just as the toolbar branch does.
            resetShortcutOptions();
        }

        /// <summary>
        /// Loads a shortcut into both form copies. Options are matched by capitalising the saved
        /// lowercase value, so "forest" finds "Forest"; with no match FindIndex returns -1.
        /// </summary>
        public void onTapEditShortcut(Shortcut shortcut)
        {
            // _isEdit is set before any other step, so the name check and saveShortcut treat the
            // next add as an edit.
            _isEdit = true;
            shortcutObject = shortcut;
            // Opening the window records the ambient clip now playing, before the music dropdowns
            // are set below.
            showAddShortcutWindow(true);
            // Kept so checkIfShortcutExists accepts the unchanged name and onTapAddShortcut can
            // find the old list position.
            _openedShortcutName = shortcut.shortcutName;
            nameInputField.text = shortcut.shortcutName;

            toolbarNameInputField.text = shortcut.shortcutName.ToLower();

            weatherDropdown.value = weatherDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.weather));
            toolbarWeatherDropdown.value = toolbarWeatherDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.weather));

            toolbarItemDropdown.value = toolbarItemDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.items));

            // Music is saved as the option's text lowercased, so options are compared lowercased.
            musicDropdown.value = musicDropdown.options.FindIndex(option => option.text.ToLower() == shortcut.music);
            toolbarMusicDropdown.value = toolbarMusicDropdown.options.FindIndex(option => option.text.ToLower() == shortcut.music);

            // The flags follow the saved shortcut, but setShortcutInfo later decides custom state
            // from the dropdowns, which the lines below set to "Custom" when needed.
            _isCustomBackground = shortcut.isCustomBackground;
            _isCustomItem = shortcut.isCustomItem;
            if (shortcut.isCustomBackground)
            {
                // A custom value cannot match a dropdown option, so the dropdown shows "Custom"
                // and the saved text goes into both text fields.
                backgroundDropdown.value = backgroundDropdown.options.FindIndex(option => option.text == "Custom");
                toolbarBackgroundDropdown.value = toolbarBackgroundDropdown.options.FindIndex(option => option.text == "Custom");
                customBackgroundInputField.text = shortcut.background;
                customToolbarBackgroundInputField.text = shortcut.background;
            }
            else
            {
                // For example, a saved background "forest" selects the option "Forest".
                backgroundDropdown.value = backgroundDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.background));
                toolbarBackgroundDropdown.value = toolbarBackgroundDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.background));
            }

            if (shortcut.isCustomItem)
            {
                itemDropdown.value = itemDropdown.options.FindIndex(option => option.text == "Custom");
                toolbarItemDropdown.value = toolbarItemDropdown.options.FindIndex(option => option.text == "Custom");
                customItemInputField.text = shortcut.items;
                customToolbarItemInputField.text = shortcut.items;
            }
            else
            {
                itemDropdown.value = itemDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.items));
                toolbarItemDropdown.value = toolbarItemDropdown.options.FindIndex(option => option.text == StringUtils.UpperFirstLetter(shortcut.items));
            }
        }

        /// <summary>
        /// Choosing "Custom" opens the text window. Any other choice also clears the custom item
        /// flag.
        /// </summary>
        public void onAffectAllPlayersBackgroundDropdownChange(int i)
        {
            // The parameter i is not read; the value comes from the active dropdown itself.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                List<TMP_Dropdown.OptionData> options = toolbarBackgroundDropdown.GetComponent<TMP_Dropdown>().options;
                int value = toolbarBackgroundDropdown.GetComponent<TMP_Dropdown>().value;
                // The text is lowercased before the comparison, so "Custom" and "CUSTOM" both
                // count as custom.
                if (options[value].text.ToLower() != "custom")
                {
                    _isCustomBackground = false;
                    _isCustomItem = false;
                }
                else
                {
                    _isCustomBackground = true;
                    // Only the custom window of the active layout is opened.
                    customToolbarBackgroundWindow.SetActive(true);
                }
                return;
            }

            List<TMP_Dropdown.OptionData> options1 = backgroundDropdown.GetComponent<TMP_Dropdown>().options;
            int value1 = backgroundDropdown.GetComponent<TMP_Dropdown>().value;
            if (options1[value1].text.ToLower() != "custom")
            {
                _isCustomBackground = false;
                _isCustomItem = false;
            }
            else
            {
                _isCustomBackground = true;
                customBackgroundWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Mirrors the background handler: "Custom" opens the item text window, and any other
        /// choice clears both custom flags, the background one included.
        /// </summary>
        public void onAffectAllPlayersItemDropdownChange(int i)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                List<TMP_Dropdown.OptionData> options = toolbarItemDropdown.GetComponent<TMP_Dropdown>().options;
                int value = toolbarItemDropdown.GetComponent<TMP_Dropdown>().value;
                if (options[value].text.ToLower() != "custom")
                {
                    _isCustomBackground = false;
                    _isCustomItem = false;
                    return;
                }
                _isCustomItem = true;
                customToolbarItemWindow.SetActive(true);
                return;
            }

            List<TMP_Dropdown.OptionData> options1 = itemDropdown.GetComponent<TMP_Dropdown>().options;
            int value1 = itemDropdown.GetComponent<TMP_Dropdown>().value;
            if (options1[value1].text.ToLower() != "custom")
            {
                _isCustomBackground = false;
                _isCustomItem = false;
            }
            else
            {
                _isCustomItem = true;
                customItemWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Plays the chosen clip as a preview and remembers it so a volume change can replay it.
        /// </summary>
        public void onSelectMusic(int i)
        {
            // The parameter is not read; the active dropdown's current option is used. Choosing
            // "--Select--" passes "--select--" as the clip name.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                List<TMP_Dropdown.OptionData> options = toolbarMusicDropdown.GetComponent<TMP_Dropdown>().options;
                int value = toolbarMusicDropdown.GetComponent<TMP_Dropdown>().value;
                string musicName = options[value].text.ToLower();
                _selectedMusic = musicName;
                DndAudioController.instance.setAmbienceMusic(musicName);
                return;
            }

            List<TMP_Dropdown.OptionData> options1 = musicDropdown.GetComponent<TMP_Dropdown>().options;
            int value1 = musicDropdown.GetComponent<TMP_Dropdown>().value;
            string musicName1 = options1[value1].text.ToLower();
            _selectedMusic = musicName1;
            DndAudioController.instance.setAmbienceMusic(musicName1);
        }

        /// <summary>
        /// Replays _selectedMusic, which stays null until a clip has been chosen in a music
        /// dropdown.
        /// </summary>
        public void onChangeMusicVolume()
        {
            DndAudioController.instance.setAmbienceMusic(_selectedMusic);
        }

        /// <summary>
        /// If a dropdown has no "--Select--" option, FindIndex returns -1 for its value.
        /// </summary>
        void resetShortcutOptions()
        {
            // Clears both form copies whatever the active layout, so switching layout after a save
            // shows no stale values.
            nameInputField.text = "";
            backgroundDropdown.value = backgroundDropdown.options.FindIndex(option => option.text == "--Select--");
            weatherDropdown.value = weatherDropdown.options.FindIndex(option => option.text == "--Select--");
            itemDropdown.value = itemDropdown.options.FindIndex(option => option.text == "--Select--");
            musicDropdown.value = musicDropdown.options.FindIndex(option => option.text == "--Select--");

            toolbarNameInputField.text = "";
            toolbarBackgroundDropdown.value = toolbarBackgroundDropdown.options.FindIndex(option => option.text == "--Select--");
            toolbarWeatherDropdown.value = toolbarWeatherDropdown.options.FindIndex(option => option.text == "--Select--");
            toolbarItemDropdown.value = toolbarItemDropdown.options.FindIndex(option => option.text == "--Select--");
            toolbarMusicDropdown.value = toolbarMusicDropdown.options.FindIndex(option => option.text == "--Select--");
        }

        /// <summary>
        /// Closes all four custom windows whatever the layout; the typed text stays in the fields
        /// until the next edit overwrites it.
        /// </summary>
        public void onTapHideCustomizeWindows()
        {
            customBackgroundWindow.SetActive(false);
            customItemWindow.SetActive(false);
            customToolbarBackgroundWindow.SetActive(false);
            customToolbarItemWindow.SetActive(false);
        }

        /// <summary>
        /// Removes the saved data first, then the matching objects in both containers, and rebuilds
        /// from storage.
        /// </summary>
        public void deleteShortcut(Shortcut shortcut)
        {
            // Storage is updated first, so loadShortCuts below reads a list and keys without this
            // shortcut.
            deleteShortcutInfo(shortcut.shortcutName);

            foreach (Transform child in shortcutsContainer)
            {
                Shortcut shortcutObj = child.GetComponent<Shortcut>();
                // Destroys every child with this name in both containers; loadShortCuts then
                // destroys the remaining children too and rebuilds them.
                if (shortcutObj.shortcutName == shortcut.shortcutName) Destroy(child.gameObject);
            }

            foreach (Transform child in shortcutsToolbarContainer)
            {
                Shortcut shortcutObj = child.GetComponent<Shortcut>();
                if (shortcutObj.shortcutName == shortcut.shortcutName) Destroy(child.gameObject);
            }
            loadShortCuts();
            refreshShortcutContainer();
        }

        /// <summary>
        /// Without a saved list nothing is cleared, so existing objects remain. Empty names mark
        /// the placeholder left when the last shortcut is deleted and are skipped.
        /// </summary>
        public void loadShortCuts()
        {
            if (!ES3.KeyExists("savedShortcuts"))
            {
                return;
            }
            List<string> savedShortcuts = ES3.Load<List<string>>("savedShortcuts");
            // count includes any "" placeholder entries, which the loop skips.
            int count = savedShortcuts.Count;

            // Children are destroyed before the dictionaries load. If a Load below throws, the
            // containers stay partly rebuilt and shortcutNames keeps its old contents.
            foreach (Transform child in shortcutsContainer)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in shortcutsToolbarContainer)
            {
                Destroy(child.gameObject);
            }

            for (int i = 0; i < count; i++)
            {
                if (savedShortcuts[i] == "") continue;
                // Every listed name must have a saved dictionary with all eight keys, or loading
                // throws.
                Dictionary<string, string> shortcut = ES3.Load<Dictionary<string, string>>(savedShortcuts[i]);
                // Both objects are filled from the same dictionary, so the two containers keep the
                // same order and data.
                GameObject instantiatedShortcut = Instantiate(shortcutPrefab);
                instantiatedShortcut.transform.SetParent(shortcutsContainer, false);
                instantiatedShortcut.GetComponent<Shortcut>().setInfo(shortcut["name"], shortcut["background"], shortcut["weather"], shortcut["items"], shortcut["music"], shortcut["musicVolume"], shortcut["isCustomBackground"], shortcut["isCustomItem"]);

                GameObject instantiatedShortcutWide = Instantiate(shortcutPrefabWide);
                instantiatedShortcutWide.transform.SetParent(shortcutsToolbarContainer, false);
                instantiatedShortcutWide.GetComponent<Shortcut>().setInfo(shortcut["name"], shortcut["background"], shortcut["weather"], shortcut["items"], shortcut["music"], shortcut["musicVolume"], shortcut["isCustomBackground"], shortcut["isCustomItem"]);

            }
            // Rebuilt after the objects. For example, a saved list ["", "camp"] gives
            // shortcutNames ["camp"], so "camp" gets panel number 1.
            shortcutNames.Clear();

            foreach (string name in savedShortcuts)
            {
                if (name != "")
                {
                    shortcutNames.Add(name);
                }
            }
        }

        /// <summary>
        /// Overwrites any data saved under the same name. When editing, the name is inserted at
        /// _shortcutIndex, the position it had before deleteShortcutInfo removed it.
        /// </summary>
        public void saveShortcut(string shortcutName, string background, string weather, string items, string music, string musicVolume, string isCustomBackground, string isCustomItem)
        {
            // These eight keys must match the ones loadShortCuts reads from each dictionary.
            Dictionary<string, string> shortcut = new Dictionary<string, string>();
            shortcut["name"] = shortcutName;
            shortcut["background"] = background;
            shortcut["weather"] = weather;
            shortcut["items"] = items;
            shortcut["music"] = music;
            // The values are already strings, so ToString returns each one unchanged.
            shortcut["musicVolume"] = musicVolume.ToString();
            shortcut["isCustomBackground"] = isCustomBackground.ToString();
            shortcut["isCustomItem"] = isCustomItem.ToString();

            // Saved under the lowercased name; any data already under that key is replaced.
            ES3.Save(shortcutName, shortcut);
            if (ES3.KeyExists("savedShortcuts"))
            {
                List<string> shortcutNames = ES3.Load<List<string>>("savedShortcuts");

                // Worked example: list ["a", "b", "c"], with "b" renamed to "x". IndexOf gives 1,
                // deleteShortcutInfo leaves ["a", "c"], and Insert(1) gives ["a", "x", "c"].
                if (_isEdit)
                {
                    // If the old name was not found, _shortcutIndex is -1 and Insert throws.
                    shortcutNames.Insert(_shortcutIndex, shortcutName);
                }
                else
                {
                    {
                        // New names are appended, so the new shortcut takes the last panel number.
                        // A "" placeholder stays in front, as in ["", "camp"], and loadShortCuts
                        // skips it.
                        shortcutNames.Add(shortcutName);
                    }
                }
                ES3.Save("savedShortcuts", shortcutNames);
            }
            else
            {
                // The first save creates the list with this single name.
                List<string> shortcutNames = new List<string>
            {
                shortcutName
            };
                ES3.Save("savedShortcuts", shortcutNames);
            }
        }

        /// <summary>
        /// An empty list is saved as a single "" entry rather than as an empty list, and
        /// loadShortCuts skips that entry.
        /// </summary>
        void deleteShortcutInfo(string shortcutName)
        {
            // Assumes "savedShortcuts" already exists, since Load is called without a default
            // value.
            List<string> customShortcuts = ES3.Load<List<string>>("savedShortcuts");
            // The PlayerPrefs key of the same name is removed too, along with the Easy Save key.
            PlayerPrefs.DeleteKey(shortcutName);
            List<string> dummyList = new List<string> {
            ""
            };
            List<string> finalList = dummyList;
            // List.Remove drops only the first match, so a name listed twice keeps one entry.
            customShortcuts.Remove(shortcutName);
            ES3.DeleteKey(shortcutName);
            // For example, deleting "camp" from ["camp"] leaves an empty list, which is saved as
            // [""]; deleting it from ["", "camp"] leaves [""], which is saved as it is.
            ES3.Save("savedShortcuts", customShortcuts.Count > 0 ? customShortcuts : finalList);
        }
    }
}
