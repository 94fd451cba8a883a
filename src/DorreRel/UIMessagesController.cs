/*
 * Drives the one-to-one chat screen: it loads a conversation, adds sent and received bubbles to a
 * scroll view, and shows a drop-down notice for incoming messages while the chat is not open.
 * Bubbles are prefab instances parented under messageContent, and each addition forces a layout
 * pass and scrolls to the bottom. _conversationUserId, set by showMessages, decides which incoming
 * messages are drawn, while _fromUserId keeps the last notice's sender for a tap on it. Start
 * registers the message listener and OnDestroy removes it, so EventManager.instance must exist for
 * both.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MEC;
using Newtonsoft.Json;
using UnityEngine.Serialization;
using DorreRel.Social;

namespace DorreRel
{
    public class UIMessagesController : MonoBehaviour
    {
        public static UIMessagesController instance;
        
        public Canvas overlayCanvas;
        public RectTransform backgroundShadow;
        
        public ScrollRect messagingScrollRect;
        public TMP_InputField messageInputField;
        public GameObject userMessagePrefab;
        public GameObject selfMessagePrefab;
        public Transform messageContent;

        public GameObject dropDownNotification;
        
        /// <summary>
        /// Read only by onEventMessage here: while false, each incoming message event plays the
        /// drop-down notice.
        /// </summary>
        public bool isOpen;
        /// <summary>
        /// Sender of the most recent drop-down notice; onTapDropDownNotification loads this user.
        /// </summary>
        private string _fromUserId;
        /// <summary>
        /// User whose thread is on screen; incoming messages are appended only when they come from
        /// this user.
        /// </summary>
        private string _conversationUserId;
        
        #region Unity Functions

        private void Start()
        {
            instance = this;
            setKeyboardControlSettings();
            addListener();
        }

        private void setKeyboardControlSettings()
        {
        }

        private void addListener()
        {
            EventManager.instance.eventMessage.AddListener(onEventMessage);
        }

        private void OnDestroy()
        {
            EventManager.instance.eventMessage.RemoveListener(onEventMessage);
        }

        #endregion
        
        #region App Logic
        public void onTapMessageInputField()
        {
            Timing.RunCoroutine(_animateMessageBox());
        }

        /// <summary>
        /// False until the first tap, so the first keyboard opening waits 0.75 s and every later
        /// one 0.25 s before the height is read.
        /// </summary>
        private bool _openedMobileKeyboard = false;
        private IEnumerator<float> _animateMessageBox()
        {
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForSeconds(checkIfOpenedMobileKeyboard());
            // Converts the keyboard height plus a 70 px margin from screen pixels to canvas units.
            // Example: keyboard 900, Screen.height 2400 and canvas rect height 1200 give a scale
            // of 2, so (900 + 70) / 2 = 485.
            var targetPosition = (MobileUtilities.GetKeyboardHeight(false) + 70) / (Screen.height / overlayCanvas.GetComponent<RectTransform>().rect.height);
            Debug.Log("[UIMessageController] targetPosition: " + targetPosition);
            // iTween tweens the Vector2 at a fixed speed and calls MoveBG on this object with each
            // intermediate value.
            iTween.ValueTo(backgroundShadow.gameObject, iTween.Hash("from", backgroundShadow.offsetMin,
                "to", new Vector2(0, targetPosition), "speed", 2000f, 
                "onupdatetarget", gameObject, "onupdate", "MoveBG"));
        }
        
        private float checkIfOpenedMobileKeyboard()
        {
            if (!_openedMobileKeyboard)
            {
                _openedMobileKeyboard = true;
                Debug.Log("[UIMessageController] animateMessageBox time: 0.75f");
                return 0.75f;
            }
            else
            {
                Debug.Log("[UIMessageController] animateMessageBox time: 0.25f");
                return 0.25f;
            }
        }

        private void MoveBG(Vector2 position)
        {
            // Only y is taken from the tween; the current x of offsetMin is kept.
            backgroundShadow.offsetMin = new Vector2(backgroundShadow.offsetMin.x, position.y);
        }

        public void onDeselectMessageInputField()
        {
            // Returns the shadow's bottom offset to 150 once the field loses focus.
            iTween.ValueTo(backgroundShadow.gameObject, iTween.Hash("from", backgroundShadow.offsetMin,
                "to", new Vector2(0, 150), "speed", 2000f, 
                "onupdatetarget", gameObject, "onupdate", "MoveBG"));
        }
        
        public void showMessages(User user)
        {
            // Old bubbles are destroyed before the request is made, so a failed request leaves the
            // view empty.
            clear();
            _conversationUserId = user.userId;
            messageInputField.text = "";
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("fromUserId", user.userId);
            NetworkAPIManager.getMessages(obj, delegate (List<Message> messages)
            {
                // Messages are sorted by timestamp before drawing, and each goes to the self or
                // other-user prefab by comparing fromUserId with the signed-in user.
                messages = SortUtils.GetMessagesByTimestamp(messages);
                
                for (int i = 0; i < messages.Count; i++)
                {
                    if (isMyMessage(messages[i].fromUserId))
                    {
                        sendSelfMessage(messages[i].message);
                    }
                    else
                    {
                        setUserMessage(messages[i].message);
                    }
                }
                scrollToBottomOfScrollRect();
            },
            delegate(string error)
            {

            });
        }
        
        private void clear()
        {
            foreach (Transform message in messageContent)
            {
                // Destroy takes effect at the end of the frame, so the old children still exist
                // until then.
                Destroy(message.gameObject);
            }
        }

        private bool isMyMessage(string fromUserId)
        {
            return fromUserId == Globals.user.userId;
        }
         
        /// <summary>
        /// The bubble is added before the send result is known; when the send fails it is removed
        /// and the text is put back into the field.
        /// </summary>
        public void onTapSendMessage()
        {
            User user = UserProfile.instance.getProfileUser();
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("toUserId", user.userId);
            obj.Add("message", messageInputField.text);
            sendSelfMessage(messageInputField.text);
            // SetParent appends the new bubble as the last sibling, so the last child is the
            // bubble just added; the error handler destroys it.
            Transform selfMessage = messageContent.GetChild(messageContent.childCount - 1);
            NetworkAPIManager.sendMessage(obj, delegate (bool isSuccess)
            {
                Timing.RunCoroutine(_scrollToBottomAfterSendMessage());
            },
            delegate(string error)
            {
                Destroy(selfMessage.gameObject);
                // The text is restored from the request dictionary because the field is cleared
                // right after the send starts.
                messageInputField.text = (string)obj["message"];
            });
            // Cleared at once, without waiting for the server response.
            messageInputField.text = "";
        }

        public void sendFeedback(string fromUserId, string message)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            // Goes to the fixed Config.FEEDBACK_USERID account; nothing is added to the chat view
            // and a failure is ignored.
            obj.Add("toUserId", Config.FEEDBACK_USERID);
            obj.Add("message", message);
            NetworkAPIManager.sendMessage(obj, delegate(bool isSuccess)
            {
                Debug.Log("[UIMessageController] sendFeedback successful");
            },
            delegate(string error)
            {
                
            });
        }

        private void sendSelfMessage(string selfMessageText)
        {
            var selfMessage = Instantiate(selfMessagePrefab);
            selfMessage.transform.SetParent(messageContent);
            selfMessage.transform.localScale = new Vector3(1, 1, 1);
            // The prefab must contain messageContainer/expander/userMessageText with a
            // TextMeshProUGUI; if a level is missing, Find returns null and the next call throws.
            var messageText = selfMessage.transform.Find("messageContainer").transform.Find("expander")
                .Find("userMessageText").GetComponent<TextMeshProUGUI>();
            messageText.text = selfMessageText;
            scrollToBottomOfScrollRect();
            var measureMessageBoxSize = selfMessage.GetComponent<RectTransform>();
            // The bubble is fixed at 500 units wide and takes its height from the text's rect
            // after the layout pass done by scrollToBottomOfScrollRect.
            measureMessageBoxSize.sizeDelta = new Vector2(500, messageText.GetComponent<RectTransform>().sizeDelta.y);
        }

        private void setUserMessage(string userMessageText)
        {
            var userMessage = Instantiate(userMessagePrefab);
            userMessage.transform.SetParent(messageContent);
            userMessage.transform.localScale = new Vector3(1, 1, 1);
            // Built the same way as sendSelfMessage, differing only in the prefab used for the
            // other user's bubbles.
            var messageText = userMessage.transform.Find("messageContainer").transform.Find("expander")
                .Find("userMessageText").GetComponent<TextMeshProUGUI>();
            messageText.text = userMessageText;
            scrollToBottomOfScrollRect();
            var measureMessageBoxSize = userMessage.GetComponent<RectTransform>();
            measureMessageBoxSize.sizeDelta = new Vector2(500, messageText.GetComponent<RectTransform>().sizeDelta.y);
        }
        
        private void scrollToBottomOfScrollRect()
        {
            // Forcing the canvas and layout update first makes the content size include newly
            // added bubbles; verticalNormalizedPosition 0 is the bottom of the scroll view.
            Canvas.ForceUpdateCanvases();
            messageContent.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
            messageContent.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            messagingScrollRect.verticalNormalizedPosition = 0;
        }

        private bool _tapButtonOnce;
        public void onTapDropDownNotification()
        {
            // A 2 s cooldown: taps while _tapButtonOnce is set are ignored until
            // resetButtonCooldown runs via Invoke.
            if (_tapButtonOnce) return;
            _tapButtonOnce = true;
            Invoke("resetButtonCooldown", 2f);
            
            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("userId", _fromUserId);
            // Fetches the notice sender's profile and opens it in the lobby; a failed fetch does
            // nothing.
            NetworkAPIManager.getUser(obj, delegate(User userOut)
            {
                UILobbyController.instance.ontTapOpenUserProfile(userOut);
                TapticManager.Impact(ImpactFeedback.Light);
            },
            delegate(string error)
            {

            });
        }

        private void resetButtonCooldown()
        {
            _tapButtonOnce = false;
        }

        private IEnumerator<float> _scrollToBottomAfterSendMessage()
        {
            // Scrolling runs one frame after the success callback.
            yield return Timing.WaitForOneFrame;
            scrollToBottomOfScrollRect();
        }
        #endregion

        #region Events
        private void onEventMessage(EventData eventData)
        {
            Debug.Log("[UIMessageController] onEventMessage: " + eventData.stringify());
            var data = eventData.data;
            string state = Parser.getString(data, "state", "");
            string fromUserId = Parser.getString(data, "fromUserId", "");
            string toUserId = Parser.getString(data, "toUserId", "");
            string message = Parser.getString(data, "message", "");
            string name = Parser.getString(data, "name", "");
            
            // Drawn only when someone else sent it to the signed-in user and it belongs to the
            // open conversation.
            if (!isMyMessage(fromUserId) && toUserId == Globals.user.userId && fromUserId == _conversationUserId)
            {
                setUserMessage(message);
            }
            
            // The notice does not depend on the check above, so a message drawn in the thread
            // still shows it when isOpen is false; its text is name: message.
            if (!isOpen)
            {
                _fromUserId = fromUserId;
                // Normalized time 0 restarts the slide-in even if it is already playing.
                dropDownNotification.GetComponent<Animator>().Play("dropDownNotification_animIn", -1, 0f);
                dropDownNotification.transform.Find("dropDownText").GetComponent<TextMeshProUGUI>().text = name + ": " + message;
            }
        }
        #endregion
    }
}
