using TeltaBex;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace RightClickMenu
{
    /// <summary>
    /// Opens a ring menu where a RightClickable is right-clicked, then runs the chosen Delete or
    /// Copy on that object.
    /// </summary>
    public class UIScrollViewController : MonoBehaviour
    {
        public RingMenu mainMenuPrefab;
        public RingMenu ToolBarRingPrefab;
        protected RingMenu mainMenuInstance; //An instance of our spawned prefab

        [HideInInspector]
        public controllerMode currentMode; //The current mode we're in, can be Play or Menu

        //Define if our scroll view controller will run as a Play mode or Menu mode
        public enum controllerMode
        {
            Play, Menu
        }

        public Camera cam;
        public Canvas myCanvas;
        public RectTransform m_parent;

        Vector2 anchoredPos;

        [SerializeField]
        GameObject currentClickedOn;

        void Start()
        {
            //By default every scripts starts in play mode, but you could
            //easily change this to start in Menu mode instead
            setMode(controllerMode.Play);
        }

        void Update()
        {
            //If we are in play mode and we rightclick somewhere
            if (currentMode == controllerMode.Play && Input.GetMouseButtonDown(1))
            {
                if (isMouseOnWhat())
                {

                    //We change to menu mode
                    setMode(controllerMode.Menu);
                    // ScreenSpaceOverlay canvases need a null camera here. Instantiating at
                    // anchoredPos and then calling SetParent with false keeps those values as the
                    // menu's local position under the canvas.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parent, Input.mousePosition, (myCanvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : cam, out anchoredPos);
                    //Then we create an instance of the Ring Menu prefab we referenceted in the inspector at the position
                    //where we rightclicked
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        mainMenuInstance = Instantiate(ToolBarRingPrefab, anchoredPos, Quaternion.identity) as RingMenu;
                    }
                    else
                    {
                        mainMenuInstance = Instantiate(ToolBarRingPrefab, anchoredPos, Quaternion.identity) as RingMenu;
                    }

                    //And we make sure that, that prefab instance is child of our Canvas
                    mainMenuInstance.transform.SetParent(myCanvas.transform, false);
                    //We tell our ring menu to call our MenuClick function when the player clickes on a piece of cake
                    mainMenuInstance.callback = MenuClick;
                }
                else
                {
                    return;
                }
            }
        }

        private bool isMouseOnWhat()
        {
            //Set up the new Pointer Event
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            //Set the Pointer Event Position to that of the mouse position
            pointerEventData.position = Input.mousePosition;

            //Create a list of Raycast Results
            List<RaycastResult> results = new List<RaycastResult>();

            //Raycast using the Graphics Raycaster and mouse click position
            EventSystem.current.RaycastAll(pointerEventData, results);

            //Keep only the results that can be right clicked
            for (int i = 0; i < results.Count; i++)
            {
                // After a removal, stepping i back makes sure the element that shifted into slot i
                // is also checked.
                if(results[i].gameObject.GetComponent<RightClickable>() == null)
                {
                    results.RemoveAt(i);
                    i--;
                }
            }

            if (results.Count > 0)
            {
                Debug.Log(results[0].gameObject);
                // RaycastAll returns hits sorted front to back, so this is the top-most
                // right-clickable object. MenuClick acts on it.
                currentClickedOn = results[0].gameObject;
            }

            return results.Count > 0;
        }

        private bool isMouseOverUI()
        {
            //if mouse is over any ui element we return true else false
            return EventSystem.current.IsPointerOverGameObject();
        }

        //This function is called when the player clicks on a piece of cake
        void MenuClick(int choice)
        {
            if (currentClickedOn != null)
            {
                switch (choice)
                {
                    // Choice 0 deletes and 2 copies; any other value only closes the menu.
                    case 0: //Delete
                        Debug.Log("[UIScrollViewController] MenuClick");

                        // Flags are checked in this order and the first true one wins. Creature
                        // and image panels pass their first child to removeUserMedia.
                        if (currentClickedOn.GetComponent<RightClickable>().isMoreBackground)
                        {
                            UploadManager.instance.removeUserMedia("background", currentClickedOn.GetComponent<PanelSelection>().mediaId, currentClickedOn);
                        }
                        else if (currentClickedOn.GetComponent<RightClickable>().isMoreItem)
                        {
                            UploadManager.instance.removeUserMedia("item", currentClickedOn.GetComponent<PanelSelection>().mediaId, currentClickedOn);
                        }
                        else if (currentClickedOn.GetComponent<RightClickable>().isMoreMap)
                        {
                            UploadManager.instance.removeUserMedia("map", currentClickedOn.GetComponent<PanelSelection>().mediaId, currentClickedOn);
                        }
                        else if (currentClickedOn.GetComponent<RightClickable>().is2DCreature)
                        {
                            UploadManager.instance.removeUserMedia("creature", currentClickedOn.GetComponent<Creature2DPanel>().mediaId, currentClickedOn.transform.GetChild(0).gameObject);
                        }
                        else if (currentClickedOn.GetComponent<RightClickable>().isCustomImagePanel)
                        {
                            UploadManager.instance.removeUserMedia("image", currentClickedOn.GetComponent<CustomImagePanel>().mediaId, currentClickedOn.transform.GetChild(0).gameObject);
                        }
                        else if (currentClickedOn.GetComponent<RightClickable>().isCustomImage)
                        {
                            DndNetworkController.instance.sendEventDeleteImage(currentClickedOn.GetComponent<CustomImage>().mediaId);
                            Destroy(currentClickedOn);
                        }

                        // Destroy takes effect at the end of the frame, so currentClickedOn can
                        // still be matched in itemsToolbar just below.
                        Destroy(currentClickedOn);
                        ItemListController.Instance.itemsToolbar.Remove(ItemListController.Instance.itemsToolbar.Find(x => x == currentClickedOn));

                        UIDndCombatController.instance.checkCanDrag();
                        break;
                    case 2: //Copy
                        // The copy carries every component of the original, including
                        // DragAndDropItems.
                        GameObject copy = Instantiate(currentClickedOn.gameObject);
                        copy.transform.SetParent(currentClickedOn.transform.parent, false);
                        ItemListController.Instance.itemsToolbar.Add(copy);

                        // Places the copy directly after the original.
                        copy.transform.SetSiblingIndex(currentClickedOn.transform.GetSiblingIndex() + 1);

                        UIDndCombatController.instance.checkCanDrag();
                        break;
                    default:
                        break;
                }
            }

            //We change to play mode
            setMode(controllerMode.Play);
            //And we destroy the Pie Menu
            Destroy(mainMenuInstance.gameObject);
        }

        //This fucntion set the current mode to either Play or Menu
        public void setMode(controllerMode mode)
        {
            //We set the current mode we are in to the new mode
            currentMode = mode;
            //If we are in play mode and there is an instance of a Ring Menu spawned
            //then we destroy that instance
            if (mode != controllerMode.Menu)
            {
                // Leaving Menu mode closes any ring menu that is still open.
                if (mainMenuInstance != null)
                {
                    Destroy(mainMenuInstance.gameObject);
                }
            }
        }
    }
}
