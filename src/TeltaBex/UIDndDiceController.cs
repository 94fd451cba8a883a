using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Throws the physical dice of a roll, waits for all of them to settle, then totals their
    /// values with the roll's modifier, shows the result and sends it to the room. Also opens the
    /// right-click dice menu and shows a roll's dice above the local video.
    /// </summary>
    public class UIDndDiceController : MonoBehaviour
    {
        /// <summary>
        /// Set in Start. The dice reach it from their own Update and collision handlers, which only
        /// run after a roll has been started here.
        /// </summary>
        public static UIDndDiceController instance;

        [Header("Dice")]
        public GameObject d4Prefab;
        public GameObject d6Prefab;
        public GameObject d8Prefab;
        public GameObject d10Prefab;
        public GameObject d12Prefab;
        public GameObject d20Prefab;
        public Transform diceContainer;
        public Transform diceSpawnPoint;

        [Header("UI Dice")]
        public GameObject d4UIPrefab;
        public GameObject d6UIPrefab;
        public GameObject d8UIPrefab;
        public GameObject d10UIPrefab;
        public GameObject d12UIPrefab;
        public GameObject d20UIPrefab;

        [Header("Result")]
        public TextMeshProUGUI diceResultText;

        [Header("Right Click Menu")]
        public RightClickDiceMenu diceRightClickMenu;

        [Header("Audio")]
        public AudioSource diceAudioSource;
        public List<AudioClip> diceAudioClips = new List<AudioClip>();

        /// <summary>
        /// Set by the right-click menu just before it rolls. A roll reads both and clears them, so
        /// the next roll is a plain one unless the menu sets them again.
        /// </summary>
        [Space(10)]
        public bool isAdvantage;
        public bool isDisadvantage;

        /// <summary>
        /// Dice of one roll start this far apart, so two dice do not start inside each other.
        /// </summary>
        private const float DICE_SPACING = 1.5f;

        /// <summary>
        /// The top of the random spin a die is thrown with, in radians a second. A body turns no
        /// faster than 7 by default, so a larger spin would be cut to that.
        /// </summary>
        private const float MAX_DICE_SPIN = 7f;

        /// <summary>
        /// The dice above the local video stay this long. A d20 playing its 1 or 20 effect stays
        /// until the effect removes it.
        /// </summary>
        private const float UI_DICE_DURATION = 5f;

        private List<GameObject> _activeDices = new List<GameObject>();
        private List<KeyValuePair<string, int>> _diceResults = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// The roll is done when this comes back to 0. Each die subtracts itself once, when it
        /// settles.
        /// </summary>
        private int _dicesInMotion;

        private int _modifier;
        private bool _isModifierSet;

        private string _rollName = "";
        private bool _isInitRoll;
        private bool _isAdvantageRoll;
        private bool _isDisadvantageRoll;

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Takes the modifier as the sheet shows it, sign included: "+3" gives 3, "-1" gives -1 and
        /// text that does not parse gives 0. It counts for the next roll only.
        /// </summary>
        public void setModifier(string modifierIn)
        {
            int.TryParse(modifierIn, out _modifier);
            _isModifierSet = true;
        }

        /// <summary>
        /// The sheet's ability row sets the modifier first. A double click on an ability field
        /// does not, so the modifier of the sheet's ability row with that name is used instead.
        /// </summary>
        public void onTapRollForAbilityCheck(string ability)
        {
            var modifier = _isModifierSet ? _modifier : getAbilityModifier(ability);

            rollDices(getDiceType(CharacterController.instance.abilityDiceTypeDropdown), nameOrDefault(ability, "an ability") + " check", modifier, false);
        }

        public void onTapRollForSavingThrow(string savingThrow)
        {
            var modifier = _isModifierSet ? _modifier : 0;

            rollDices(getDiceType(CharacterController.instance.savingThrowDiceTypeDropdown), nameOrDefault(savingThrow, "a") + " saving throw", modifier, false);
        }

        public void onTapRollSkillDice(string skill)
        {
            var modifier = _isModifierSet ? _modifier : 0;

            rollDices(getDiceType(CharacterController.instance.skillDiceTypeDropdown), nameOrDefault(skill, "a skill") + " check", modifier, false);
        }

        /// <summary>
        /// The rolls below come from the right-click menu, which holds the modifiers that
        /// positionDiceRightClickMenu copied from the clicked button.
        /// </summary>
        public void rollD20()
        {
            rollDices("d20", "a d20", 0, false);
        }

        public void rollForAbilityCheck(string ability)
        {
            rollDices(getDiceType(CharacterController.instance.abilityDiceTypeDropdown), nameOrDefault(ability, "an ability") + " check", getAbilityModifier(ability), false);
        }

        /// <summary>
        /// An attack is a d20 plus the weapon's hit modifier.
        /// </summary>
        public void rollAttackDice(int attackModifier, string weapon)
        {
            rollDices("d20", nameOrDefault(weapon, "an") + " attack", attackModifier, false);
        }

        /// <summary>
        /// Initiative uses the sheet's initiative dice type and modifier. Its total is also sent
        /// on its own, for the game master's combat tracker.
        /// </summary>
        public void rollInitDice()
        {
            var initModifier = 0;
            int.TryParse(CharacterController.instance.initModifierInputField.text, out initModifier);

            rollDices(getDiceType(CharacterController.instance.initDiceTypeDropdown), "initiative", initModifier, true);
        }

        public void rollForSavingThrow(string savingThrow)
        {
            var saveModifier = 0;
            int.TryParse(diceRightClickMenu.saveModifier, out saveModifier);

            rollDices(getDiceType(CharacterController.instance.savingThrowDiceTypeDropdown), nameOrDefault(savingThrow, "a") + " saving throw", saveModifier, false);
        }

        public void rollSkillDice(string skill)
        {
            var skillModifier = 0;
            int.TryParse(diceRightClickMenu.skillModifier, out skillModifier);

            rollDices(getDiceType(CharacterController.instance.skillDiceTypeDropdown), nameOrDefault(skill, "a skill") + " check", skillModifier, false);
        }

        /// <summary>
        /// With advantage or disadvantage two dice are thrown and only the higher or the lower one
        /// counts. Both at once cancel out into a plain roll. Any dice of an earlier roll are
        /// cleared first, so their values cannot reach this roll.
        /// </summary>
        private void rollDices(string diceType, string rollName, int modifier, bool isInitRoll)
        {
            deleteDices();

            _isAdvantageRoll = isAdvantage && !isDisadvantage;
            _isDisadvantageRoll = isDisadvantage && !isAdvantage;
            isAdvantage = false;
            isDisadvantage = false;

            _rollName = rollName;
            _modifier = modifier;
            _isModifierSet = false;
            _isInitRoll = isInitRoll;

            var dicePrefab = getDicePrefab(diceType, false);

            if (dicePrefab == null)
            {
                Debug.Log("[UIDndDiceController] no dice for type " + diceType);
                _modifier = 0;
                return;
            }

            var numOfDices = _isAdvantageRoll || _isDisadvantageRoll ? 2 : 1;
            _dicesInMotion = numOfDices;

            for (var i = 0; i < numOfDices; i++)
            {
                spawnDice(dicePrefab, i, numOfDices);
            }
        }

        /// <summary>
        /// The die turns itself to a 180 degree yaw as it is enabled and is thrown along its
        /// forward axis 0.25 s later. Before that it is placed beside the others with a small
        /// random offset, turned at random about that axis, which keeps the direction of the
        /// throw, and given a random spin, so each throw lands on a different face.
        /// </summary>
        private void spawnDice(GameObject dicePrefab, int index, int numOfDices)
        {
            var diceClone = Instantiate(dicePrefab, diceContainer);

            var offset = (index - (numOfDices - 1) / 2f) * DICE_SPACING;
            diceClone.transform.position = diceSpawnPoint.position + new Vector3(offset + Random.Range(-0.25f, 0.25f), 0, Random.Range(-0.25f, 0.25f));
            diceClone.transform.Rotate(0, 0, Random.Range(0f, 360f), Space.Self);
            diceClone.GetComponent<Rigidbody>().AddTorque(Random.onUnitSphere * Random.Range(0f, MAX_DICE_SPIN), ForceMode.Impulse);

            _activeDices.Add(diceClone);
        }

        /// <summary>
        /// Called by each die once it has settled, before it subtracts itself from the dice in
        /// motion. Values arriving while no roll is waiting come from dice already being cleared.
        /// </summary>
        public void inputDiceInfo(string diceType, int diceValue)
        {
            if (_dicesInMotion <= 0)
            {
                return;
            }

            _diceResults.Add(new KeyValuePair<string, int>(diceType, diceValue));
        }

        public void subtractDicesInMotion()
        {
            if (_dicesInMotion <= 0)
            {
                return;
            }

            _dicesInMotion--;

            if (_dicesInMotion == 0)
            {
                showDiceResults();
            }
        }

        /// <summary>
        /// The dice total is the sum of the values, or with advantage the higher of the two and
        /// with disadvantage the lower; the modifier is added to that. For example 14 and 9 with
        /// advantage and +3 give 17, with disadvantage 12. The result is sent first and then shown
        /// in this client's own chat, as the network does not echo it back to the roller.
        /// </summary>
        private void showDiceResults()
        {
            var values = _diceResults.Select(diceResult => diceResult.Value).ToList();

            var diceTotal = 0;
            if (values.Count > 0)
            {
                if (_isAdvantageRoll)
                {
                    diceTotal = values.Max();
                }
                else if (_isDisadvantageRoll)
                {
                    diceTotal = values.Min();
                }
                else
                {
                    diceTotal = values.Sum();
                }
            }

            var total = diceTotal + _modifier;
            var diceResults = string.Join(",", _diceResults.Select(diceResult => diceResult.Key + ":" + diceResult.Value));
            var message = getDiceMessage(values, total);

            diceResultText.text = total.ToString();

            if (_isInitRoll)
            {
                DndNetworkController.instance.sendInitiative(message, total, diceResults);
            }
            else
            {
                DndNetworkController.instance.sendUserDiceMessage(message, diceResults);
            }

            UIDndMessageController.instance.generateUserDiceMessage(message);

            // Each die now either fades out or, when streaming, is brought in front of the camera
            // to show its face.
            foreach (var dice in _activeDices.ToArray())
            {
                if (dice != null)
                {
                    dice.GetComponent<Dice>().moveAndRotateToCamera();
                }
            }

            _diceResults.Clear();
            _modifier = 0;
            _isAdvantageRoll = false;
            _isDisadvantageRoll = false;
        }

        /// <summary>
        /// For example "Aria rolled Strength check with advantage: 17 (14, 9 +3)".
        /// </summary>
        private string getDiceMessage(List<int> values, int total)
        {
            var message = UIDndCharacterController.instance.characterName.Length > 0 ? UIDndCharacterController.instance.characterName + " rolled " : "Rolled ";
            message += _rollName;

            if (_isAdvantageRoll)
            {
                message += " with advantage";
            }
            else if (_isDisadvantageRoll)
            {
                message += " with disadvantage";
            }

            return message + ": " + total + " (" + string.Join(", ", values) + " " + _modifier.ToString("+0;-#") + ")";
        }

        /// <summary>
        /// Dice still rolling have not reported a value yet, so they are removed at once. Dice
        /// that have settled fade out as they do at the end of a roll; they leave the list here,
        /// and removeActiveDice finds nothing left to remove when they are gone.
        /// </summary>
        public void deleteDices()
        {
            foreach (var dice in _activeDices)
            {
                if (dice == null)
                {
                    continue;
                }

                if (dice.GetComponent<Rigidbody>().isKinematic)
                {
                    dice.GetComponent<Dice>().stopAllCoroutines();
                }
                else
                {
                    dice.GetComponent<Dice>().destroyDice();
                }
            }

            _activeDices.Clear();
            _diceResults.Clear();
            _dicesInMotion = 0;
        }

        public void removeActiveDice(GameObject dice)
        {
            _activeDices.Remove(dice);
        }

        /// <summary>
        /// Plays one of the dice sounds, picked at random, at the volume the die gives from its
        /// speed.
        /// </summary>
        public void playDiceAudio(float volume)
        {
            var diceAudioClip = diceAudioClips.Count > 0 ? diceAudioClips[Random.Range(0, diceAudioClips.Count)] : diceAudioSource.clip;

            if (diceAudioClip != null)
            {
                diceAudioSource.PlayOneShot(diceAudioClip, volume);
            }
        }

        /// <summary>
        /// Fills the right-click menu from the clicked dice button and opens it at the cursor. In
        /// transparent window mode the canvas is drawn by the UI camera, so the cursor is mapped
        /// through that camera.
        /// </summary>
        public void positionDiceRightClickMenu(Transform diceButton)
        {
            var rightClickDiceButton = diceButton.GetComponent<RightClickDiceButton>();

            diceRightClickMenu.currentObject = diceButton.gameObject;
            diceRightClickMenu.rollDiceType = "";

            if (rightClickDiceButton.isD20)
            {
                diceRightClickMenu.rollDiceType = "d20";
            }
            else if (rightClickDiceButton.isAbilityCheck)
            {
                diceRightClickMenu.rollDiceType = "abilityCheck";
                diceRightClickMenu.ability = rightClickDiceButton.ability;
            }
            else if (rightClickDiceButton.isAttack)
            {
                diceRightClickMenu.rollDiceType = "attack";
                // The hit text shows the modifier with its sign, for example "+5".
                int.TryParse(rightClickDiceButton.hitText.text, out diceRightClickMenu.attackModifier);
                diceRightClickMenu.attackWeapon = rightClickDiceButton.attackWeapon.text;
            }
            else if (rightClickDiceButton.isRollInit)
            {
                diceRightClickMenu.rollDiceType = "init";
            }
            else if (rightClickDiceButton.isSave)
            {
                diceRightClickMenu.rollDiceType = "save";
                diceRightClickMenu.saveAbility = rightClickDiceButton.saveAbility;
                diceRightClickMenu.saveModifier = rightClickDiceButton.savingThrowModifierText.text;
            }
            else if (rightClickDiceButton.isSkill)
            {
                diceRightClickMenu.rollDiceType = "skill";
                diceRightClickMenu.skill = rightClickDiceButton.skill;
                diceRightClickMenu.skillModifier = rightClickDiceButton.skillModifierText.text;
            }

            diceRightClickMenu.gameObject.SetActive(true);
            diceRightClickMenu.transform.SetAsLastSibling();

            var menuRectTransform = diceRightClickMenu.GetComponent<RectTransform>();

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                Vector3 menuPosition;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(menuRectTransform, Input.mousePosition, diceRightClickMenu.uiCamera, out menuPosition);
                menuRectTransform.position = menuPosition;
            }
            else
            {
                menuRectTransform.position = Input.mousePosition;
            }
        }

        /// <summary>
        /// Run when leaving a room: the dice, the shown result, the modifier and the advantage
        /// flags are all cleared, and the menu is closed.
        /// </summary>
        public void resetInputFields()
        {
            deleteDices();

            diceResultText.text = "";
            _modifier = 0;
            _isModifierSet = false;
            isAdvantage = false;
            isDisadvantage = false;

            diceRightClickMenu.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the dice of a roll above the local video. When streaming, the physical dice are
        /// already shown in front of the camera, so nothing is added here.
        /// </summary>
        public void generateDiceAnimOnLocalVideo(string diceResults)
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                return;
            }

            generateDicesAboveVideo(GreenScreenPlayerController.instance.localVideo.GetComponent<VideoProperty>().playerDiceContainer, diceResults);
        }

        /// <summary>
        /// Shows the dice of a roll in a video's dice container, each turned to its rolled face, in
        /// place of the previous roll's; they go after UI_DICE_DURATION seconds.
        /// </summary>
        public void generateDicesAboveVideo(Transform playerDiceContainer, string diceResults)
        {
            foreach (Transform child in playerDiceContainer)
            {
                var previousDice = child.GetComponent<Dice>();

                if (previousDice != null)
                {
                    previousDice.destroyDice();
                }
            }

            foreach (var diceResult in parseDiceResults(diceResults))
            {
                var uiDicePrefab = getDicePrefab(diceResult.Key, true);

                if (uiDicePrefab == null)
                {
                    continue;
                }

                var uiDice = Instantiate(uiDicePrefab, playerDiceContainer);
                uiDice.GetComponent<Dice>().rotateToNum(diceResult.Value.ToString());

                StartCoroutine(destroyingUIDice(uiDice));
            }
        }

        /// <summary>
        /// Reads the dice of a roll as it is sent to the room: "type:value" entries joined by
        /// commas, for example "d20:17,d6:3". Entries that do not parse are skipped, and an empty
        /// text gives no dice.
        /// </summary>
        public static List<KeyValuePair<string, int>> parseDiceResults(string diceResults)
        {
            var results = new List<KeyValuePair<string, int>>();

            if (string.IsNullOrEmpty(diceResults))
            {
                return results;
            }

            foreach (var entry in diceResults.Split(','))
            {
                var parts = entry.Split(':');
                var diceValue = 0;

                if (parts.Length == 2 && int.TryParse(parts[1], out diceValue))
                {
                    results.Add(new KeyValuePair<string, int>(parts[0].Trim(), diceValue));
                }
            }

            return results;
        }

        IEnumerator destroyingUIDice(GameObject uiDice)
        {
            yield return new WaitForSeconds(UI_DICE_DURATION);

            if (uiDice != null)
            {
                uiDice.GetComponent<Dice>().destroyDice();
            }
        }

        /// <summary>
        /// The dropdowns hold the dice types as option text, "d4" to "d20". An empty dropdown
        /// rolls a d20.
        /// </summary>
        private string getDiceType(TMP_Dropdown diceTypeDropdown)
        {
            if (diceTypeDropdown.options.Count == 0)
            {
                return "d20";
            }

            return diceTypeDropdown.options[diceTypeDropdown.value].text;
        }

        private GameObject getDicePrefab(string diceType, bool isUI)
        {
            switch (diceType)
            {
                case "d4":
                    return isUI ? d4UIPrefab : d4Prefab;
                case "d6":
                    return isUI ? d6UIPrefab : d6Prefab;
                case "d8":
                    return isUI ? d8UIPrefab : d8Prefab;
                case "d10":
                    return isUI ? d10UIPrefab : d10Prefab;
                case "d12":
                    return isUI ? d12UIPrefab : d12Prefab;
                case "d20":
                    return isUI ? d20UIPrefab : d20Prefab;
            }

            return null;
        }

        /// <summary>
        /// Reads the modifier of the sheet's ability row with this name, ignoring case. No such row
        /// gives 0.
        /// </summary>
        private int getAbilityModifier(string ability)
        {
            foreach (Transform child in CharacterController.instance.abilityContainer)
            {
                var characterAbility = child.GetComponent<CharacterAbility>();

                if (characterAbility != null && string.Equals(characterAbility.abilityNameInputField.text, ability, System.StringComparison.OrdinalIgnoreCase))
                {
                    var abilityModifier = 0;
                    int.TryParse(characterAbility.abilityModifierInputField.text, out abilityModifier);
                    return abilityModifier;
                }
            }

            return 0;
        }

        private string nameOrDefault(string name, string defaultName)
        {
            return string.IsNullOrEmpty(name) ? defaultName : name;
        }
    }
}
