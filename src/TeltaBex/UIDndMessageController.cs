/*
 * Shows chat messages in four panels and sends the local user's typed text. The game controller's
 * isDungeonMaster flag picks the dungeon-master or player panels, and
 * DndConfig.IS_TRANSPARENT_WINDOW picks which field a send reads: the toolbar field or the regular
 * one. Each end-edit listener trims its field, records it as the active field and, while Submit is
 * held, calls onTapSendMessage. That method sends through DndNetworkController, shows the message
 * locally through generateUserMessage, then refocuses the active field. Each generated message is
 * created twice, once per container of the current role, and a delayed call scrolls both views to
 * the bottom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TeltaBex
{
    public class UIDndMessageController : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; holds the most recently started controller so it can be reached
        /// statically.
        /// </summary>
        public static UIDndMessageController instance;
        /// <summary>
        /// Prefab for every message created here; it must carry a DndMessage component, which the
        /// generate methods fetch.
        /// </summary>
        public GameObject userMessagePrefab;
        public GameObject videoConferenceUserMessagePrefab;
        public ScrollRect dmMessageScrollView;
        public TMP_InputField dmMessageInputField;
        public Transform dmMessageContainer;
        public ScrollRect dmToolbarMessageScrollView;
        public TMP_InputField dmToolbarMessageInputField;
        public Transform dmToolbarMessageContainer;
        public ScrollRect playerMessageScrollView;
        public TMP_InputField playerMessageInputField;
        public Transform playerMessageContainer;
        public ScrollRect playerToolbarMessageScrollView;
        public TMP_InputField playerToolbarMessageInputField;
        public Transform playerToolbarMessageContainer;

        UIDndGameController _uiDndGameController;
        /// <summary>
        /// Field whose end-edit fired last, or null after deselectInputField; it decides whether
        /// onTapSendMessage clears the text at once or leaves that to selectingInputField.
        /// </summary>
        [SerializeField] TMP_InputField _activeInputField;

        void Start()
        {
            instance = this;
            // Must sit on the same GameObject, since every send and generate call reads its
            // isDungeonMaster flag.
            _uiDndGameController = GetComponent<UIDndGameController>();
            dmMessageInputField.onEndEdit.AddListener((string fieldValue) =>
            {
                // Writes the trimmed text back because onTapSendMessage reads the field's text,
                // not this argument; a message of only spaces becomes empty and is then skipped by
                // the length check.
                dmMessageInputField.text = fieldValue = fieldValue.Trim();
                _activeInputField = dmMessageInputField;
                
                // Sends only while the Submit button is held, so ending the edit by clicking
                // elsewhere leaves the text unsent.
                if(Input.GetButton("Submit"))
                    onTapSendMessage();
            });
            
            // The next three listeners repeat the same steps for the DM toolbar field and the two
            // player fields.
            dmToolbarMessageInputField.onEndEdit.AddListener((string fieldValue) =>
            {
                dmToolbarMessageInputField.text = fieldValue = fieldValue.Trim();
                _activeInputField = dmToolbarMessageInputField;

                if(Input.GetButton("Submit"))
                    onTapSendMessage();
            });
            
            playerMessageInputField.onEndEdit.AddListener((string fieldValue) =>
            {
                playerMessageInputField.text = fieldValue = fieldValue.Trim();
                _activeInputField = playerMessageInputField;

                if(Input.GetButton("Submit"))
                    onTapSendMessage();
            });
            
            playerToolbarMessageInputField.onEndEdit.AddListener((string fieldValue) =>
            {
                playerToolbarMessageInputField.text = fieldValue = fieldValue.Trim();
                _activeInputField = playerToolbarMessageInputField;
                
                if(Input.GetButton("Submit"))
                    onTapSendMessage();
            });
        }

        /// <summary>
        /// Destroys every message in all four containers, whatever the role. Unity defers Destroy
        /// to the end of the frame, so the children stay in place while each foreach walks them.
        /// </summary>
        public void clearMessages()
        {
            foreach (Transform dmMessages in playerMessageContainer)
            {
                Destroy(dmMessages.gameObject);
            }

            foreach (Transform dmToolbarMessages in playerToolbarMessageContainer)
            {
                Destroy(dmToolbarMessages.gameObject);
            }

            foreach (Transform playerMessages in dmMessageContainer)
            {
                Destroy(playerMessages.gameObject);
            }
 
            foreach (Transform playerToolbarMessages in dmToolbarMessageContainer)
            {
                Destroy(playerToolbarMessages.gameObject);
            }
        }

        /// <summary>
        /// Picks one field from role and layout: DM toolbar, DM regular, player toolbar or player
        /// regular. An empty field returns before anything is sent or refocused. The text is sent
        /// over the network first, then shown locally under the local character's name.
        /// </summary>
        public void onTapSendMessage()
        {
            if (_uiDndGameController.isDungeonMaster)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    if (dmToolbarMessageInputField.text.Length < 1)
                        return;

                    DndNetworkController.instance.sendUserMessage(dmToolbarMessageInputField.text);
                    generateUserMessage(UIDndCharacterController.instance.characterName, dmToolbarMessageInputField.text);

                    // With no active field the text is cleared here; otherwise selectingInputField
                    // clears it after refocusing.
                    if (_activeInputField == null)
                        dmToolbarMessageInputField.text = "";
                }
                else
                {
                    if (dmMessageInputField.text.Length < 1)
                        return;

                    DndNetworkController.instance.sendUserMessage(dmMessageInputField.text);
                    generateUserMessage(UIDndCharacterController.instance.characterName, dmMessageInputField.text);

                    if (_activeInputField == null)
                        dmMessageInputField.text = "";
                }
            }
            else
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    if (playerToolbarMessageInputField.text.Length < 1)
                        return;

                    DndNetworkController.instance.sendUserMessage(playerToolbarMessageInputField.text);
                    generateUserMessage(UIDndCharacterController.instance.characterName, playerToolbarMessageInputField.text);

                    if (_activeInputField == null)
                        playerToolbarMessageInputField.text = "";
                }
                else
                {
                    if (playerMessageInputField.text.Length < 1)
                        return;

                    DndNetworkController.instance.sendUserMessage(playerMessageInputField.text);
                    generateUserMessage(UIDndCharacterController.instance.characterName, playerMessageInputField.text);

                    if (_activeInputField == null)
                        playerMessageInputField.text = "";
                }
            }

            // Refocuses and clears the active field; this does nothing when deselectInputField has
            // set it to null.
            StartCoroutine(selectingInputField());
        }

        /// <summary>
        /// After this, the next send clears its field at once and selectingInputField returns
        /// without refocusing.
        /// </summary>
        public void deselectInputField()
        {
            _activeInputField = null;
        }

        IEnumerator selectingInputField()
        {
            if (_activeInputField == null)
                yield break;

            // Waits until the frame has been drawn, so reactivation comes after this frame's
            // end-edit handling and the caret is back in the field for the next message.
            yield return new WaitForEndOfFrame();
            _activeInputField.ActivateInputField();
            // Clears the text after activation; when a field is active, this is where the sent
            // text is removed.
            _activeInputField.text = "";
        }

        /// <summary>
        /// Builds two copies from the same prefab, one for the toolbar container and one for the
        /// regular container of the current role, so both layouts hold the same history. Passing
        /// false to SetParent keeps the prefab's local layout values. The scroll is scheduled
        /// before the text is set; this works because the scroll runs 0.25 seconds later.
        /// </summary>
        public void generateUserMessage(string nameIn, string message)
        {
            GameObject dmMessages = Instantiate(userMessagePrefab);
            GameObject dmToolbarMessages = Instantiate(userMessagePrefab);

            if(_uiDndGameController.isDungeonMaster)
            {
                dmToolbarMessages.transform.SetParent(dmToolbarMessageContainer, false);
                dmMessages.transform.SetParent(dmMessageContainer, false);
                scrollToBottomOfDMScrollRect();
            }
            else
            {
                dmToolbarMessages.transform.SetParent(playerToolbarMessageContainer, false);
                dmMessages.transform.SetParent(playerMessageContainer, false);
                scrollToBottomOfPlayerScrollRect();
            }

            dmToolbarMessages.GetComponent<DndMessage>().setMessageText(nameIn, message);
            dmMessages.GetComponent<DndMessage>().setMessageText(nameIn, message);
        }

        /// <summary>
        /// Same placement as generateUserMessage, but fills the copies through setDiceMessageText
        /// with no sender name.
        /// </summary>
        public void generateUserDiceMessage(string message)
        {
            GameObject dmMessages = Instantiate(userMessagePrefab);
            GameObject dmToolbarMessages = Instantiate(userMessagePrefab);

            if (_uiDndGameController.isDungeonMaster)
            {
                dmToolbarMessages.transform.SetParent(dmToolbarMessageContainer, false);
                dmMessages.transform.SetParent(dmMessageContainer, false);
                scrollToBottomOfDMScrollRect();
            }
            else
            {
                dmToolbarMessages.transform.SetParent(playerToolbarMessageContainer, false);
                dmMessages.transform.SetParent(playerMessageContainer, false);
                scrollToBottomOfPlayerScrollRect();
            }

            dmToolbarMessages.GetComponent<DndMessage>().setDiceMessageText(message);
            dmMessages.GetComponent<DndMessage>().setDiceMessageText(message);
        }

        /// <summary>
        /// Places and fills the copies as generateUserDiceMessage does; nothing here sends the text
        /// over the network, so it appears only on this client.
        /// </summary>
        public void generatePrivateDiceMessage(string privateMessage)
        {
            GameObject dmMessages = Instantiate(userMessagePrefab);
            GameObject dmToolbarMessages = Instantiate(userMessagePrefab);

            if (_uiDndGameController.isDungeonMaster)
            {
                dmToolbarMessages.transform.SetParent(dmToolbarMessageContainer, false);
                dmMessages.transform.SetParent(dmMessageContainer, false);
                scrollToBottomOfDMScrollRect();
            }
            else
            {
                dmToolbarMessages.transform.SetParent(playerToolbarMessageContainer, false);
                dmMessages.transform.SetParent(playerMessageContainer, false);
                scrollToBottomOfPlayerScrollRect();
            }

            dmToolbarMessages.GetComponent<DndMessage>().setDiceMessageText(privateMessage);
            dmMessages.GetComponent<DndMessage>().setDiceMessageText(privateMessage);
        }

        void scrollToBottomOfDMScrollRect()
        {
            // Invoke looks the method up by its name string, so renaming
            // scrollingToBottomOfDMScrollRect stops the scrolling without a compile error. Several
            // messages within 0.25 seconds queue one call each.
            Invoke("scrollingToBottomOfDMScrollRect", 0.25f);
        }

        void scrollingToBottomOfDMScrollRect()
        {
            // Rebuilds the layouts first so the content height includes the new messages; setting
            // verticalNormalizedPosition to 0, the bottom, before that would stop above them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(dmToolbarMessageContainer.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(dmMessageContainer.GetComponent<RectTransform>());
            dmToolbarMessageScrollView.verticalNormalizedPosition = 0f;
            dmMessageScrollView.verticalNormalizedPosition = 0f;
        }

        void scrollToBottomOfPlayerScrollRect()
        {
            // Same delayed call for the player pair; the name-string rule applies to
            // scrollingToBottomOfPlayerScrollRect.
            Invoke("scrollingToBottomOfPlayerScrollRect", 0.25f);
        }

        void scrollingToBottomOfPlayerScrollRect()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(playerToolbarMessageContainer.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(playerMessageContainer.GetComponent<RectTransform>());
            playerToolbarMessageScrollView.verticalNormalizedPosition = 0f;
            playerMessageScrollView.verticalNormalizedPosition = 0f;
        }
    }
}
