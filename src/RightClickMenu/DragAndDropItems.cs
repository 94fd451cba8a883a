using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RightClickMenu
{
    /// <summary>
    /// Lets an item be dragged vertically only. On release, its local y picks a slot in rows 65
    /// units tall, and the item moves to that slot among its siblings.
    /// </summary>
    public class DragAndDropItems : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// True between drags, so the first OnDrag call of a drag knows to record the start
        /// position.
        /// </summary>
        bool pickedUp = true;

        //Old transform of the object
        Vector3 ogTransform;

        Vector3 newTransform;
        //Item position with the y-value of the Mouse/touch position
        Vector3 currentYValue;
        Vector3 tempValue;

        //Position we want to add the object into
        [SerializeField]
        int index;

        //Original index of the dragged object
        [SerializeField]
        int oldIndex;

        public Canvas cameraCanvas;

        bool _addItem = false;

        private void OnEnable()
        {
            // Makes sure the item is registered with ItemListController only once, even if it is
            // disabled and enabled again.
            if (_addItem) { return; }

            StartCoroutine(assignCamera());
        }

        private System.Collections.IEnumerator assignCamera()
        {
            // Waits until the end of the frame so ItemListController's Awake has already set
            // Instance and created a new itemsToolbar. An item added before that would be lost.
            yield return new WaitForEndOfFrame();
            ItemListController.Instance.addItem(gameObject);
            _addItem = true;
        }

        /// <summary>
        /// Called while we drag the item
        /// Saving the original position when the drag starts
        /// </summary>
        /// <param name="eventData"></param>
        public void OnDrag(PointerEventData eventData)
        {
            // The transparent window renders through a camera canvas, so screen points must be
            // converted to world space. Otherwise screen pixels are used directly as the position.
            if (TeltaBex.DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (pickedUp)
                {
                    // Recorded only on the first drag frame. OnEndDrag uses it to find the
                    // starting slot and to snap back.
                    ogTransform = gameObject.transform.localPosition;
                    pickedUp = false;
                }

                //Get the world position of the item
                currentYValue = transform.position;

                //Get the mouse/finger position in screen space
                Vector3 currentInput = Input.mousePosition;

                //Set the z-axis in screen space to the item plane distance relative to the camera.
                currentInput.z = cameraCanvas.planeDistance;

                //Convert screen space position to world space
                Vector3 currentWorldInput = cameraCanvas.worldCamera.ScreenToWorldPoint(currentInput);

                //Lock the y axis to the world y position
                currentYValue.y = currentWorldInput.y;
                // Only y follows the pointer; x and z keep the item's own values.
                transform.position = currentYValue;
            }
            else
            {
                if (pickedUp)
                {
                    pickedUp = false;
                    // Moved to the end of the children for the whole drag so it draws above its
                    // siblings. OnEndDrag relies on it being last.
                    transform.SetAsLastSibling();
                    ogTransform = gameObject.transform.localPosition;
                }

                //Getting item position
                currentYValue = transform.position;
                //Getting mouse/finger y-position
                currentYValue.y = Input.mousePosition.y;
                //Lock the item position to the same y-position as the mouse/finger position
                transform.position = currentYValue;
            }
        }

        /// <summary>
        /// Called when we released the item
        /// Chaning the item localPosition to match the y-value of where we have released it
        /// </summary>
        /// <param name="eventData"></param>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (TeltaBex.DndConfig.IS_TRANSPARENT_WINDOW)
            {
                newTransform = gameObject.transform.localPosition;

                //index is the position we want to put this into our array

                index = (int)(Mathf.Ceil((newTransform.y) / 65f * -1) - 1);
                oldIndex = (int)(Mathf.Ceil((ogTransform.y) / 65f * -1) - 1);

                #region New Swap

                //If we want to add this to the top
                if (index < 0)
                {
                    // Dropped above the top while already first, so only y is restored.
                    if (oldIndex == 0)
                    {
                        tempValue = transform.localPosition;
                        tempValue.y = ogTransform.y;
                        transform.localPosition = tempValue;
                    }
                    else
                    {
                        //Moving the value at the old index to the top
                        // The list move and the sibling index both treat itemsToolbar positions as
                        // the parent's child positions. The two must stay in the same order.
                        MoveToolbarItem(oldIndex, 0);

                        //Move object to that position in our Unity List
                        transform.SetSiblingIndex(0);
                    }
                }
                else if (index >= gameObject.transform.parent.childCount)
                {
                    // Past the last row; the bottom slot is childCount - 1.
                    if (oldIndex == gameObject.transform.parent.childCount - 1)
                    {
                        tempValue = transform.localPosition;
                        tempValue.y = ogTransform.y;
                        transform.localPosition = tempValue;
                    }
                    else
                    {
                        //Moving the value at the old index to the bottom
                        MoveToolbarItem(oldIndex, gameObject.transform.parent.childCount - 1);

                        //Move object to the bottom
                        transform.SetSiblingIndex(gameObject.transform.parent.childCount - 1);
                    }
                }
                //Next we want to check is where we are, if we are where we started
                //If we are return it to the original position
                //Else update the list
                else if (oldIndex == index)
                {
                    // Dropped back on its own slot. Only y is restored because the drag never
                    // changes x.
                    tempValue = transform.localPosition;
                    tempValue.y = ogTransform.y;
                    transform.localPosition = tempValue;
                }
                else
                {
                    Debug.Log("oldIndex: " + oldIndex + ", index: " + index);
                    MoveToolbarItem(oldIndex, index);

                    transform.SetSiblingIndex(index);
                }
                #endregion

                // Ready for the next drag to record a new start position.
                pickedUp = true;

            }
            else
            {
                // This branch only reorders siblings; neither itemsToolbar nor items is changed.
                newTransform = gameObject.transform.localPosition;

                //index is the position we want to put this into our array
                index = (int)(Mathf.Ceil((newTransform.y) / 65f * -1) - 1);
                oldIndex = (int)(Mathf.Ceil((ogTransform.y) / 65f * -1) - 1);

                //Next we want to check is where we are, if we are where we started
                //If we are return it to the original position
                //Else update the list
                if (oldIndex == index)
                {
                    if (index == gameObject.transform.parent.childCount - 1)
                    {
                        // The item is already last since the drag began, so SetAsLastSibling alone
                        // would not change the order. Moving it first and then last makes a real
                        // change.
                        transform.SetAsFirstSibling();
                        transform.SetAsLastSibling();
                    }
                    else
                    {
                        // Needed even when the slot is unchanged, because the drag moved the item
                        // to the end.
                        transform.SetSiblingIndex(index);
                    }
                }
                else if (index == gameObject.transform.parent.childCount - 1)
                {
                    transform.SetAsFirstSibling();
                    transform.SetAsLastSibling();
                }
                //Then we want to check that we don't be below 0
                //If we do set it to 0
                else if (index < 0)
                {
                    // Dropped above the top row.
                    transform.SetSiblingIndex(0);
                }
                else if (index >= gameObject.transform.parent.childCount)
                {
                    transform.SetAsFirstSibling();
                    transform.SetAsLastSibling();
                }
                else
                {
                    transform.SetSiblingIndex(index);
                }

                pickedUp = true;
            }
        }

        // Moves the entry at from to to, shifting the entries between, as SetSiblingIndex does.
        private void MoveToolbarItem(int from, int to)
        {
            GameObject movedItem = ItemListController.Instance.itemsToolbar[from];
            int step = from < to ? 1 : -1;
            for (int i = from; i != to; i += step)
            {
                ItemListController.Instance.itemsToolbar[i] = ItemListController.Instance.itemsToolbar[i + step];
            }
            ItemListController.Instance.itemsToolbar[to] = movedItem;
        }
    }
}
