/*
 * Shows one suggested user's name and photo and lets the player send that user a friend invite.
 * init must run before a tap, since the invite reads the stored user; the button listener is
 * attached in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

namespace DorreRel
{
    public class SuggestedFriendCell : MonoBehaviour
    {
        public GameObject addFriendButton;
        public TextMeshProUGUI fullName;
        public GameObject pending;
        public RawImage profileImage;

        private User _user;

        private void Start() {
            addFriendButton.GetComponent<Button>().onClick.AddListener(onTapInviteFriend);
        }

        private void OnDestroy() {
            addFriendButton.GetComponent<Button>().onClick.RemoveListener(onTapInviteFriend);
        }

        public void init(User user) {
            _user = user;
            setInfo();
        }

        void setInfo() {
            fullName.text = _user.name;

            MediaController.instance.loadImage(profileImage, _user.urlPhoto);
        }

        /// <summary>
        /// The pending state is shown before the reply, and the success callback only sets it
        /// again; on error the cell stays pending with the button hidden.
        /// </summary>
        void onTapInviteFriend() {
            addFriendButton.SetActive(false);
            pending.SetActive(true);

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"invitedUserId", _user.userId},
            };

            NetworkAPIManager.inviteFriend(userIn, delegate(bool isSuccess) {
                Debug.Log("[usercell] successfully added friend");
                addFriendButton.SetActive(false);
                pending.SetActive(true);
            }, delegate(string error) {
                Debug.Log("[usercell] error adding friend");    
            });
        }
    }
}
