/*
 * Manages one spell-level group: its name input, a container of CharacterSpell rows built from a
 * prefab, and taps that add, save edits or delete. Adding clears the spells controller's edit flag
 * and names this object as the active level, the counterpart of CharacterSpell.onTapEdit.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
	public class CharacterSpellLevel : MonoBehaviour
	{
		public GameObject spellPrefab;
		public Transform spellsContainer, addSpellButton;
		public TMP_InputField levelGroupNameInputField;


		public void onTapAddSpell()
		{
			UIDndSpellsController.instance.isEdit = false;
			UIDndSpellsController.instance.showAddRemoveSpellWindow(true);
			UIDndSpellsController.instance.activeSpellLevel = this.gameObject;
			UIDndSpellsController.instance.setLevelText(levelGroupNameInputField.text);
		}

		public void refreshLayout()
		{
			StartCoroutine(refreshingLayout());
		}

		/// <summary>
		/// Waits for the end of the frame, then rebuilds the spells container before this object,
		/// so the outer layout measures the inner one at its new size.
		/// </summary>
		private IEnumerator refreshingLayout()
		{
			yield return new WaitForEndOfFrame();
			LayoutRebuilder.ForceRebuildLayoutImmediate(spellsContainer.GetComponent<RectTransform>());
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.GetComponent<RectTransform>());
		}

		/// <summary>
		/// Appends one row per spell under spellsContainer and leaves rows already there in place.
		/// Each row is given this object as its parent level.
		/// </summary>
		public void loadSpellLevel(CharacterProperties.SpellLevel spellLevel)
		{
			levelGroupNameInputField.text = spellLevel.LevelGroupName;

			for (int i = 0; i < spellLevel.Spells.Count; i++)
			{
				GameObject spell;
				spell = Instantiate(spellPrefab);
				// Passing false keeps the prefab's local position and size values instead of
				// preserving its world position.
				spell.transform.SetParent(spellsContainer, false);
				spell.GetComponent<CharacterSpell>().loadSpell(spellLevel.Spells[i], this.gameObject);
			}
		}

		public void onEndEdit()
		{
			CharacterController.instance.modifiedCategory = "spell";
			CharacterController.instance.saveCharacterPropertiesOnEdit();
		}

		public void onTapDelete()
		{
			CharacterController.instance.modifiedCategory = "spell";
			CharacterController.instance.deleteObject(this.gameObject);
		}

		/// <summary>
		/// This path goes through the spells controller's onTapDeleteSpellLevel, whereas
		/// onTapDelete goes straight to deleteObject.
		/// </summary>
		public void onTapShowDeleteSpellLevelWarning()
		{
			Debug.Log("onTapShowDeleteSpellLevelWarning");
			UIDndSpellsController.instance.onTapDeleteSpellLevel(this.gameObject);
		}
	}
}
