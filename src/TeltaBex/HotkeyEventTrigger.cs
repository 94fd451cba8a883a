/*
 * Switches the hotkey controller's canHotkey flag off when an input field is entered and on again
 * when it is left.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeltaBex
{
    public class HotkeyEventTrigger : MonoBehaviour
    {
        public void onEnterInputField()
        {
            UIDndHotkeyController.instance.canHotkey = false;
        }

        public void onExitInputField()
        {
            UIDndHotkeyController.instance.canHotkey = true;
        }
    }
}
