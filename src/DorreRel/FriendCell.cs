/*
 * Shows one friend as a list row and keeps it up to date from status and remove-friend events on
 * EventManager. init must be called with a User before any status event reaches the row, since the
 * handlers read _user. Start wires the join and wave buttons and subscribes to events, and
 * OnDestroy unsubscribes. A status event for this friend refreshes the online text, the buttons,
 * the green dot and the "here" marker. A status event saying someone left this friend's channel
 * hides the marker, and a remove-friend event for this friend destroys the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel {
    public class FriendCell : MonoBehaviour {
        public GameObject profilePhoto;

        public TextMeshProUGUI fullName;
        public TextMeshProUGUI isOnlineText;

        public GameObject joinFriendButton;
        public GameObject waveButton;
        public Animator handWave;
        public GameObject hereButton;
        public GameObject greenDot;

        private User _user;
        /// <summary>
        /// Last online state applied to the row, reused when another user's event only asks for the
        /// marker to be hidden.
        /// </summary>
        private bool _isOnline;

        private void Start() {
            joinFriendButton.GetComponent<Button>().onClick.AddListener(onTapJoinFriend);
            waveButton.GetComponent<Button>().onClick.AddListener(onTapWaveFriend);
            EventManager.instance.eventStatus.AddListener(onEventStatus);
            EventManager.instance.eventRemoveFriend.AddListener(onEventRemoveFriend);
        }

        private void OnDestroy() {
            EventManager.instance.eventStatus.RemoveListener(onEventStatus);
            EventManager.instance.eventRemoveFriend.RemoveListener(onEventRemoveFriend);
        }

        /// <summary>
        /// Must be called before any status event arrives, since onEventStatus reads _user.userId
        /// and would throw on a null _user.
        /// </summary>
        public void init(User user) {
            _user = user;
            setInfo();
        }

        // called before destroyed for cleanup any events and listeners
        public void clear() {
        }

        //FriendCell UI

        private void setInfo() {
            fullName.text = _user.name;
            setIsOnline(_user.isOnline);
            setIsHere(_user.channelId, _user.isOnline);
        }

        private void onTapJoinFriend() {
            DorreRelRoom.instance.joinFriend(_user.userId, joinFriendSuccess, joinFriendError);
        }

        private void joinFriendSuccess(bool isSuccess) {
            Debug.Log("[FriendCell] joinFriendSuccess");
            // Passing isHere true shows the marker no matter how the channels compare, since the
            // join has just succeeded.
            setIsHere(_user.channelId, true, true);
            if (Globals.isShowingCollegeMenu) {
                UICollegeMenuController.instance.hideCollegeMenuCanvas();
            }
        }

        private void joinFriendError(string error) {
            Debug.Log("[FriendCell] joinFriendError");
        }

        private void onTapWaveFriend() {
            // Layer -1 with normalized time 0 restarts the wave animation from the start on every
            // tap, even mid-wave.
            handWave.GetComponent<Animator>().Play("handWave", -1, 0f);
            TapticManager.Impact(ImpactFeedback.Heavy);
        }

        public void onTapProfilePhoto() {
            UILobbyController.instance.ontTapOpenUserProfile(_user);
            TapticManager.Impact(ImpactFeedback.Light);
        }

        private void setIsOnline(bool isOnline) {
            _isOnline = isOnline;
            if (isOnline) {
                isOnlineText.text = "Online";
                waveButton.SetActive(false);
                joinFriendButton.SetActive(true);
                greenDot.SetActive(true);
                // Moves this row to the top of its parent, so the friend who most recently came
                // online is listed first.
                transform.SetAsFirstSibling();
            }
            else {
                isOnlineText.text = "";
                joinFriendButton.SetActive(false);
                greenDot.SetActive(false);
                waveButton.SetActive(true);
            }
        }

        private void setIsHere(string channelId, bool isOnline, bool isHere = false, bool isSelfLeftChannel = false) {
            // When the event reports that someone left this friend's channel, the marker is always
            // hidden.
            if (!isSelfLeftChannel) {
                // && binds tighter than ||, so isHere alone shows the marker; otherwise the friend
                // must be online and in the same non-empty channel as Globals.channelId. For
                // example, friend online in "a" and own channel "a" shows it, while own channel ""
                // hides it even if the friend's channel is also "".
                if (isHere || isOnline && channelId == Globals.channelId && Globals.channelId != "") {
                    hereButton.SetActive(true);
                    return;
                }
            }

            hereButton.SetActive(false);
        }

        //EVENT MANAGER

        private void onEventStatus(EventData eventData) {
            var data = eventData.data;
            string userId = Parser.getString(data, "userId", "");
            bool isOnline = Parser.getBoolean(data, "isOnline", false);
            bool isSelfLeftChannel = Parser.getBoolean(data, "isSelfLeftChannel", false);
            string channelId = Parser.getString(data, "channelId", "");
            Debug.Log("[FriendCell] onEventStatus: data: " + Json.Serialize(data) + " userId: " + userId + " isOnline: " + isOnline + " channelId: " + channelId + " ownChannel: " + Globals.channelId + " _user.channelId: " + _user.channelId + " _user.userId: " + _user.userId);
            // An event about this friend stores the new channel before refreshing, so later
            // comparisons use it.
            if (_user.userId == userId) {
                _user.channelId = channelId;
                setIsOnline(isOnline);
                setIsHere(channelId, isOnline);
            }
            else if (isSelfLeftChannel && channelId == _user.channelId) {
                setIsOnline(_isOnline);
                setIsHere(_user.channelId, _isOnline, false, true);
            }
        }

        private void onEventRemoveFriend(string userId) {
            if (_user.userId == userId) {
                clear();
                // Destroying the object runs OnDestroy, which removes both event listeners.
                Destroy(gameObject);
            }
        }
    }
}
