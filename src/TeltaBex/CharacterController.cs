/*
 * Keeps every character sheet as one list in ES3 under the key "_savedCharacters" and builds one
 * selectable card per record. Edits go from the UI to storage. A row or an add button sets
 * modifiedCategory, then saveCharacterPropertiesOnEdit reads the fixed fields, rebuilds only that
 * category's list from its UI rows, replaces the record and writes the whole list. Loading goes
 * the other way: loadInputFields fills the fields, takes over the component's lists and rebuilds
 * every container's rows. The _isBack flag blocks saves for the frame in which a sheet is closed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TeltaBex;

namespace TeltaBex
{
    public class CharacterController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null through every Awake and until this component's Start
        /// has run.
        /// </summary>
        public static CharacterController instance;

        public Transform characterContainer;
        public GameObject characterSelectionGroup;
        public GameObject characterPrefab;
        public TMP_InputField sheetNameInputField;
        public GameObject deleteCharacterWindow;
        public Transform statsContainer;

        [Header("Character Inputs")]
        public TMP_Dropdown abilityDiceTypeDropdown;
        public TMP_InputField acInputField;
        public TMP_InputField characterNameInputField;
        public TMP_InputField classInputField;
        public TMP_InputField levelInputField;
        public TMP_InputField raceInputField;
        public TMP_Dropdown initDiceTypeDropdown;
        public TMP_InputField initModifierInputField;
        public TMP_Dropdown savingThrowDiceTypeDropdown;
        public TMP_Dropdown skillDiceTypeDropdown;

        [Header("Ability")]
        public Transform addAbilityButton;
        public GameObject abilityPrefab;
        public Transform abilityContainer;

        [Header("Saving Throw")]
        public Transform addSavingThrowButton;
        public GameObject savingThrowPrefab;
        public Transform savingThrowContainer;

        [Header("Skills")]
        public Transform addSkillButton;
        public GameObject skillPrefab;
        public Transform skillContainer;

        [Header("Spells")]
        public Transform spellLevelsContainer;
        public GameObject spellLevelGroupPrefab;
        public Transform addSpellLevelButton;

        /// <summary>
        /// Id of the open sheet, and the key saveCharacterPropertiesOnEdit uses to find its record.
        /// onTapBack sets it to empty.
        /// </summary>
        public string currentCharacterId = "";
        [Space(10)]
        public string modifiedCategory = "";

        /// <summary>
        /// All records in display order. The whole list is written to ES3 on each save, and the
        /// most recently edited record is moved to index 0.
        /// </summary>
        List<CharacterProperties.Character> _savedCharacters = new List<CharacterProperties.Character>();

        /// <summary>
        /// Working lists for the open sheet. After resetValues they are null until the matching
        /// save method creates them. After loadInputFields they are the same instances the loaded
        /// CharacterProperties component holds.
        /// </summary>
        List<CharacterProperties.Ability> _abilities = new List<CharacterProperties.Ability>();
        List<CharacterProperties.Inventory> _inventories = new List<CharacterProperties.Inventory>();
        List<CharacterProperties.InventoryMisc> _inventoriesMisc = new List<CharacterProperties.InventoryMisc>();
        List<CharacterProperties.Prop> _props = new List<CharacterProperties.Prop>();
        List<CharacterProperties.SavingThrow> _savingThrows = new List<CharacterProperties.SavingThrow>();
        List<CharacterProperties.Skill> _skills = new List<CharacterProperties.Skill>();
        List<CharacterProperties.SpellLevel> _spellLevels = new List<CharacterProperties.SpellLevel>();

        /// <summary>
        /// Working scalar values, filled by setPropertiesFromInputField and passed to the record
        /// constructor.
        /// </summary>
        private int _ac;
        private int _initDiceModifier;
        private int _level;

        private string _abilityDiceType = "";
        private string _characterClass = "";
        private string _characterName = "";
        private string _characterProfileURL = "";
        private string _initDiceType = "";
        private string _race = "";
        private string _savingThrowDiceType = "";
        private string _skillsDiceType = "";
        /// <summary>
        /// The 26 letters that generateRandomID draws from.
        /// </summary>
        const string glyphs = "abcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// True from onTapBack until the end of that frame. While it is set,
        /// saveCharacterPropertiesOnEdit returns without saving.
        /// </summary>
        private bool _isBack;

        private void Awake()
        {
        }

        void Start()
        {
            instance = this;
            loadCharacters();
        }

        /*
         * Loads saved characters on start of the app
         */
        void loadCharacters()
        {
            // Both the file and the key must exist. When they don't, _savedCharacters keeps the
            // empty list from its initializer and no cards are built.
            if (ES3.FileExists("SaveFile.es3") && ES3.KeyExists("_savedCharacters"))
            {
                _savedCharacters = ES3.Load<List<CharacterProperties.Character>>("_savedCharacters");
                // Passing false means no card is selected automatically at startup.
                generateCharacters(false);
            }
        }

        public void onTapCreateNewCharacter()
        {
            // An empty sheet name creates nothing. Otherwise the name becomes the new character's
            // name in createCharacter.
            if (sheetNameInputField.text.Length < 1)
            {
                return;
            }

            UIDndCharacterController.instance.onTapCategory("stats");
            resetInputFields();
            // Set before createCharacter, so the new record and the card that generateCharacters
            // selects share this id.
            currentCharacterId = generateRandomID();
            UIDndCharacterController.instance.showAddCharacterWindow(false);
            characterSelectionGroup.SetActive(false);

            createCharacter();
        }

        public void createCharacter()
        {
            // Clears values left over from the previously open sheet, so the new record starts
            // from defaults, with every list null.
            resetInputFields();
            characterNameInputField.text = sheetNameInputField.text;

            // AC and level are copied only when their text is non-empty; resetValues has already
            // cleared them. The lists are passed by reference, so later edits to these
            // fields change the record's lists too.
            setPropertiesFromInputField();
            CharacterProperties.Character character = new CharacterProperties.Character(
            currentCharacterId, _abilityDiceType, _abilities, _ac, _characterClass, _characterName,
                                            _characterProfileURL, _initDiceModifier, _initDiceType, _inventories,
                                                                _inventoriesMisc, _level, _props, _race, _savingThrows,
                                                                _savingThrowDiceType, _skills, _skillsDiceType,
                                                                _spellLevels);

            // The record is added last, so generateCharacters(true) builds its card last and then
            // selects it.
            _savedCharacters.Add(character);
            Debug.Log("_savedCharacters count: " + _savedCharacters.Count);

            // The whole list is rewritten under one key; records are never saved one at a time.
            ES3.Save("_savedCharacters", _savedCharacters);

            generateCharacters(true);
        }

        public void generateCharacters(bool isCreateCharacter = false)
        {
            // Only children tagged Character are removed, so other children of the container stay.
            // Destroy is deferred to the end of the frame, so the old cards are still present
            // while the new ones are added.
            foreach (Transform child in characterContainer)
            {
                if (child.tag == "Character")
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (CharacterProperties.Character characterProps in _savedCharacters)
            {
                GameObject characterObj = Instantiate(characterPrefab);
                characterObj.transform.SetParent(characterContainer, false);
                characterObj.GetComponent<CharacterProperties>().loadCharacterProperties(characterProps);

                // When creating, the card whose id matches the new sheet is selected and the loop
                // stops. Because the new record is last, every other card has already been built
                // by then.
                if (currentCharacterId == characterObj.GetComponent<CharacterProperties>().characterId && isCreateCharacter)
                {
                    characterObj.GetComponent<CharacterProperties>().onTapSelectCharacter();
                    break;
                }
            }
        }

        public string generateRandomID()
        {
            string id = "";
            // Random.Range(int, int) excludes its upper bound, so each index runs from 0 to 25.
            // Six draws give 26^6 = 308,915,776 possible ids.
            for (int i = 0; i < 6; i++)
            {
                id += glyphs[Random.Range(0, glyphs.Length)];
            }
            return id;
        }

        public void onDeselectCharacterName()
        {
            // Saves first, so the record holds the new name before the UI controller is updated
            // and DndNetworkController.sendCharacterProperty is called.
            saveCharacterPropertiesOnEdit();
            UIDndCharacterController.instance.characterName = characterNameInputField.text;
            DndNetworkController.instance.sendCharacterProperty();
        }

        public void saveCharacterPropertiesOnEdit()
        {
            // While a sheet is being closed, the fields are reset before currentCharacterId is
            // cleared. Returning here stops a save in that gap from writing the cleared fields
            // into the sheet's record.
            if (_isBack)
            {
                return;
            }

            for (int i = 0; i < _savedCharacters.Count; i++)
            {
                if (_savedCharacters[i].CharacterId == currentCharacterId)
                {
                    // Fields are read, and the category named by modifiedCategory rebuilt, only
                    // when a record matches. With no match, modifiedCategory is left set.
                    setPropertiesFromInputField();

                    // Removing the record and reinserting it at index 0 moves it to the front, so
                    // its card comes first the next time generateCharacters runs. The loop breaks
                    // straight after, so the shifted indices are never read.
                    _savedCharacters.Remove(_savedCharacters[i]);
                    CharacterProperties.Character character = new CharacterProperties.Character(
                                                    currentCharacterId, _abilityDiceType, _abilities, _ac, _characterClass, _characterName,
                                            _characterProfileURL, _initDiceModifier, _initDiceType, _inventories,
                                                                _inventoriesMisc, _level, _props, _race, _savingThrows,
                                                                _savingThrowDiceType, _skills, _skillsDiceType,
                                                                _spellLevels);

                    _savedCharacters.Insert(0, character);
                    break;
                }
            }

            // Runs even when no record matched, writing the list back unchanged.
            ES3.Save("_savedCharacters", _savedCharacters);
        }

        public void loadInputFields(CharacterProperties characterProperties)
        {
            // Each dropdown is matched by option text. FindIndex returns -1 when the stored text
            // matches no option.
            abilityDiceTypeDropdown.value = abilityDiceTypeDropdown.options.FindIndex(option => option.text == characterProperties.abilityDiceType);
            acInputField.text = characterProperties.ac.ToString();
            classInputField.text = characterProperties.characterClass;
            characterNameInputField.text = characterProperties.characterName;
            // The "+0;-#" format gives "+3" for 3, "+0" for 0 and "-2" for -2.
            // setPropertiesFromInputField parses each of these back to the same number.
            initModifierInputField.text = characterProperties.initDiceModifier.ToString("+0;-#");
            initDiceTypeDropdown.value = initDiceTypeDropdown.options.FindIndex(option => option.text == characterProperties.initDiceType);
            levelInputField.text = characterProperties.level.ToString();
            raceInputField.text = characterProperties.race;
            savingThrowDiceTypeDropdown.value = savingThrowDiceTypeDropdown.options.FindIndex(option => option.text == characterProperties.savingThrowDiceType);
            skillDiceTypeDropdown.value = skillDiceTypeDropdown.options.FindIndex(option => option.text == characterProperties.skillDiceType);

            // These are the component's own list instances, not copies. The Clear-and-refill in
            // the save methods therefore also changes the lists that component holds.
            _abilities = characterProperties.abilities;
            _inventories = characterProperties.inventories;
            _inventoriesMisc = characterProperties.inventoriesMisc;
            _props = characterProperties.props;
            _savingThrows = characterProperties.savingThrows;
            _skills = characterProperties.skills;
            _spellLevels = characterProperties.spellLevels;

            // Each load method destroys the old rows in its container and builds one row per
            // entry. If its list is null it stops after destroying.
            loadAbilities();
            loadInventories();
            loadInventoriesMisc();
            loadProps();
            loadSavingThrows();
            loadSkills();
            loadSpells();

            // The rebuild waits for the coroutine, so it runs after the new rows exist and the
            // deferred Destroy calls have taken effect.
            StartCoroutine(refreshLayout());
        }

        IEnumerator refreshLayout()
        {
            yield return new WaitForEndOfFrame();
            // Forces these three containers to recalculate their sizes at once, instead of waiting
            // for Unity's own layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(characterContainer.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(statsContainer.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(skillContainer.GetComponent<RectTransform>());
        }

        public void resetInputFields()
        {
            // The spells controller's own fields are cleared first, then the sheet's fields.
            UIDndSpellsController.instance.resetInputFields();

            abilityDiceTypeDropdown.value = 0;
            // AC and level are set to "0", not left empty, so the next parse yields 0. The init
            // modifier is left empty, which parses to 0 as well.
            acInputField.text = "0";
            characterNameInputField.text = "";
            classInputField.text = "";
            levelInputField.text = "0";
            raceInputField.text = "";

            initDiceTypeDropdown.value = 0;
            initModifierInputField.text = "";

            savingThrowDiceTypeDropdown.value = 0;
            skillDiceTypeDropdown.value = 0;

            // Clears the working values and lists so nothing from the previous sheet reaches the
            // next record.
            resetValues();
        }

        void resetValues()
        {
            _abilityDiceType = "";
            _ac = 0;
            _characterClass = "";
            _characterName = "";
            _characterProfileURL = "";
            _initDiceModifier = 0;
            _initDiceType = "";
            _level = 0;
            _race = "";
            _savingThrowDiceType = "";
            _skillsDiceType = "";

            // Setting the lists to null, rather than clearing them, leaves any instance shared
            // with the previous sheet's CharacterProperties component unchanged. The save methods
            // create a new list when they find null.
            _abilities = null;
            _inventories = null;
            _inventoriesMisc = null;
            _props = null;
            _savingThrows = null;
            _skills = null;
            _spellLevels = null;
        }

        public void onTapBack()
        {
            // Raised before the reset, so no save can run while the fields are emptied and
            // currentCharacterId still names the sheet.
            _isBack = true;
            resetInputFields();
            currentCharacterId = "";
            characterSelectionGroup.SetActive(true);
            generateCharacters(false);
            // The flag is lowered again at the end of this frame.
            StartCoroutine(onCharacterSelect());
        }

        IEnumerator onCharacterSelect()
        {
            yield return new WaitForEndOfFrame();
            _isBack = false;
        }

        public void showDeleteCharacterWindow(bool isShow)
        {
            deleteCharacterWindow.SetActive(isShow);
        }

        public void onTapDeleteCharacter()
        {
            // The break right after Remove is needed. Moving on through a foreach after the List
            // has changed throws InvalidOperationException.
            foreach (CharacterProperties.Character character in _savedCharacters)
            {
                if (character.CharacterId == currentCharacterId)
                {
                    _savedCharacters.Remove(character);
                    break;
                }
            }

            ES3.Save("_savedCharacters", _savedCharacters);

            // currentCharacterId still holds the deleted id after this method.
            resetInputFields();

            characterSelectionGroup.SetActive(true);
            generateCharacters(false);

            showDeleteCharacterWindow(false);
        }

        /*
         * Sets the properties fields from the InputFields
         */
        void setPropertiesFromInputField()
        {
            int tempAc = 0;
            int tempInitModifier = 0;
            int tempLevel = 0;

            // int.TryParse sets its out value to 0 when the text doesn't parse, and the default
            // style accepts a leading sign. So "+3" gives 3, "-2" gives -2, and "" or "abc" gives
            // 0.
            int.TryParse(acInputField.text, out tempAc);
            int.TryParse(initModifierInputField.text, out tempInitModifier);
            int.TryParse(levelInputField.text, out tempLevel);

            // AC and level keep their previous values when the field is empty. The init modifier
            // below is always overwritten, so an empty modifier field stores 0.
            if (acInputField.text != "")
            {
                _ac = tempAc;
            }

            _characterClass = classInputField.text;

            _characterName = characterNameInputField.text;

            _initDiceModifier = tempInitModifier;

            if (levelInputField.text != "")
            {
                _level = tempLevel;
            }

            _race = raceInputField.text;

            // Dice types are stored as the selected option's text, not its index. This lookup
            // needs each dropdown's value to be a valid index into its options.
            _abilityDiceType = abilityDiceTypeDropdown.options[abilityDiceTypeDropdown.value].text;
            _initDiceType = initDiceTypeDropdown.options[initDiceTypeDropdown.value].text;
            _savingThrowDiceType = savingThrowDiceTypeDropdown.options[savingThrowDiceTypeDropdown.value].text;
            _skillsDiceType = skillDiceTypeDropdown.options[skillDiceTypeDropdown.value].text;

            // Category lists are rebuilt last, after the scalar values have been read.
            saveCategory();
        }

        /*
         * Save the related category that is being edited
         */
        void saveCategory()
        {
            // Only the category being edited is read again from its UI rows; every other list
            // keeps what it already holds. An empty or unknown value rebuilds nothing.
            switch (modifiedCategory)
            {
                default:
                    break;
                case "ability":
                    saveAbilities();
                    break;
                case "inventory":
                    saveInventory();
                    break;
                case "inventoryMisc":
                    saveInventoryMisc();
                    break;
                case "savingThrow":
                    saveSavingThrows();
                    break;
                case "skill":
                    saveSkills();
                    break;
                case "spell":
                    saveSpells();
                    break;
                case "prop":
                    saveProps();
                    break;
            }

            // Reset so the next save rebuilds no category unless a row or an add button names one
            // again.
            modifiedCategory = "";
        }

        public void onTapAddAbility()
        {
            // The blank row is parented before the save, so saveAbilities reads it and the record
            // gains an entry at once. The add button is then moved to the end so it stays after
            // the rows.
            GameObject abilityProperty = Instantiate(abilityPrefab);
            abilityProperty.transform.SetParent(abilityContainer, false);
            addAbilityButton.SetAsLastSibling();

            modifiedCategory = "ability";
            saveCharacterPropertiesOnEdit();

            StartCoroutine(refreshLayout());
        }

        void saveAbilities()
        {
            // The existing instance is cleared, not replaced, so every holder of this list sees
            // the new contents.
            if (_abilities != null)
            {
                _abilities.Clear();
            }
            else
            {
                _abilities = new List<CharacterProperties.Ability>();
            }

            foreach (Transform child in abilityContainer)
            {
                // Only children tagged CharacterProperty are read as ability rows.
                if (child.tag == "CharacterProperty")
                {
                    string abilityId = child.GetComponent<CharacterAbility>().abilityId;
                    int abilityModifier = 0;
                    // A modifier that doesn't parse is stored as 0; the displayed "+2" parses to
                    // 2.
                    int.TryParse(child.GetComponent<CharacterAbility>().abilityModifierInputField.text, out abilityModifier);
                    string abilityName = child.GetComponent<CharacterAbility>().abilityNameInputField.text;

                    CharacterProperties.Ability ability = new CharacterProperties.Ability(
                                                            abilityId, abilityModifier, abilityName);
                    _abilities.Add(ability);
                }
            }
        }

        void loadAbilities()
        {
            foreach (Transform child in abilityContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    // Destroy is deferred, so these rows stay children of the container until the
                    // end of the frame.
                    Destroy(child.gameObject);
                }
            }

            // A sheet whose abilities were never saved holds null here and gets no rows.
            if (_abilities == null)
            {
                return;
            }

            for (int i = 0; i < _abilities.Count; i++)
            {
                GameObject abilityProperty = Instantiate(abilityPrefab);
                abilityProperty.transform.SetParent(abilityContainer, false);
                abilityProperty.GetComponent<CharacterAbility>().loadAbility(_abilities[i]);
            }

            // Keeps the add button after the rows just added.
            addAbilityButton.SetAsLastSibling();
        }

        void saveInventory()
        {
            if (_inventories != null)
            {
                _inventories.Clear();
            }
            else
            {
                _inventories = new List<CharacterProperties.Inventory>();
            }

            // Rows from all three containers go into one list: armor first, then magical items,
            // then weapons. Each row's stored type tells them apart on load.
            foreach (Transform child in UIDndInventoryController.instance.armorContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    setInventoryProperty(child.gameObject);
                }
            }

            foreach (Transform child in UIDndInventoryController.instance.magicalItemContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    setInventoryProperty(child.gameObject);
                }
            }

            foreach (Transform child in UIDndInventoryController.instance.weaponContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    setInventoryProperty(child.gameObject);
                }
            }
        }

        void saveInventoryMisc()
        {
            if (_inventoriesMisc != null)
            {
                _inventoriesMisc.Clear();
            }
            else
            {
                _inventoriesMisc = new List<CharacterProperties.InventoryMisc>();
            }

            // Misc items carry no id; each row saves only a name and a quantity, which becomes 0
            // when it doesn't parse.
            foreach (Transform child in UIDndInventoryController.instance.inventoryMiscContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    string miscName = child.GetComponent<CharacterInventoryMisc>().inventoryMiscNameInputField.text;
                    int inventoryMiscQuantity = 0;
                    int.TryParse(child.GetComponent<CharacterInventoryMisc>().inventoryMiscQuantityInputField.text, out inventoryMiscQuantity);

                    CharacterProperties.InventoryMisc inventoryMisc = new CharacterProperties.InventoryMisc(
                                                                                                miscName, inventoryMiscQuantity);
                    _inventoriesMisc.Add(inventoryMisc);
                }
            }
        }

        void setInventoryProperty(GameObject inventoryObj)
        {
            // _inventories must be non-null here, and saveInventory makes sure of that before
            // calling. Only the name comes from the visible label; every other value comes from
            // the row's stored fields.
            CharacterInventory characterInventory = inventoryObj.GetComponent<CharacterInventory>();

            CharacterProperties.Inventory inventory = new CharacterProperties.Inventory(
                                                                    characterInventory.inventoryId,
                                                                    characterInventory.inventoryType, 
                                                                    characterInventory.inventoryName.text, 
                                                                    characterInventory.inventoryProperty,
                                                                    characterInventory.hitAbility, 
                                                                    characterInventory.hitModifier,
                                                                    characterInventory.damageDiceType, 
                                                                    characterInventory.damageModifier);
            _inventories.Add(inventory);
        }

        public void loadInventories()
        {
            // Destroy game objects before making new ones
            foreach (Transform child in UIDndInventoryController.instance.armorContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in UIDndInventoryController.instance.magicalItemContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in UIDndInventoryController.instance.weaponContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            // If no saved inventory data, exit func
            if (_inventories == null)
            {
                return;
            }

            // For each inventory data, make a copy of the prefab and filter into the right container type
            for (int i = 0; i < _inventories.Count; i++)
            {
                // The container is chosen by the stored type string: "armor", "magicalItem" or
                // "weapon".
                CharacterInventory inventory = Instantiate(UIDndInventoryController.instance.inventoryPrefab).GetComponent<CharacterInventory>();

                if (_inventories[i].InventoryType == "armor")
                {
                    inventory.transform.SetParent(UIDndInventoryController.instance.armorContainer, false);
                }
                else if (_inventories[i].InventoryType == "magicalItem")
                {
                    inventory.transform.SetParent(UIDndInventoryController.instance.magicalItemContainer, false);

                }
                else if (_inventories[i].InventoryType == "weapon")
                {
                    inventory.transform.SetParent(UIDndInventoryController.instance.weaponContainer, false);
                }

                // The row's fields are filled from the record, so setInventoryProperty can read
                // them back on the next save.
                inventory.loadInventory(_inventories[i]);
            }

            // Set the add buttons as last sibling so it shows at the bottom of each containers
            UIDndInventoryController.instance.addArmorButton.SetAsLastSibling();
            UIDndInventoryController.instance.addMagicalItemButton.SetAsLastSibling();
            UIDndInventoryController.instance.addWeaponButton.SetAsLastSibling();
            // Rebuilds the inventory layouts only after the add buttons have been moved.
            UIDndInventoryController.instance.refreshInventoryLayouts();
        }

        void loadInventoriesMisc()
        {
            // The misc rows are cleared and rebuilt in the same way as the other categories.
            foreach (Transform child in UIDndInventoryController.instance.inventoryMiscContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            if (_inventoriesMisc == null)
            {
                return;
            }

            for (int i = 0; i < _inventoriesMisc.Count; i++)
            {
                GameObject miscInventory = Instantiate(UIDndInventoryController.instance.inventoryMiscPrefab);
                miscInventory.transform.SetParent(UIDndInventoryController.instance.inventoryMiscContainer, false);
                miscInventory.GetComponent<CharacterInventoryMisc>().loadInventory(_inventoriesMisc[i]);
            }

            // Set the add button as last sibling so it shows at the bottom of the container
            UIDndInventoryController.instance.addInventoryMiscButton.SetAsLastSibling();
        }

        /// <summary>
        /// Rebuilds _props from the props the player wears, clearing the existing list instance
        /// rather than replacing it.
        /// </summary>
        void saveProps()
        {
            if (_props != null)
            {
                _props.Clear();
            }
            else
            {
                _props = new List<CharacterProperties.Prop>();
            }

            foreach (UIDndPropController.Prop prop in UIDndPropController.instance.selectedProps)
            {
                // Rotation and position are cast to int, dropping any fractional part toward zero;
                // a value of 12.7 would be stored as 12.
                _props.Add(new CharacterProperties.Prop(prop.PropName, prop.Scale, (int)prop.RotX, (int)prop.RotY, (int)prop.RotZ, (int)prop.PosX, (int)prop.PosY, 0, prop.Color));
            }
        }

        /// <summary>
        /// Takes off the props worn before, then wears the character's saved props.
        /// </summary>
        void loadProps()
        {
            // When _props is null an empty list is passed, so the previous sheet's props are still
            // hidden and none are shown.
            List<UIDndPropController.Prop> props = new List<UIDndPropController.Prop>();

            if (_props != null)
            {
                foreach (CharacterProperties.Prop prop in _props)
                {
                    props.Add(new UIDndPropController.Prop(prop.PropName, prop.Scale, prop.RotX, prop.RotY, prop.RotZ, prop.PosX, prop.PosY, prop.Color));
                }
            }

            // Hiding comes first, so only this sheet's props are visible afterwards.
            UIDndPropController.instance.hideAllProps();
            UIDndPropController.instance.loadProps(props);
        }

        public void onTapAddSavingThrow()
        {
            // Same sequence as onTapAddAbility: the row is parented before the save so the record
            // gains the new saving throw.
            GameObject savingThrowProperty = Instantiate(savingThrowPrefab);
            savingThrowProperty.transform.SetParent(savingThrowContainer, false);
            addSavingThrowButton.SetAsLastSibling();

            modifiedCategory = "savingThrow";
            saveCharacterPropertiesOnEdit();

            StartCoroutine(refreshLayout());
        }

        void saveSavingThrows()
        {
            if (_savingThrows != null)
            {
                _savingThrows.Clear();
            }
            else
            {
                _savingThrows = new List<CharacterProperties.SavingThrow>();
            }

            // Each tagged row gives its id, parsed modifier (0 when unreadable) and name.
            foreach (Transform child in savingThrowContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    string savingThrowId = child.GetComponent<CharacterSavingThrow>().savingThrowId;
                    int savingThrowModifier = 0;
                    int.TryParse(child.GetComponent<CharacterSavingThrow>().savingThrowModifierInputField.text, out savingThrowModifier);
                    string savingThrowName = child.GetComponent<CharacterSavingThrow>().savingThrowNameInputField.text;

                    CharacterProperties.SavingThrow savingThrow = new CharacterProperties.SavingThrow(
                                                                            savingThrowId, savingThrowModifier, savingThrowName);
                    _savingThrows.Add(savingThrow);
                }
            }
        }

        void loadSavingThrows()
        {
            foreach (Transform child in savingThrowContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            // Null means this sheet's saving throws were never saved, so no rows are built.
            if (_savingThrows == null)
            {
                return;
            }

            for (int i = 0; i < _savingThrows.Count; i++)
            {
                GameObject savingThrow = Instantiate(savingThrowPrefab);
                savingThrow.transform.SetParent(savingThrowContainer, false);
                savingThrow.GetComponent<CharacterSavingThrow>().loadSavingThrow(_savingThrows[i]);
            }

            addSavingThrowButton.SetAsLastSibling();
        }

        public void onTapAddSkill()
        {
            // Same sequence as onTapAddAbility, for a skill row.
            GameObject skillProperty = Instantiate(skillPrefab);
            skillProperty.transform.SetParent(skillContainer, false);
            addSkillButton.SetAsLastSibling();

            modifiedCategory = "skill";
            saveCharacterPropertiesOnEdit();

            StartCoroutine(refreshLayout());
        }

        void saveSkills()
        {
            if (_skills != null)
            {
                _skills.Clear();
            }
            else
            {
                _skills = new List<CharacterProperties.Skill>();
            }

            foreach (Transform child in skillContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    // Skills carry no id. Their ability is stored as the selected dropdown
                    // option's text.
                    int skillModifier = 0;
                    int.TryParse(child.GetComponent<CharacterSkill>().skillModifierInputField.text, out skillModifier);
                    string skillName = child.GetComponent<CharacterSkill>().skillNameInputField.text;

                    string skillAbility = "";
                    skillAbility = child.GetComponent<CharacterSkill>().skillAbilityDropdown.options[child.GetComponent<CharacterSkill>().skillAbilityDropdown.value].text;

                    CharacterProperties.Skill skill = new CharacterProperties.Skill(skillAbility, skillModifier, skillName);
                    _skills.Add(skill);
                }
            }
        }

        void loadSkills()
        {
            foreach (Transform child in skillContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            // A null list leaves the container with only its untagged children.
            if (_skills == null)
            {
                return;
            }

            for (int i = 0; i < _skills.Count; i++)
            {
                GameObject skill = Instantiate(skillPrefab);
                skill.transform.SetParent(skillContainer, false);
                skill.GetComponent<CharacterSkill>().loadSkill(_skills[i]);
            }

            addSkillButton.SetAsLastSibling();
        }

        public void onTapAddSpellLevel()
        {
            // Same sequence as onTapAddAbility, for a spell level group.
            GameObject spellLevelGroupProperty = Instantiate(spellLevelGroupPrefab);
            spellLevelGroupProperty.transform.SetParent(spellLevelsContainer, false);
            addSpellLevelButton.SetAsLastSibling();

            modifiedCategory = "spell";
            saveCharacterPropertiesOnEdit();

            StartCoroutine(refreshLayout());
        }

        void saveSpells()
        {
            if (_spellLevels != null)
            {
                _spellLevels.Clear();
            }
            else
            {
                _spellLevels = new List<CharacterProperties.SpellLevel>();
            }

            // Each tagged level group becomes one SpellLevel holding its own spell list, built
            // from the tagged rows in that group's spellsContainer. A group with no spell rows is
            // saved with an empty list.
            foreach (Transform child in spellLevelsContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    string spellLevelGroupName = child.GetComponent<CharacterSpellLevel>().levelGroupNameInputField.text;
                    List<CharacterProperties.Spell> spells = new List<CharacterProperties.Spell>();

                    foreach (Transform child2 in child.GetComponent<CharacterSpellLevel>().spellsContainer)
                    {
                        if (child2.tag == "CharacterProperty")
                        {
                            CharacterSpell spellProp = child2.GetComponent<CharacterSpell>();
                            string spellId = spellProp.spellId;
                            string spellName = spellProp.spellName.text;
                            string spellDescription = spellProp.spellDescription.text;
                            string saveName = spellProp.saveName;
                            string saveDiceType = spellProp.saveDiceType;
                            int saveDiceTypeModifier = spellProp.saveDiceTypeModifier;
                            string damageName = spellProp.damageName;
                            string damageDiceType = spellProp.damageDiceType;
                            int damageDiceTypeModifier = spellProp.damageDiceTypeModifier;

                            // Only the remaining counts are parsed from text, with 0 when
                            // unreadable. The other spell values come from fields on the row
                            // component.
                            int remainingLeft = 0;
                            int remainingMax = 0;
                            int.TryParse(spellProp.remainingLeft.text, out remainingLeft);
                            int.TryParse(spellProp.remainingMax.text, out remainingMax);

                            CharacterProperties.Spell spell = new CharacterProperties.Spell(spellId, spellName, spellDescription, saveName, saveDiceType,
                                                                                saveDiceTypeModifier, damageName, damageDiceType, damageDiceTypeModifier,
                                                                                remainingLeft, remainingMax);
                            spells.Add(spell);
                        }
                    }

                    CharacterProperties.SpellLevel spellLevelGroup = new CharacterProperties.SpellLevel(spellLevelGroupName, spells);
                    _spellLevels.Add(spellLevelGroup);
                }
            }
        }

        void loadSpells()
        {
            foreach (Transform child in spellLevelsContainer)
            {
                if (child.tag == "CharacterProperty")
                {
                    Destroy(child.gameObject);
                }
            }

            if (_spellLevels == null)
            {
                return;
            }

            for (int i = 0; i < _spellLevels.Count; i++)
            {
                GameObject spellLevel = Instantiate(spellLevelGroupPrefab);
                spellLevel.transform.SetParent(spellLevelsContainer, false);
                // Each group builds its own spell rows from the saved SpellLevel.
                spellLevel.GetComponent<CharacterSpellLevel>().loadSpellLevel(_spellLevels[i]);
            }

            addSpellLevelButton.SetAsLastSibling();
            // Spell layouts are refreshed once, after every group has been rebuilt.
            UIDndSpellsController.instance.refreshSpellLayouts();
        }

        public void deleteObject(GameObject obj)
        {
            // DestroyImmediate takes the row out of its container now, so the save that follows no
            // longer reads it. A deferred Destroy would leave the row in place and save it again.
            DestroyImmediate(obj);
            // CharacterAbility.onTapDelete sets modifiedCategory before calling, so this save
            // rebuilds that category without the deleted row.
            saveCharacterPropertiesOnEdit();
            StartCoroutine(refreshLayout());
        }
    }
}
