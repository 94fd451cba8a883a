using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// The menu that a right click on a map token opens. MapController.positionRightClickTokenMenu
    /// records the clicked token here, and the menu's delete button runs
    /// MapController.onTapDeleteCreature, which reads it back and closes the menu.
    /// </summary>
    public class TokenRightClickCanvas : MonoBehaviour
    {
        public GameObject currentSelectedToken;
    }
}
