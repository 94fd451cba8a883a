/*
 * Collects feedback from one of four forms (player or dungeon-master role, each with a game-frame
 * and a toolbar layout) and sends it as a message to a fixed feedback user. showFeedbackForm opens
 * the form matching the current role and window mode. On submit, onTapSubmitForm finds the active
 * form and snapshots its two fields through assignInputFields. If both fields are filled, it
 * formats and sends the message, closes the form and clears the fields.
 */
using System.Collections.Generic;
using DorreRel;
using static DorreRel.Delegate;
using TMPro;
using UnityEngine;

namespace TeltaBex
{
    public class UIDndFeedbackController : MonoBehaviour
    {
        public GameObject playerFeedbackGameFrameForm;
        public GameObject playerFeedbackToolbarForm;
        
        public GameObject dmFeedbackGameFrameForm;
        public GameObject dmFeedbackToolbarForm;

        public TMP_InputField playerFeedbackGameFrameFormSubjectInputField;
        public TMP_InputField playerFeedbackGameFrameFormDetailInputField;
        
        public TMP_InputField playerFeedbackToolbarFormSubjectInputField;
        public TMP_InputField playerFeedbackToolbarFormDetailInputField;
        
        public TMP_InputField dmFeedbackGameFrameFormSubjectInputField;
        public TMP_InputField dmFeedbackGameFrameFormDetailInputField;
        
        public TMP_InputField dmFeedbackToolbarFormSubjectInputField;
        public TMP_InputField dmFeedbackToolbarFormDetailInputField;

        /// <summary>
        /// Snapshot of the active form's text taken at submit time; used only to build the outgoing
        /// message.
        /// </summary>
        string _subject;
        string _detail;
        
        /// <summary>
        /// References to the active form's fields, kept so submit can check them for emptiness and
        /// then clear them.
        /// </summary>
        TMP_InputField _currentSubjectField;
        TMP_InputField _currentDetailField;

        public void onTapSubmitForm()
        {
            // Forms are checked in this order and the first active one supplies the fields, so if
            // several were active the later ones would be ignored.
            if (playerFeedbackGameFrameForm.activeSelf)
            {
                assignInputFields(playerFeedbackGameFrameFormSubjectInputField,  playerFeedbackGameFrameFormDetailInputField);
            }
            else if (playerFeedbackToolbarForm.activeSelf)
            {
                assignInputFields(playerFeedbackToolbarFormSubjectInputField, playerFeedbackToolbarFormDetailInputField);         
            }
            else if (dmFeedbackGameFrameForm.activeSelf)
            {
                assignInputFields(dmFeedbackGameFrameFormSubjectInputField, dmFeedbackGameFrameFormDetailInputField);         
            }
            else if (dmFeedbackToolbarForm.activeSelf)
            {
                assignInputFields(dmFeedbackToolbarFormSubjectInputField, dmFeedbackToolbarFormDetailInputField);         
            }
            
            // With userId 42, subject "Crash" and detail "On load", this builds "From:
            // 42\nSubject: Crash\nMessage: On load".
            var message = "From: " + Globals.user.userId + "\n";
            message += "Subject: " + _subject + "\n";
            message += "Message: " + _detail;

            // An empty subject or detail stops the submit here, before sending, leaving the form
            // open with its text intact so the user can finish it.
            if (_currentSubjectField.text.Length < 1 || _currentDetailField.text.Length < 1) return;
            
            // The send is not awaited, so the form closes and the fields clear as soon as the
            // request is issued, whatever its outcome.
            sendFeedback(message);
            
            showFeedbackForm(false);
            _currentSubjectField.text = "";
            _currentDetailField.text = "";
        }

        public void sendFeedback(string message)
        {
            var parameters = new Dictionary<string, object>();
            // Feedback travels as an ordinary message addressed to the configured feedback user
            // id.
            parameters.Add("toUserId", Config.FEEDBACK_USERID);
            parameters.Add("message", message);

            // Both callbacks only log, so a failed send is neither shown to the user nor retried.
            NetworkAPIManager.sendMessage(parameters, delegate(bool success)
            {
                Debug.Log("[UIDndFeedbackController] sendFeedback successful");
            }, delegate(string error)
            {
                Debug.Log("[UIDndFeedbackController] sendFeedback error");
            });
        }

        void assignInputFields(TMP_InputField subjectInputField, TMP_InputField detailInputField)
        {
            _subject = subjectInputField.text;
            _detail = detailInputField.text;
            _currentSubjectField = subjectInputField;
            _currentDetailField = detailInputField;
        }

        public void showFeedbackForm(bool isShow)
        {
            if (isShow)
            {
                // Role chooses between the DM and player forms, and a transparent window chooses
                // the toolbar layout over the game frame. Showing one form does not hide the
                // others.
                if (UIDndGameController.instance.isDungeonMaster)
                {
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        dmFeedbackToolbarForm.SetActive(true);
                    }
                    else
                    {
                        dmFeedbackGameFrameForm.SetActive(true);
                    }
                }
                else
                {
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        playerFeedbackToolbarForm.SetActive(true);
                    }
                    else
                    {
                        playerFeedbackGameFrameForm.SetActive(true);
                    }
                }
            }   
            
            if (!isShow)
            {
                // Hiding deactivates all four forms, so it closes whichever one was opened.
                playerFeedbackGameFrameForm.SetActive(false);
                playerFeedbackToolbarForm.SetActive(false);
                dmFeedbackGameFrameForm.SetActive(false);
                dmFeedbackToolbarForm.SetActive(false);
            }
        }
    }
}
