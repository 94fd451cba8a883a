/*
 * Shows one miscellaneous item as editable name and quantity fields, and asks the controller to
 * save when a field loses focus.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class CharacterInventoryMisc : MonoBehaviour
    {
        public TMP_InputField inventoryMiscNameInputField;
        public TMP_InputField inventoryMiscQuantityInputField;

        public void loadInventory(CharacterProperties.InventoryMisc inventoryMisc)
        {
            inventoryMiscNameInputField.text = inventoryMisc.MiscName;
            inventoryMiscQuantityInputField.text = inventoryMisc.MiscQuantity.ToString();
        }

        public void onDeselect()
        {
            // Set before saving, so only the misc list is rebuilt from its rows.
            CharacterController.instance.modifiedCategory = "inventoryMisc";
            CharacterController.instance.saveCharacterPropertiesOnEdit();
        }
    }
}
