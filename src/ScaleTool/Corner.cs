/*
 * Makes one of four draggable handles around a scalable map. Hovering marks the map controller as
 * scaling. Dragging moves this handle on the XZ plane at Y 0 and realigns the two neighbouring
 * handles, then CornerController.instance.Scale runs. The drag keeps the grab offset between
 * handle and cursor, so the handle does not jump to the cursor. KeepAspect instead snaps all four
 * handles to the target sprite's bounds when aspect lock is on.
 */
using UnityEngine;

namespace ScaleTool
{
    public class Corner : MonoBehaviour
    {
        /// <summary>
        /// Its isScaling flag is raised while the pointer is on the handle. The camera controller
        /// skips panning while MapController.instance reports scaling.
        /// </summary>
        public TeltaBex.MapController mapController;
        public CornerController cornerController;
        public CornerType cornerType;
        public Camera mapCamera;

        private Vector3 screenPoint;
        private Vector3 offset;
        
        void OnMouseOver()
        {
            mapController.isScaling = true;
        }

        void OnMouseExit()
        {
            // The delay lets the pointer slip off during a fast drag without dropping the flag. If
            // the button is still down after 0.1 s, isScaling stays set until a later exit.
            Invoke("exitMouse", 0.1f);
        }

        void exitMouse()
        {
            if (!Input.GetMouseButton(0))
            {
                mapController.isScaling = false;
            }
        }

        void OnMouseDown()
        {
            // Stores the handle's screen depth, so every drag point is projected back at the same
            // distance from the camera.
            screenPoint = mapCamera.WorldToScreenPoint(gameObject.transform.position);
            // Offset from the cursor's world point to the handle; it is added back on every drag
            // frame.
            offset = gameObject.transform.position - mapCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        }

        public enum CornerType
        {
            TopRight,
            BottomRight,
            BottomLeft,
            TopLeft
        }

        void OnMouseDrag()
        {
            Vector3 cursorPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);

            Vector3 cursorPosition = mapCamera.ScreenToWorldPoint(cursorPoint) + offset;

            MoveCorner(cursorPosition, cursorPoint);
        }

        public void MoveCorner(Vector3 cursorPosition, Vector3 cursorPoint)
        {
            // Each branch moves this handle in world space, then writes local coordinates of two
            // other handles from the dragged corner's local values. The diagonally opposite handle
            // is never moved.
            if (cornerType == CornerType.TopLeft)
            {
                // Y is forced to 0 so the handle stays on the ground plane whatever the camera
                // angle.
                transform.position = new Vector3(cursorPosition.x, 0, cursorPosition.z);

                cornerController.topRightCorner.transform.localPosition = new Vector3(cornerController.topLeftCorner.transform.localPosition.x, cornerController.topRightCorner.transform.localPosition.y, cornerController.topRightCorner.transform.localPosition.z); //Upper Two Corners's Y position to this.
                cornerController.bottomLeftCorner.transform.localPosition = new Vector3(cornerController.bottomLeftCorner.transform.localPosition.x, cornerController.topLeftCorner.transform.localPosition.y, cornerController.bottomLeftCorner.transform.localPosition.z); //Left Two Corners' X position to this.

            }
            else if (cornerType == CornerType.TopRight)
            {
                transform.position = new Vector3(cursorPosition.x, 0, cursorPosition.z);

                cornerController.topLeftCorner.transform.localPosition = new Vector3(cornerController.topRightCorner.transform.localPosition.x, cornerController.topLeftCorner.transform.localPosition.y, cornerController.topLeftCorner.transform.localPosition.z);
                cornerController.bottomRightCorner.transform.localPosition = new Vector3(cornerController.bottomRightCorner.transform.localPosition.x, cornerController.topRightCorner.transform.localPosition.y, cornerController.bottomRightCorner.transform.localPosition.z);
            }
            else if (cornerType == CornerType.BottomLeft)
            {
                transform.position = new Vector3(cursorPosition.x, 0, cursorPosition.z);

                cornerController.topLeftCorner.transform.localPosition = new Vector3(cornerController.topLeftCorner.transform.localPosition.x, cornerController.bottomLeftCorner.transform.localPosition.y, cornerController.topLeftCorner.transform.localPosition.z);
                cornerController.bottomRightCorner.transform.localPosition = new Vector3(cornerController.bottomLeftCorner.transform.localPosition.x, cornerController.bottomRightCorner.transform.localPosition.y, cornerController.bottomRightCorner.transform.localPosition.z);
            }
            else if (cornerType == CornerType.BottomRight)
            {
                transform.position = new Vector3(cursorPosition.x, 0, cursorPosition.z);

                cornerController.topRightCorner.transform.localPosition = new Vector3(cornerController.topRightCorner.transform.localPosition.x, cornerController.bottomRightCorner.transform.localPosition.y, cornerController.topRightCorner.transform.localPosition.z);
                cornerController.bottomLeftCorner.transform.localPosition = new Vector3(cornerController.bottomRightCorner.transform.localPosition.x, cornerController.bottomLeftCorner.transform.localPosition.y, cornerController.bottomLeftCorner.transform.localPosition.z);
            }

            // Scale is called on CornerController.instance rather than on the cornerController
            // field. It runs after every handle move, on each drag frame.
            CornerController.instance.Scale();
        }

        /// <summary>
        /// With KeepAspectRatio on, places the handles on the target sprite's bounds, centred on
        /// the target's position at Y 0. For example, a target at (2,0,3) with bounds 10 by 6 puts
        /// top-right at (7,0,6) and bottom-left at (-3,0,0). With it off, nothing moves.
        /// </summary>
        public void KeepAspect()
        {
            if (CornerController.instance.KeepAspectRatio)
            {
                // Width comes from bounds X and height from bounds Z, so the sprite lies flat on
                // the XZ plane. The target needs a SpriteRenderer.
                float mapWidth = CornerController.instance.target.GetComponent<SpriteRenderer>().bounds.size.x;
                float mapHeight = CornerController.instance.target.GetComponent<SpriteRenderer>().bounds.size.z;

                CornerController.instance.topRightCorner.transform.position = new Vector3(CornerController.instance.target.transform.position.x + mapWidth * 0.5f, 0, CornerController.instance.target.transform.position.z + mapHeight * 0.5f);
                CornerController.instance.bottomRightCorner.transform.position = new Vector3(CornerController.instance.target.transform.position.x + mapWidth * 0.5f, 0, CornerController.instance.target.transform.position.z - mapHeight * 0.5f);
                CornerController.instance.bottomLeftCorner.transform.position = new Vector3(CornerController.instance.target.transform.position.x - mapWidth * 0.5f, 0, CornerController.instance.target.transform.position.z - mapHeight * 0.5f);
                CornerController.instance.topLeftCorner.transform.position = new Vector3(CornerController.instance.target.transform.position.x - mapWidth * 0.5f, 0, CornerController.instance.target.transform.position.z + mapHeight * 0.5f);
            }
        }
    }
}
