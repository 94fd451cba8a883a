/*
 * Backs one ability row on a character sheet. It shows a saved ability and passes its modifier and
 * name to the dice roller. On an edit or delete it asks CharacterController to rebuild the whole
 * ability list from the rows and save it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class CharacterAbility : MonoBehaviour
    {
        public string abilityId = "";
        public TMP_InputField abilityModifierInputField;
        public TMP_InputField abilityNameInputField;

        public void loadAbility(CharacterProperties.Ability ability)
        {
            abilityId = ability.AbilityId;
            // The "+0;-#" format shows 2 as "+2", 0 as "+0" and -3 as "-3".
            abilityModifierInputField.text = ability.AbilityModifier.ToString("+0;-#");
            abilityNameInputField.text = ability.AbilityName;
        }

        public void onTapRollAbility()
        {
            // The modifier is set before the roll starts, so the roll uses it.
            UIDndDiceController.instance.setModifier(abilityModifierInputField.text);
            UIDndDiceController.instance.onTapRollForAbilityCheck(abilityNameInputField.text);
        }

        public void onEndEdit()
        {
            CharacterController.instance.modifiedCategory = "ability";
            CharacterController.instance.saveCharacterPropertiesOnEdit();
        }

        public void onTapDelete()
        {
            // Marked first so the save that deleteObject runs rebuilds the ability list without
            // this row.
            CharacterController.instance.modifiedCategory = "ability";
            CharacterController.instance.deleteObject(gameObject);
        }
    }
}
