/*
 * Sizes a tooltip background to fit its text and moves the tooltip with the mouse each frame,
 * using the DM or the player canvas depending on the user's role.
 */
using UnityEngine;
using TMPro;

namespace TeltaBex {
    public class DndTooltip : MonoBehaviour {
        public Canvas dmCanvas, playerCanvas;
        public TextMeshProUGUI tooltipText;
        public RectTransform backgroundRectTransform;

        public void updateText(string tooltipString){
            tooltipText.text = tooltipString;
            float textPaddingSize = 8f;
            // Width gets 8 units of padding on each side and height gets none, so text 100 wide
            // and 30 tall gives a background of 116 by 30.
            Vector2 backgroundSize = new Vector2(tooltipText.preferredWidth + textPaddingSize * 2f, tooltipText.preferredHeight);
            backgroundRectTransform.sizeDelta = backgroundSize;
        }

        private void Update(){
            if(UIDndGameController.instance.isDungeonMaster){
                // In transparent-window mode the mouse position is converted through the canvas's
                // worldCamera at its planeDistance. Otherwise the tooltip takes screen coordinates
                // directly, 20 pixels above the cursor.
                if(DndConfig.IS_TRANSPARENT_WINDOW){
                    Vector3 position = Input.mousePosition;
                    position.z = dmCanvas.planeDistance;
                    Vector3 worldPosition = dmCanvas.worldCamera.ScreenToWorldPoint(position);
                    transform.position = worldPosition;
                }else{
                    transform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y + 20f);
                }
            }else{
                if(DndConfig.IS_TRANSPARENT_WINDOW){
                    Vector3 position = Input.mousePosition;
                    position.z = playerCanvas.planeDistance;
                    Vector3 worldPosition = playerCanvas.worldCamera.ScreenToWorldPoint(position);
                    transform.position = worldPosition;
                }else{
                    transform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y + 20f);
                }
            }
        }
    }
}
