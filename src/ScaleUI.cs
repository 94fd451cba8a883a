/*
 * Resizes tarToScale as a square while the dragPoint handle is dragged, and keeps imageSelector
 * 25% larger. Start registers BeginDrag and Drag listeners. OnBeginDrag stores the mouse offset
 * from the handle's local position. OnDrag turns the mouse x position into a width clamped between
 * the limits. Start does not register onEndDrag; when isCustomImage is set, it forwards the result
 * through CustomImage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TeltaBex;


[RequireComponent(typeof(EventTrigger))]
public class ScaleUI : MonoBehaviour
{
    public bool isCustomImage;
    public CustomImage customImage;
    public RectTransform dragPoint;
    public RectTransform tarToScale;
    public RectTransform imageSelector;
    Vector2 dragOffset;
    public bool limitMaxScale;
    public Vector2 scaleMinLimit = new Vector2(5, 5);
    public Vector2 scaleMaxLimit = new Vector2(50, 50);
    private void Start()
    {

        EventTrigger trigger = GetComponent<EventTrigger>();


        EventTrigger.Entry entryBegin = new EventTrigger.Entry();
        entryBegin.eventID = EventTriggerType.BeginDrag;
        entryBegin.callback.AddListener((data) => { OnBeginDrag((PointerEventData)data); });
        trigger.triggers.Add(entryBegin);

        EventTrigger.Entry entryDrag = new EventTrigger.Entry();
        entryDrag.eventID = EventTriggerType.Drag;
        entryDrag.callback.AddListener((data) => { OnDrag((PointerEventData)data); });
        trigger.triggers.Add(entryDrag);

    }

    public void OnBeginDrag(PointerEventData data)
    {
        dragOffset = new Vector2(Input.mousePosition.x - dragPoint.localPosition.x, Input.mousePosition.y - dragPoint.localPosition.y);
    }


    public void OnDrag(PointerEventData data)
    {
        Vector2 size = tarToScale.sizeDelta;
        // For example, mouse x 80 with an offset of 20 gives a width of (80 - 20) * 2 = 120.
        size.x = (Input.mousePosition.x - dragOffset.x) * 2;
        Vector2 maxscale = Vector2.zero;
        if (limitMaxScale)
            maxscale = scaleMaxLimit;
        else
            maxscale = new Vector2(float.PositiveInfinity, float.PositiveInfinity);

        size.x = Mathf.Clamp(size.x, scaleMinLimit.x, maxscale.x);

        // Height copies width, so scaleMinLimit.y and scaleMaxLimit.y are never used.
        size.y = size.x;
        tarToScale.sizeDelta = size;
        imageSelector.sizeDelta = new Vector2(size.x * 1.25f, size.y * 1.25f);
    }

    public void onEndDrag()
    {
        if (isCustomImage)
        {
            Debug.Log("Scale On End Drag");
            customImage.sendImageTransforms();
        }
    }
}
