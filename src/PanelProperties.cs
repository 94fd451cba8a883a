/*
 * Holds the data one scroll view panel shows, for either an inventory item or a spell, along with
 * the description text for its popup. The two add methods fill the shared name, description and
 * type fields, and only the spell path sets the index and level. Panels sort alphabetically by
 * name through CompareTo.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// logic for setting content in prefabs when transferred to optimized scrollview
/// </summary>
public class PanelProperties : MonoBehaviour, System.IComparable<PanelProperties>
{
    public string itemName;
    public string itemIndex;
    public itemType type;
    public enum itemType
    {
        Armor,
        Potion,
        Ring,
        Wand,
        Weapon,
        Wondruous,
        Misc,
        Spell,
        TextDescription
    };

    //setup for Spells
    public string spellName;
    public int spellLevel;
    public string castingTime;
    public string rangeArea;
    public string components;
    public string duration;
    public string attackSave;

    //setup for description on popup
    public string description;

    /// <summary>
    /// Orders panels by itemName with the culture-aware string comparison, so "Dagger" sorts before
    /// "Longsword". This panel's itemName must be set, or the call throws.
    /// </summary>
    public int CompareTo(PanelProperties other)
    {
        return this.itemName.CompareTo(other.itemName);
    }

    public void addInventoryInfo(string itemNameIn, string itemDescriptionIn, itemType typeIn)
    {
        itemName = itemNameIn;
        description = itemDescriptionIn;
        type = typeIn;
    }

    /// <summary>
    /// Unlike addInventoryInfo, this also stores the index and level, so itemIndex keeps its old
    /// value on inventory panels.
    /// </summary>
    public void addSpellInfo(string spellTitle, string spellDescription, string spellIndex, int spellLevel, itemType typeIn)
    {
        itemName = spellTitle;
        description = spellDescription;
        itemIndex = spellIndex;
        this.spellLevel = spellLevel;
        type = typeIn;
    }
}
