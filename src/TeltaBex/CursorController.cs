/*
 * Swaps the system cursor to hoverMouseTexture on hover and back to the default on exit; hotSpot
 * is the texture point that clicks.
 */
using UnityEngine;

namespace TeltaBex {
    public class CursorController : MonoBehaviour {
        //ui infomation
        public Texture2D hoverMouseTexture;
        public CursorMode cursorMode;
        public Vector2 hotSpot = Vector2.zero;

        //show description
        public void onMouseHoverShowClick(){
            Cursor.SetCursor(hoverMouseTexture, hotSpot, cursorMode);
        }

        public void OnMouseExit(){
            Cursor.SetCursor(null, Vector2.zero, cursorMode);
        }

    }
}
