/*
 * Binds one saving-throw row's inputs to a SavingThrow value and forwards roll, edit and delete
 * taps to the shared dice and character controllers under the "savingThrow" category. The id lives
 * only on the component, since the inputs show just modifier and name.
 */
using TMPro;
using UnityEngine;

namespace TeltaBex
{
	public class CharacterSavingThrow : MonoBehaviour
	{
		public TMP_InputField savingThrowModifierInputField, savingThrowNameInputField;
		public string savingThrowId = "";

		public void loadSavingThrow(CharacterProperties.SavingThrow savingThrow)
		{
			savingThrowId = savingThrow.SavingThrowId;
			// The format "+0;-#" signs both ways: 3 shows "+3", 0 shows "+0", -2 shows "-2".
			savingThrowModifierInputField.text = savingThrow.SavingThrowModifier.ToString("+0;-#");
			savingThrowNameInputField.text = savingThrow.SavingThrowName;
		}

		public void onTapRollSavingThrow()
		{
			// The roll reads the field's current text, sign included, not the loaded integer.
			UIDndDiceController.instance.setModifier(savingThrowModifierInputField.text);
			UIDndDiceController.instance.onTapRollForSavingThrow(savingThrowNameInputField.text);
		}

		public void onEndEdit()
		{
			CharacterController.instance.modifiedCategory = "savingThrow";
			CharacterController.instance.saveCharacterPropertiesOnEdit();
		}

		public void onTapDelete()
		{
			CharacterController.instance.modifiedCategory = "savingThrow";
			CharacterController.instance.deleteObject(this.gameObject);
		}
	}
}
