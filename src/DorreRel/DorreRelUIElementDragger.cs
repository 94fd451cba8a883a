/*
 * Makes a UI element follow the pointer while dragged, then passes the drag on to EventTrigger.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace DorreRel {

    public class DorreRelUIElementDragger : EventTrigger
    {
        public override void OnDrag(PointerEventData eventData)
        {
            transform.position = Input.mousePosition;
            base.OnDrag(eventData);
        }
    }
}
