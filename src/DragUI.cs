/*
 * Makes a UI element follow the mouse while it is dragged, keeping the pointer's offset from the
 * element fixed as recorded when the drag begins.
 */
using UnityEngine;
using UnityEngine.EventSystems;



public class DragUI : EventTrigger
{
    RectTransform tar;
    Vector2 dragOffset;
    public override void OnBeginDrag(PointerEventData data)
    {
        tar = GetComponent<RectTransform>();
        dragOffset = new Vector2(Input.mousePosition.x - tar.position.x, Input.mousePosition.y - tar.position.y);



    }

    public override void OnDrag(PointerEventData data)
    {
        tar.position = new Vector2(Input.mousePosition.x - dragOffset.x, Input.mousePosition.y - dragOffset.y);

    }
}
