// Stand-in for FM's carousel view (the instruction cards): it keeps the current card index, one card per
// child of its object when it has any, and tells its listeners when the selection changes.
using System;
using UnityEngine;

namespace FM
{
    public class CarouselViewInstructions : MonoBehaviour
    {
        int current;
        event Action<int> itemSelected;

        public void AddOnItemSelectedListener(Action<int> listener) => itemSelected += listener;

        public int GetCurrentItem() => current;

        public void Next() => SelectIndex(current + 1, true);

        public void Previous() => SelectIndex(current - 1, true);

        // Listeners hear only a change, so a listener that selects the same card again does not loop.
        public void SelectIndex(int index, bool animate)
        {
            int last = transform.childCount - 1;
            if (last >= 0 && index > last) index = last;
            if (index < 0) index = 0;
            if (index == current) return;
            current = index;
            itemSelected?.Invoke(index);
        }
    }
}
