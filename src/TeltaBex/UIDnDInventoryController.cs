/*
 * Manages a character sheet's inventory lists. Armor, magical items and weapons share one add/edit
 * window, while misc entries are added straight from their own prefab. onTapAddInventory opens the
 * window for a new entry, and onTapDone either writes the fields into activeInventory or creates a
 * new entry and parents it by inventoryTypeActive. isEdit is only ever set false here, so editing
 * needs a caller to set it true, assign activeInventory and fill the fields with
 * setInventoryInputFields first. Every add, edit or delete sets CharacterController's
 * modifiedCategory, calls saveCharacterPropertiesOnEdit, and then rebuilds the layouts one frame
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex {
  public class UIDndInventoryController : MonoBehaviour {

    //-----------------------------------
    // Singleton
    //-----------------------------------
    public static UIDndInventoryController instance;

    /// <summary>
    /// Outer container that refreshLayouts rebuilds last, after the type containers, so its size is
    /// measured from their updated sizes.
    /// </summary>
    public Transform inventoryContainer;

    [Header("Containers")]
    public Transform armorContainer;
    public Transform magicalItemContainer;
    public Transform weaponContainer;
    [Header("Add Buttons")]
    public Transform addArmorButton;
    public Transform addMagicalItemButton;
    public Transform addWeaponButton;

    public GameObject addInventoryWindow;
    /// <summary>
    /// Entry being edited: onTapDone writes into it when isEdit is true, and onTapDelete looks for
    /// a child with its inventoryId.
    /// </summary>
    [HideInInspector]
    public GameObject activeInventory;

    // prefabs
    public GameObject inventoryPrefab;

    [Header("Misc")]
    public Transform addInventoryMiscButton;
    public GameObject inventoryMiscPrefab;
    public Transform inventoryMiscContainer;

    // input fields
    public TextMeshProUGUI inventoryTypeText;
    public TMP_Dropdown inventoryPropertyDropdown;
    public TMP_InputField inventoryNameInputField;
    public TMP_Dropdown hitAbilityDropdown;
    public TMP_InputField hitModifierInputField;
    public TMP_Dropdown damageDiceTypeDropdown;
    public TMP_InputField damageModifierInputField;

    // for onTapDone refereing to whether text is newly created or existing text is being edited
    public bool isEdit;
    /// <summary>
    /// Chooses the parent container in setInventoryParent and is stored as the entry's
    /// inventoryType; a value other than armor, magicalItem or weapon leaves a new entry without a
    /// parent.
    /// </summary>
    public string inventoryTypeActive;

    void Start () {
      instance = this;
    }

    // user clicks on + button
    public void onTapAddInventory(string inventoryType) {
      // Clearing isEdit makes onTapDone create a new entry instead of overwriting activeInventory.
      isEdit = false;
      inventoryTypeActive = inventoryType;
      inventoryTypeText.text = inventoryType;
      showInventoryWindow(true);
    }

    // inventory misc's add button
    public void onTapAddInventoryMisc() {
      GameObject inventory = Instantiate(inventoryMiscPrefab) as GameObject;
      inventory.transform.SetParent(inventoryMiscContainer, false);
      // SetParent appends the new entry as the last child, so the add button is moved back to the
      // end of the list.
      addInventoryMiscButton.transform.SetAsLastSibling();

      // persist
      CharacterController.instance.modifiedCategory = "inventoryMisc";
      CharacterController.instance.saveCharacterPropertiesOnEdit();

      StartCoroutine (refreshLayouts());
    }

    public void setInventoryInputFields(CharacterInventory inventory) {
      inventoryTypeText.text = inventory.inventoryType;
      // Dropdowns are selected by matching the stored string against option text; FindIndex
      // returns -1 when no option matches.
      inventoryPropertyDropdown.value = inventoryPropertyDropdown.options.FindIndex(option => option.text == inventory.inventoryProperty);
      inventoryNameInputField.text = inventory.inventoryName.text;
      hitAbilityDropdown.value = hitAbilityDropdown.options.FindIndex(option => option.text == inventory.hitAbility);
      // Modifiers are shown as text here and parsed back with TryParse in setInventoryProperties.
      hitModifierInputField.text =  inventory.hitModifier.ToString();
      damageDiceTypeDropdown.value = damageDiceTypeDropdown.options.FindIndex(option => option.text == inventory.damageDiceType);
      damageModifierInputField.text = inventory.damageModifier.ToString();
    }

    private void resetInputFields() {
      // Index 0 is each dropdown's first option, and the modifiers reset to "0" so they parse back
      // to 0.
      inventoryPropertyDropdown.value = 0;
      inventoryNameInputField.text = "";
      hitAbilityDropdown.value = 0;
      hitModifierInputField.text = "0";
      damageDiceTypeDropdown.value = 0;
      damageModifierInputField.text = "0";
    }

    public void onTapDone() {
      if (isEdit) {
        setInventoryProperties(activeInventory);
      } else { // create new
        GameObject inventory = Instantiate(inventoryPrefab) as GameObject;
        setInventoryProperties(inventory);
        // Only new entries are parented; an edited entry stays in the container it already has.
        setInventoryParent(inventory.transform);
      }

      isEdit = false;
      showInventoryWindow(false);

      // add buttons have to go in the back
      addArmorButton.SetAsLastSibling();
      addMagicalItemButton.SetAsLastSibling();
      addWeaponButton.SetAsLastSibling();

      // persist
      CharacterController.instance.modifiedCategory = "inventory";
      CharacterController.instance.saveCharacterPropertiesOnEdit();
      StartCoroutine (refreshLayouts());
    }

    public void refreshInventoryLayouts() {
      StartCoroutine (refreshLayouts());
    }

    /// <summary>
    /// Waits for the end of the frame so new children, parent changes and destroys are applied,
    /// then rebuilds the inner containers before the outer inventoryContainer.
    /// </summary>
    IEnumerator refreshLayouts() {
      yield return new WaitForEndOfFrame();
      LayoutRebuilder.ForceRebuildLayoutImmediate(armorContainer.GetComponent<RectTransform>());  
      LayoutRebuilder.ForceRebuildLayoutImmediate(magicalItemContainer.GetComponent<RectTransform>());  
      LayoutRebuilder.ForceRebuildLayoutImmediate(weaponContainer.GetComponent<RectTransform>());  
      LayoutRebuilder.ForceRebuildLayoutImmediate(inventoryMiscContainer.GetComponent<RectTransform>());  
      LayoutRebuilder.ForceRebuildLayoutImmediate(inventoryContainer.GetComponent<RectTransform>());  
    }

    private void setInventoryParent(Transform inventory) {
      switch (inventoryTypeActive) {
        case "armor":
          inventory.SetParent(armorContainer, false);
          break;
        case "magicalItem":
          inventory.SetParent(magicalItemContainer, false);
          break;
        case "weapon":
          inventory.SetParent(weaponContainer, false);
          break;
      }
    }

    private void setInventoryProperties(GameObject inventory) {
      int hitModifier = 0;
      int damageModifier = 0;
      // TryParse sets the out value to 0 when the text isn't an integer, so "+3" gives 3 and ""
      // gives 0.
      int.TryParse(hitModifierInputField.text, out hitModifier);
      int.TryParse(damageModifierInputField.text, out damageModifier);

      CharacterInventory inventoryComponent = inventory.GetComponent<CharacterInventory>();
      
      // set inventory component
      inventoryComponent.inventoryName.text = inventoryNameInputField.text;
      inventoryComponent.hitAbilityText.text = hitAbilityDropdown.options[hitAbilityDropdown.value].text;
      inventoryComponent.hitModifierText.text = hitModifierInputField.text;
      inventoryComponent.damageDiceTypeText.text = damageDiceTypeDropdown.options[damageDiceTypeDropdown.value].text;
      inventoryComponent.damageModifierText.text = damageModifierInputField.text;

      // A new id is generated on every call, whether the entry is new or being edited.
      inventoryComponent.inventoryId = CharacterController.instance.generateRandomID();
      inventoryComponent.inventoryType = inventoryTypeActive;
      inventoryComponent.inventoryProperty = inventoryPropertyDropdown.options[inventoryPropertyDropdown.value].text;
      inventoryComponent.hitAbility = hitAbilityDropdown.options[hitAbilityDropdown.value].text;
      inventoryComponent.hitModifier = hitModifier;
      inventoryComponent.damageDiceType = damageDiceTypeDropdown.options[damageDiceTypeDropdown.value].text;
      inventoryComponent.damageModifier = damageModifier;
    }

    // user clicks on delete on inventoy window upon edit
    public void onTapDelete() {
      // Hiding the window also resets the input fields.
      showInventoryWindow(false);
      // Containers are searched in order: armor, magical items, weapons. The first child tagged
      // CharacterProperty with a matching id is deleted and the method returns, so the refresh at
      // the end runs only when nothing matched; deleteInventory does its own refresh.
      foreach (Transform childObj in armorContainer) {
        if (childObj.tag == "CharacterProperty") {
          if (childObj.GetComponent<CharacterInventory>().inventoryId == activeInventory.GetComponent<CharacterInventory>().inventoryId) {
            deleteInventory(childObj.gameObject);
            return;
          }
        }
      }
      foreach (Transform childObj in magicalItemContainer) {
        if (childObj.tag == "CharacterProperty") {
          if (childObj.GetComponent<CharacterInventory>().inventoryId == activeInventory.GetComponent<CharacterInventory>().inventoryId) {
            deleteInventory(childObj.gameObject);
            return;
          }
        }
      }
      foreach (Transform childObj in weaponContainer) {
        if (childObj.tag == "CharacterProperty") {
          if (childObj.GetComponent<CharacterInventory>().inventoryId == activeInventory.GetComponent<CharacterInventory>().inventoryId) {
            deleteInventory(childObj.gameObject);
            return;
          }
        }
      }

      StartCoroutine (refreshLayouts());
    }

    private void deleteInventory(GameObject obj) {
      // DestroyImmediate removes the object now rather than at the end of the frame, so it is
      // already gone when the save below is called.
      DestroyImmediate(obj);

      // persist
      CharacterController.instance.modifiedCategory = "inventory";
      CharacterController.instance.saveCharacterPropertiesOnEdit();

      StartCoroutine (refreshLayouts());
    }

    public void showInventoryWindow(bool isShow) {
      addInventoryWindow.SetActive(isShow);

      // Each hide clears the inputs, so the next open starts blank unless setInventoryInputFields
      // fills them.
      if (!isShow) {
        resetInputFields();
      }
    }
  }
}
