using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// This class is used to handle right click instances on tokens in a game board.
    /// </summary>
    public class TokenRightClick : MonoBehaviour
    {
        /// <summary>
        /// When the mouse is over the collider of this game object, detect clicks.
        /// 
        /// If the mouse is right clicked:
        /// - If the player is not currently moving an object
        /// - If the player is not currently placing a creature object
        /// 
        /// Then call the method positionRightClickTokenMenu, and pass this game object's transform.
        /// </summary>
        private void OnMouseOver()
        {
            // GetMouseButtonDown is true only on the frame the button is pressed, so holding the
            // button does not reopen the menu.
            if (Input.GetMouseButtonDown(1))
            {
                // The menu opens only while nothing is being moved or placed, which keeps a right
                // click from interrupting those actions.
                if(!MapController.instance.isMoving)
                {
                    if(!MapController.instance.isPlacingCreature)
                    {
                        MapController.instance.positionRightClickTokenMenu(transform);
                    }
                }
            }
        }
    }
}
