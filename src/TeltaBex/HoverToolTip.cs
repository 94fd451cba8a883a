/*
 * Sends pointer enter and exit to the shared tooltip controller, passing this object's description
 * on enter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
    public class HoverToolTip : MonoBehaviour {
        public string toolTipDescription;
        public void onMouseHover(){
            UIDndTooltipController.instance.onMouseHover(toolTipDescription);
        }

        public void onMouseExit(){
            UIDndTooltipController.instance.OnMouseExit();
        }
    }
}
