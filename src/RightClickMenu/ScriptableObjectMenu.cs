/*
 * Two asset types made from the Create menu: a ring asset listing its element assets, and elements
 * that each hold a display name and icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RightClickMenu
{
    [CreateAssetMenu(fileName = "Ring", menuName = "RingMenu/Ring", order = 1)]
    public class ScrollView : ScriptableObject
    {
        public ScrollViewElement[] elements;
    }

    [CreateAssetMenu(fileName = "RingElement", menuName = "RingMenu/Element", order = 2)]
    public class ScrollViewElement : ScriptableObject
    {
        public string Name;
        public Sprite Icon;
    }
}
