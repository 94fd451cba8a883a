/*
 * Shows the same hover text in up to three tooltip objects and hides them all again. A tooltip is
 * shown by scaling it to 1 and hidden by scaling it to zero, so each object stays active while it
 * is hidden.
 */
using UnityEngine;

namespace TeltaBex {
  public class UIDndTooltipController : MonoBehaviour {
    public static UIDndTooltipController instance;
    public GameObject dmToolTipToolbar;
    public GameObject playerToolTip;
    public GameObject toolTipInApp;

    // Use this for initialization
    void Start() {
      instance = this;
    }

    public void onMouseHover(string nameIn) {
      dmToolTipToolbar.transform.localScale = new Vector3(1, 1, 1);
      dmToolTipToolbar.GetComponent<DndTooltip>().updateText(nameIn);
      playerToolTip.transform.localScale = new Vector3(1, 1, 1);
      playerToolTip.GetComponent<DndTooltip>().updateText(nameIn);
      // The in-app tooltip is updated and shown only outside third-party streaming, although
      // OnMouseExit hides all three.
      if (!DndConfig.IS_THIRD_PARTY_STREAMING) {
        toolTipInApp.transform.localScale = new Vector3(1, 1, 1);
        toolTipInApp.GetComponent<DndTooltip>().updateText(nameIn);
      }
    }

    public void OnMouseExit() {
      dmToolTipToolbar.transform.localScale = Vector3.zero;
      playerToolTip.transform.localScale = Vector3.zero;
      toolTipInApp.transform.localScale = Vector3.zero;
    }

  }
}
