/*
 * Represents one incoming friend invite: init fetches the inviting user's profile to fill the
 * labels, and the accept and decline taps answer the invite through setInvite. The row hides
 * itself before either request and is not shown again if the request fails.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DorreRel
{
    public class UserInvite : MonoBehaviour
    {
        public TextMeshProUGUI username;
        public TextMeshProUGUI fullName;
        public RawImage profileImage;

        private string _userId;

        public void init(string userId) {
            _userId = userId;

            Debug.Log("[UserInvite] userId: " + _userId);

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"userId", userId}
            };

            // A failed profile fetch is ignored, so the labels keep their current text.
            NetworkAPIManager.getUser(userIn, delegate(User user){
                username.text = user.username;
                fullName.text = user.name;

                MediaController.instance.loadImage(profileImage, user.urlPhoto);
            }, delegate(string error) {
               
            });
        }   

        public void onTapAcceptInvite() {
            gameObject.SetActive(false);

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"invitingUserId", _userId},
                {"isAcceptInvite", true}
            };

            // After a successful accept, the friends list is fetched again and the inviting user's
            // add-friend button is hidden; showFriends does nothing until loadFriends has
            // succeeded once.
            NetworkAPIManager.setInvite(userIn, delegate(bool isSuccess) {

                FriendsManager.instance.showFriends();
                GamesController.instance.hideAddFriendButtonAfterUserInvite(_userId);

            }, delegate(string error) {
                Debug.Log("show error accepting friend invite");    
            });
        }

        public void onTapDeclineInvite() {
            gameObject.SetActive(false);

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"invitingUserId", _userId},
                {"isAcceptInvite", false}
            };

            // A successful decline changes nothing further, since the row is already hidden.
            NetworkAPIManager.setInvite(userIn, delegate(bool isSuccess) {
                
            }, delegate(string error) {
                Debug.Log("show error declining friend invite");    
            });
        }
    }
}
