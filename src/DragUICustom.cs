/*
 * Moves a RectTransform with the mouse, using world-space points from the camera controller's
 * gameCamera, and can clamp it inside a parent rect. Start registers BeginDrag and Drag listeners
 * on the required EventTrigger. OnBeginDrag picks the target and parent, unless setTarget or
 * setParent keep the inspector values, and records the pointer offset. OnDrag keeps that offset
 * while it moves the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TeltaBex;

[RequireComponent(typeof(EventTrigger))]
public class DragUICustom : MonoBehaviour
{
    public bool parentClamp = false;
    public bool setParent = false;
    public bool setTarget = false;
    public bool setPriority = false;
    [SerializeField]
    public RectTransform tar;
    [SerializeField]
    public RectTransform parent;
    private Vector2 dragOffset;
    private Vector2 clampSize;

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
        if (!setTarget)
            tar = GetComponent<RectTransform>();
        if (!setParent)
            parent = (RectTransform)transform.parent.GetComponent<RectTransform>();

        if (setPriority)
            tar.transform.SetAsLastSibling();

        Vector3 testmousepos = Input.mousePosition;
        // ScreenToWorldPoint needs a distance from the camera. OnDrag uses the same 100, so the
        // offset recorded here stays consistent.
        testmousepos.z = 100;
        Vector2 wpos = (Vector2)UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(testmousepos);

        dragOffset = new Vector2(wpos.x - tar.position.x, wpos.y - tar.position.y);


    }

    public void OnDrag(PointerEventData data)
    {
        Vector3 mousepos = Input.mousePosition;
        mousepos.z = 100;
        Vector2 wpos1 = (Vector2)UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(mousepos);


        tar.position = new Vector2(wpos1.x - dragOffset.x, wpos1.y - dragOffset.y);
        // Setting position from a Vector2 puts world z at 0, so this line zeroes local z instead
        // and keeps the element flat in its parent.
        tar.localPosition = new Vector3(tar.localPosition.x, tar.localPosition.y, 0);

        if (parentClamp)
        {
            Vector3 pos = tar.localPosition;
            float difx = tar.sizeDelta.x / 2;
            float dify = tar.sizeDelta.y / 2;
            // The limit is half the parent size minus half the target size. For example, a parent
            // 400 wide and a target 100 wide limit local x to -150..150.
            clampSize.x = parent.sizeDelta.x / 2 - difx;
            clampSize.y = parent.sizeDelta.y / 2 - dify;


            pos.x = Mathf.Clamp(pos.x, -clampSize.x, clampSize.x);
            pos.y = Mathf.Clamp(pos.y, -clampSize.y, clampSize.y);

            tar.localPosition = pos;
        }
    }
}
