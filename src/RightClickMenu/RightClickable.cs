/*
 * Marks an object as a right-click target; the menu controller keeps only raycast hits carrying it
 * and reads these flags to choose how Delete acts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RightClickMenu
{
    public class RightClickable : MonoBehaviour
    {
        public bool isInventory = false;
        public bool isMoreBackground = false;
        public bool isMoreItem = false;
        public bool isMoreMap = false;
        public bool is2DCreature = false;
        public bool isCustomImagePanel = false;
        public bool isCustomImage = false;
    }
}
