/*
 * Holds the data for one catalogue item (armor, spell, weapon, ring, wand or misc), with text
 * fields, armor numbers and a property list. Items are filled through addInfo, which also starts a
 * fresh property list, and they sort by name through CompareTo. Two of the MonoBehaviour classes
 * declared beside it are empty, and APICalls declares only a static instance field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System;
using TeltaBex;
using UnityEngine.EventSystems;
using MapController = TeltaBex.MapController;
using MEC;

namespace APIItems
{
    public class APICalls : MonoBehaviour
    {
        public static APICalls instance;
    }

    public class leftClickable : MonoBehaviour
    {
    }

    public class LoadMore : MonoBehaviour { }

    /// <summary>
    /// Serializable lets Unity and .NET serializers store the public fields below.
    /// </summary>
    [Serializable]
    public class ItemInfo : IComparable<ItemInfo>
    {
        /// <summary>
        /// These armor values stay 0 or false unless they are set directly, because addInfo never
        /// touches them.
        /// </summary>
        public int armorBase = 0;
        public bool armorDexBonus = false;
        public int armorMaxBonus = 0;
        public itemType type;
        /// <summary>
        /// Null until addInfo runs, so addInfo must be called before getProperties.
        /// </summary>
        public List<string> properties;
        public enum itemType
        {
            Armor,
            Spell,
            Weapon,
            Ring,
            Wand,
            Misc
        }

        /// <summary>
        /// Replaces properties with a new empty list, which drops any earlier entries. The other
        /// text fields keep whatever values they already held.
        /// </summary>
        public void addInfo(string itemName, string itemIndexString, string itemURL, itemType type)
        {
            this.itemName = itemName;
            indexString = itemIndexString;
            this.itemURL = itemURL;
            this.type = type;
            properties = new List<string>();
        }

        public int CompareTo(ItemInfo other)
        {
            // Uses culture-sensitive string comparison on itemName, so sorting a list of items
            // puts them in name order.
            return itemName.CompareTo(other.itemName);
        }

        public string getProperties()
        {
            // Adds a space after every entry, trailing one included. For example,
            // ["light","finesse"] gives "light finesse ", and an empty list gives "".
            string p = "";
            for (int i = 0; i < properties.Count; i++)
            {
                p += properties[i] + " ";
            }
            return p;
        }

        public itemType getType()
        {
            return type;
        }

        public string getURL()
        {
            return itemURL;
        }
        public string indexString = string.Empty;
        public string itemName = string.Empty;
        public string description = string.Empty;
        public string duration = string.Empty;
        public string cost = string.Empty;
        public string unit = string.Empty;
        public string damage = string.Empty;
        public string damageType = string.Empty;
        public string weaponRange = string.Empty;
        public string castingTime = string.Empty;
        public string damageDice = string.Empty;
        public string weight = string.Empty;
        public string itemURL = string.Empty;
    }
}
