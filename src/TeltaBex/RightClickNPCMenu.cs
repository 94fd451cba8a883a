/*
 * Drives the right-click menu for an NPC: Edit and Delete hide the menu and then call the NPC
 * controller, and Update hides it whenever the left button is held outside its rectangle. Start
 * publishes the static instance, so it stays null until the menu has first been active. In
 * transparent-window mode the hit test uses uiCamera; otherwise it passes no camera.
 */
using UnityEngine;

namespace TeltaBex
{
    public class RightClickNPCMenu : MonoBehaviour
    {
        public static RightClickNPCMenu instance;

        public Camera uiCamera;

        void Start()
        {
            instance = this;
        }

        public void onTapEdit()
        {
            gameObject.SetActive(false);
            UIDndNPCController.instance.editNPC();
        }

        public void onTapDelete()
        {
            gameObject.SetActive(false);
            UIDndNPCController.instance.removeNPC();
        }

        void Update()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // GetMouseButton is true on every frame the button is held, not only on the press.
                if (Input.GetMouseButton(0) && gameObject.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, uiCamera))
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if (Input.GetMouseButton(0) && gameObject.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition))
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
