/*
 * Turns tarToRotate about the z axis so that it points toward the mouse while the handle is
 * dragged. Start registers only the Drag listener, so OnEndDrag is not wired here. When
 * isCustomImage is set, OnEndDrag pushes the image transforms out through CustomImage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TeltaBex;

[RequireComponent(typeof(EventTrigger))]
public class RotateUI : MonoBehaviour
{
    public bool isCustomImage;
    public CustomImage customImage;
    public RectTransform tarToRotate;
    public RectTransform tarToDrag;
    private void Start()
    {

        EventTrigger trigger = GetComponent<EventTrigger>();
        EventTrigger.Entry entryDrag = new EventTrigger.Entry();
        entryDrag.eventID = EventTriggerType.Drag;
        entryDrag.callback.AddListener((data) => { OnDrag((PointerEventData)data); });
        trigger.triggers.Add(entryDrag);
    }

    public void OnDrag(PointerEventData data)
    {
        Vector3 testmousepos = Input.mousePosition;
        testmousepos.z = 100;
        Vector2 wpos = (Vector2)UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(testmousepos);
        float angle = Mathf.Atan2(wpos.y - tarToRotate.position.y, wpos.x - tarToRotate.position.x);
        float deg = Mathf.Rad2Deg * angle;
        // Atan2 gives the pointer's angle from the target. Subtracting 45 degrees means a pointer
        // up and to the right of the target (45°) gives zero rotation.
        tarToRotate.rotation = Quaternion.Euler(0, 0, deg - 45);

    }

    public void OnEndDrag()
    {
        if (isCustomImage)
        {
            Debug.Log("Rot On End Drag");
            customImage.sendImageTransforms();
        }
    }
}
