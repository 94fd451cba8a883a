/*
 * Shows one spell, keeping its save and damage data in plain fields and its remaining uses in
 * editable inputs. loadSpell also records which spell-level object holds the spell. That lets
 * onTapEdit tell the spells controller both the spell and its level before opening the edit window
 * and filling it from this component.
 */
using TMPro;
using UnityEngine;

namespace TeltaBex
{
	public class CharacterSpell : MonoBehaviour
	{
		public TextMeshProUGUI spellName, spellDescription;
		public int saveDiceTypeModifier, damageDiceTypeModifier;
		public string saveName = "", saveDiceType = "", damageName = "", damageDiceType = "";
		public TMP_InputField remainingLeft, remainingMax;
		public string spellId = "";
		public GameObject spellLevelParent;

		public void loadSpell(CharacterProperties.Spell spell, GameObject spellLevelParentIn)
		{
			spellId = spell.SpellId;
			this.spellName.text = spell.SpellName;
			this.spellDescription.text = spell.SpellDescription;
			this.saveName = spell.SaveName;
			this.saveDiceType = spell.SaveDiceType;
			// SaveModifier and DamageModifier are stored under the ...DiceTypeModifier field
			// names.
			this.saveDiceTypeModifier = spell.SaveModifier;
			this.damageName = spell.DamageName;
			this.damageDiceType = spell.DamageDiceType;
			this.damageDiceTypeModifier = spell.DamageModifier;
			this.remainingLeft.text = spell.RemainingLeft.ToString();
			this.remainingMax.text = spell.RemainingMax.ToString();
			this.spellLevelParent = spellLevelParentIn;
		}

		public void onTapEdit()
		{
			// Edit mode and the active spell and level are set first, then the window opens and is
			// filled from this component.
			UIDndSpellsController.instance.isEdit = true;
			UIDndSpellsController.instance.activeSpell = this.gameObject;
			UIDndSpellsController.instance.activeSpellLevel = spellLevelParent;
			UIDndSpellsController.instance.showAddRemoveSpellWindow(true);
			UIDndSpellsController.instance.setSpellInputFields(this);
		}

		public void onEndEdit()
		{
			// Spell edits and deletes report the category "spell", the same one
			// CharacterSpellLevel uses.
			CharacterController.instance.modifiedCategory = "spell";
			CharacterController.instance.saveCharacterPropertiesOnEdit();
		}

		public void onTapDelete()
		{
			CharacterController.instance.modifiedCategory = "spell";
			CharacterController.instance.deleteObject(this.gameObject);
		}
	}
}
