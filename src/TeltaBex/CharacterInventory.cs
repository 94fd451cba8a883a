/*
 * Backs one inventory item row. loadInventory shows a saved item's name, hit ability, damage dice
 * and signed modifiers in labels, and keeps every value in public fields.
 * CharacterController.setInventoryProperty reads those fields and the name label back when saving.
 * onTapEdit hands this row to the inventory window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class CharacterInventory : MonoBehaviour
    {
        public TextMeshProUGUI inventoryName;
        public TextMeshProUGUI hitAbilityText;
        public TextMeshProUGUI hitModifierText;
        public TextMeshProUGUI damageDiceTypeText;
        public TextMeshProUGUI damageModifierText;

        // Data containers
        public string inventoryId;
        public string inventoryType;
        public string inventoryProperty;
        public string hitAbility;
        public int hitModifier;
        public string damageDiceType;
        public int damageModifier;

        /* 
         * Display the UI with inventory details from inventory properties
         */
        public void loadInventory(CharacterProperties.Inventory inventory)
        {
            inventoryName.text = inventory.InventoryName;
            hitAbilityText.text = inventory.HitAbility;
            // The "+0;-#" format gives "+2" for 2, "+0" for 0 and "-1" for -1.
            hitModifierText.text = inventory.HitModifier.ToString("+0;-#");
            damageDiceTypeText.text = inventory.DamageDiceType;
            damageModifierText.text = inventory.DamageModifier.ToString("+0;-#");

            // The stored fields keep the raw values beside the formatted labels, and saving reads
            // them rather than the labels.
            inventoryId = inventory.InventoryId;
            inventoryType = inventory.InventoryType;
            inventoryProperty = inventory.InventoryProperty;
            hitAbility = inventory.HitAbility;
            hitModifier = inventory.HitModifier;
            damageDiceType = inventory.DamageDiceType;
            damageModifier = inventory.DamageModifier;
        }

        /*
         * Open the inventory window for editing
         */
        public void onTapEdit()
        {
            // The controller is given the edit mode, this row and its type before the window
            // opens; the input fields are filled after it is shown.
            UIDndInventoryController.instance.isEdit = true;
            UIDndInventoryController.instance.activeInventory = gameObject;
            UIDndInventoryController.instance.inventoryTypeActive = inventoryType;
            UIDndInventoryController.instance.showInventoryWindow(true);
            UIDndInventoryController.instance.setInventoryInputFields(this);
        }
    }
}
