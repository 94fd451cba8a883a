/*
 * Drives the add/edit spell form and the confirmation for deleting a spell level on a character
 * sheet. setSpellInputFields fills the form from an existing CharacterSpell, and resetInputFields
 * clears it. onTapDone copies the form into either that spell or a new prefab instance placed
 * under activeSpellLevel. Callers must set activeSpellLevel, and activeSpell when editing or
 * deleting, before Done or Delete is tapped. Each completed change sets CharacterController's
 * modifiedCategory to "spell", saves, then rebuilds the affected layout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeltaBex {
  public class UIDndSpellsController : MonoBehaviour {
    #region PUBLIC_VARS
    /// <summary>
    /// Assigned in Start, so it is null for any caller that runs before this component's Start.
    /// </summary>
    public static UIDndSpellsController instance;
    public GameObject deleteSpellLevelWarning;
    public Transform spellLevelContainer;
    public GameObject addRemoveSpellWindow;
    [HideInInspector]
    public GameObject activeSpellLevel;
    [HideInInspector]
    public GameObject activeSpell;
    public GameObject spellPrefab;
    public TextMeshProUGUI levelNameText;
    public TMP_InputField spellNameInputField;
    public TMP_InputField spellDescriptionInputField;
    public TMP_InputField saveNameInputField;
    public TMP_Dropdown saveDiceTypeDropdown;
    public TMP_InputField saveModifierInputField;
    public TMP_InputField damageNameInputField;
    public TMP_Dropdown damageDiceTypeDropdown;
    public TMP_InputField damageModifierInputField;
    public TMP_InputField remainingLeftInputField;
    public TMP_InputField remainingMaxInputField;
    /// <summary>
    /// Picks the branch in onTapDone: true updates activeSpell in place, false creates a new spell.
    /// onTapDone clears it again.
    /// </summary>
    public bool isEdit;
    #endregion

    #region PRIVATE_VARS
    /// <summary>
    /// Level waiting for the delete warning to be confirmed; cleared whenever the warning is
    /// hidden.
    /// </summary>
    GameObject _currentSpellLevelSelection;
    #endregion

    #region UNITY_CALLBACKS

    // Use this for initialization
    void Start() {
      instance = this;
    }
    #endregion

    #region PUBLIC_METHODS
    public void refreshSpellLayouts() {
      StartCoroutine(refreshingLayouts());
    }

    /// <summary>
    /// Waits until the frame has finished before forcing the rebuild, so children added or
    /// destroyed this frame are included.
    /// </summary>
    private IEnumerator refreshingLayouts() {
      yield return new WaitForEndOfFrame();
      LayoutRebuilder.ForceRebuildLayoutImmediate(spellLevelContainer.GetComponent<RectTransform>());
    }

    /// <summary>
    /// The form must be read before showAddRemoveSpellWindow(false) runs at the end, because hiding
    /// the window clears every input field.
    /// </summary>
    public void onTapDone() {
      if (isEdit) {
        setSpellProperties(activeSpell);
        CharacterController.instance.modifiedCategory = "spell";
        CharacterController.instance.saveCharacterPropertiesOnEdit();
        activeSpellLevel.GetComponent<CharacterSpellLevel>().refreshLayout();
      } else {
        GameObject newSpell = Instantiate(spellPrefab);
        setSpellProperties(newSpell);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        newSpell.transform.SetParent(activeSpellLevel.GetComponent<CharacterSpellLevel>().spellsContainer, false);
        // Moves the add button after the new spell so it stays the last entry in the list.
        activeSpellLevel.GetComponent<CharacterSpellLevel>().addSpellButton.SetAsLastSibling();
        CharacterController.instance.modifiedCategory = "spell";
        CharacterController.instance.saveCharacterPropertiesOnEdit();
        activeSpellLevel.GetComponent<CharacterSpellLevel>().refreshLayout();
      }
      isEdit = false;
      showAddRemoveSpellWindow(false);
    }

    /// <summary>
    /// Empty or non-numeric modifier text leaves TryParse's output at 0; for example, "abc" stores
    /// a modifier of 0.
    /// </summary>
    void setSpellProperties(GameObject spell) {
      int saveModifier;
      int damageModifier;
      int.TryParse(saveModifierInputField.text, out saveModifier);
      int.TryParse(damageModifierInputField.text, out damageModifier);
      CharacterSpell currentSpell = spell.GetComponent<CharacterSpell>();
      // A fresh ID is generated on every call, so an edited spell also gets a new spellId.
      currentSpell.spellId = CharacterController.instance.generateRandomID();
      currentSpell.spellName.text = spellNameInputField.text;
      currentSpell.spellDescription.text = spellDescriptionInputField.text;
      currentSpell.saveName = saveNameInputField.text;
      // Stores the selected option's display text rather than its index; setSpellInputFields
      // matches on that text.
      currentSpell.saveDiceType = saveDiceTypeDropdown.options[saveDiceTypeDropdown.value].text;
      currentSpell.saveDiceTypeModifier = saveModifier;
      currentSpell.damageName = damageNameInputField.text;
      currentSpell.damageDiceType = damageDiceTypeDropdown.options[damageDiceTypeDropdown.value].text;
      currentSpell.damageDiceTypeModifier = damageModifier;
      currentSpell.remainingLeft.text = remainingLeftInputField.text;
      currentSpell.remainingMax.text = remainingMaxInputField.text;
      if (activeSpellLevel != null) {
        currentSpell.spellLevelParent = activeSpellLevel;
      }
    }

    public void setSpellInputFields(CharacterSpell spell) {
      if (activeSpellLevel != null) {
        levelNameText.text = activeSpellLevel.GetComponent<CharacterSpellLevel>().levelGroupNameInputField.text;
      }
      spellNameInputField.text = spell.spellName.text;
      spellDescriptionInputField.text = spell.spellDescription.text;
      saveNameInputField.text = spell.saveName;
      // FindIndex returns -1 when no option text equals the stored dice type.
      saveDiceTypeDropdown.value = saveDiceTypeDropdown.options.FindIndex(x => x.text == spell.saveDiceType);
      saveModifierInputField.text = spell.saveDiceTypeModifier.ToString();
      damageNameInputField.text = spell.damageName;
      damageDiceTypeDropdown.value = damageDiceTypeDropdown.options.FindIndex(x => x.text == spell.damageDiceType);
      damageModifierInputField.text = spell.damageDiceTypeModifier.ToString();
      remainingLeftInputField.text = spell.remainingLeft.text.ToString();
      remainingMaxInputField.text = spell.remainingMax.text.ToString();
    }

    /// <summary>
    /// Both dropdowns go back to their first option.
    /// </summary>
    public void resetInputFields() {
      levelNameText.text = "";
      spellNameInputField.text = "";
      spellDescriptionInputField.text = "";
      saveNameInputField.text = "";
      saveDiceTypeDropdown.value = 0;
      saveModifierInputField.text = "";
      damageNameInputField.text = "";
      damageDiceTypeDropdown.value = 0;
      damageModifierInputField.text = "";
      remainingLeftInputField.text = "";
      remainingMaxInputField.text = "";
    }

    /// <summary>
    /// Hiding the window first resets the form, but activeSpell is still used for the match below.
    /// </summary>
    public void onTapDelete() {
      showAddRemoveSpellWindow(false);
      foreach (Transform child in activeSpellLevel.GetComponent<CharacterSpellLevel>().spellsContainer) {
        // Only children tagged CharacterProperty are compared, which skips the add button and
        // other non-spell children in the container.
        if (child.tag == "CharacterProperty" && (child.GetComponent<CharacterSpell>().spellId == activeSpell.GetComponent<CharacterSpell>().spellId)) {
          // Destroys the child at once rather than at the end of the frame; the method returns
          // right after, so iteration stops at the first ID match.
          DestroyImmediate(child.gameObject);
          CharacterController.instance.modifiedCategory = "spell";
          CharacterController.instance.saveCharacterPropertiesOnEdit();
          if (activeSpellLevel != null) {
            activeSpellLevel.GetComponent<CharacterSpellLevel>().refreshLayout();
          }
          return;
        }
      }
    }

    public void showAddRemoveSpellWindow(bool isShow) {
      addRemoveSpellWindow.SetActive(isShow);
      if (!isShow) {
        resetInputFields();
      }
    }

    public void setLevelText(string levelInput) {
      levelNameText.text = levelInput;
    }

    /// <summary>
    /// Only records the level and opens the warning; nothing is deleted until
    /// onTapConfirmDeleteSpellLevel.
    /// </summary>
    public void onTapDeleteSpellLevel(GameObject currentSelection) {
      _currentSpellLevelSelection = currentSelection;
      showDeleteSpellWarning(true);
    }

    public void showDeleteSpellWarning(bool isShow) {
      deleteSpellLevelWarning.SetActive(isShow);
      if (!isShow) {
        _currentSpellLevelSelection = null;
      }
    }

    public void onTapConfirmDeleteSpellLevel() {
      StartCoroutine(deletingSpellLevel());
    }

    /// <summary>
    /// Destroy is deferred, so waiting for the end of the frame lets the level leave the hierarchy
    /// before saving and rebuilding.
    /// </summary>
    private IEnumerator deletingSpellLevel() {
      Destroy(_currentSpellLevelSelection);
      yield return new WaitForEndOfFrame();
      showDeleteSpellWarning(false);
      _currentSpellLevelSelection = null;
      CharacterController.instance.modifiedCategory = "spell";
      CharacterController.instance.saveCharacterPropertiesOnEdit();
      refreshSpellLayouts();
    }
    #endregion

    #region PRIVATE_METHODS

    #endregion

    #region DELEGATE_CALLBACKS

    #endregion

    #region UI_CALLBACKS

    #endregion

  }
}
