/*
 * Shows a button that sends a friend invite to the user in userId and hides itself, either when
 * tapped or when an invite event reports that user in the friend state. The invite event listener
 * is attached in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class AddFriendButton : MonoBehaviour
    {
        public string userId;

        void Start() {
            EventManager.instance.eventInvite.AddListener(onEventInvite);
        }

        void OnDestroy() {
            EventManager.instance.eventInvite.RemoveListener(onEventInvite);
        }

        /// <summary>
        /// The button is hidden before the request goes out, and neither callback shows it again,
        /// so a failed invite leaves it hidden.
        /// </summary>
        public void onTapInviteFriend() {
            gameObject.SetActive(false);

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"invitedUserId", userId},
            };

            NetworkAPIManager.inviteFriend(userIn, delegate(bool isSuccess) {
                Debug.Log("[AddFriendButton] successfully added friend");
            }, delegate(string error) {
                Debug.Log("[AddFriendButton] error adding friend");    
            });
        }

        void onEventInvite(EventData eventData) {
            object eventVariables = eventData.data;
            string state = Parser.getString(eventVariables, "state", "");
            // This local is read from the event's userId key, and it is this value that must equal
            // userId, together with state "friend", for the button to hide.
            string invitingUserId = Parser.getString(eventVariables, "userId", "");
            Parser.getString(eventVariables, "invitingUserId", "");
            Parser.getString(eventVariables, "invitedUserId", "");

            Debug.Log("[AddFriendButton] onEventInvite: " + Json.Serialize(eventVariables));
            
            //hide if friend has accepted invite
            if(state != null && state == "friend" && invitingUserId == userId) {
                gameObject.SetActive(false);
                Debug.Log("AddFriendButton friend has accepted request");
            }
        }
    }
}
