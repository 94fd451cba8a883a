/*
 * Forwards a click to UIMessagesController.onTapSendMessage when the object under the pointer is
 * named sendButton, and ignores clicks for half a second after each one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorreRel
{
    public class SendMessageButton : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        private bool _sendButtonCooldown;

        public void OnPointerClick(PointerEventData eventData)
        {
            if(_sendButtonCooldown) {
                return;
            }

            // The cooldown starts before the name check, so a click on any other object also
            // blocks clicks for the next half second.
            _sendButtonCooldown = true;
            Invoke("resetSendButtonCooldown", 0.5f);

            if(eventData.pointerCurrentRaycast.gameObject.name == "sendButton") {
                UIMessagesController.instance.onTapSendMessage();
            }
        }

        public void OnPointerDown(PointerEventData eventData) {
        }

        private void resetSendButtonCooldown() {
            _sendButtonCooldown = false;
        }
    }
}
