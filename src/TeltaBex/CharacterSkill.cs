/*
 * Shows one skill as a signed modifier, a name and an ability dropdown, and rolls it through the
 * dice controller. Edits and deletes go to the character controller under the "skill" category,
 * and the delete button appears only while the pointer hovers.
 */
using TMPro;
using UnityEngine;

namespace TeltaBex
{
	public class CharacterSkill : MonoBehaviour
	{
		public TMP_InputField skillModifierInputField, skillNameInputField;
		public TMP_Dropdown skillAbilityDropdown;
		public GameObject deleteButton;

		public void loadSkill(CharacterProperties.Skill skill)
		{
			skillModifierInputField.text = skill.SkillModifier.ToString("+0;-#");
			skillNameInputField.text = skill.SkillName;
			// FindIndex returns the first option whose text equals SkillAbility, or -1 when none
			// matches.
			skillAbilityDropdown.value = skillAbilityDropdown.options.FindIndex((option) => { return option.text == skill.SkillAbility; });
		}

		public void onTapRollSkill()
		{
			UIDndDiceController.instance.setModifier(skillModifierInputField.text);
			UIDndDiceController.instance.onTapRollSkillDice(skillNameInputField.text);
		}

		public void onEndEdit()
		{
			CharacterController.instance.modifiedCategory = "skill";
			CharacterController.instance.saveCharacterPropertiesOnEdit();
		}

		public void onTapDelete()
		{
			// The delete button is hidden before the row is handed to deleteObject.
			deleteButton.SetActive(false);
			CharacterController.instance.modifiedCategory = "skill";
			CharacterController.instance.deleteObject(this.gameObject);
		}

		public void onHoverEnter()
		{
			deleteButton.SetActive(true);
		}

		public void onHoverExit()
		{
			deleteButton.SetActive(false);
		}
	}
}
