/*
 * Drives the friends panel: it fetches the friend list, sorts it by online state, hands it to
 * FriendsScrollView and keeps it current from status events. Start registers the singleton
 * instance and the status listener. A search box switches the panel into search mode, hides the
 * friends sections and runs a debounced user search, then restores the sections when the text is
 * empty. While searching, status events only set refreshFriendsList, and the list is rebuilt when
 * the search is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace DorreRel
{
    public class FriendsManager : MonoBehaviour
    {
        public static FriendsManager instance;

        /// <summary>
        /// Rebuilt by FriendsScrollView.initFriends with one entry per friend in list order, and
        /// used there to group online friends who share a channel.
        /// </summary>
        public List<UserCell> userCells = new List<UserCell>();

        public ContactsScrollView contactsScrollView;
        public SearchUsersAndContactsScrollView searchUsersAndContactsScrollView;
        public FriendsScrollView friendScrollView;
        public SuggestedFriendsScrollView suggestedFriendsScrollView;

        public GameObject searchListContainer;
        public GameObject roomsContainer;
        public GameObject friendsTextTitle;
        public GameObject yourContactsTitle;

        public GameObject contactsContainer;
        public GameObject shareLinkButton;
        public GameObject showContactsContainer;
        public GameObject showContactsButton;
        public GameObject loadingContacts;

        public GameObject addTeamYas;
        public TextMeshProUGUI addTeamYasText;

        public Transform friendsBG;

        /// <summary>
        /// Set only when the suggested-friends request returns at least one user; read when leaving
        /// search mode to decide whether to show the suggested list again.
        /// </summary>
        private bool _hasSuggestedFriends;
        public GameObject suggestedFriendsScrollRect;

        public TMP_InputField searchUserField;
        public GameObject searchIcon;
        public GameObject cancelSearchButton;

        /// <summary>
        /// isSearching is true while the search box has text; refreshFriendsList records that a
        /// status event arrived during a search; friendListLoaded becomes true only after
        /// loadFriends succeeds, and it gates showFriends.
        /// </summary>
        public bool isSearching;
        public bool refreshFriendsList;
        public bool friendListLoaded;

        /// <summary>
        /// Last sorted friend list handed to the scroll view; isFriend, getUserByUserId and status
        /// updates read it.
        /// </summary>
        private List<User> _users = new List<User>();

        /// <summary>
        /// Debounce timestamp: zero means no search is pending, otherwise it holds the time of the
        /// keystroke that last scheduled one.
        /// </summary>
        private long _time;
        private string _search;
        private bool _selectedInputField;
        // Start is called before the first frame update
        void Start()
        {
            instance = this;

            setKeyboardControlSettings();

            addListeners();
        }

        void setKeyboardControlSettings() {
        }

        void addListeners() {
            EventManager.instance.eventStatus.AddListener(onEventStatus);
        }

        void removeListeners() {
            EventManager.instance.eventStatus.RemoveListener(onEventStatus);
        }

        public void shareLink() {
        }

        public void onTapAddFacebookFriends() {
        }

        /// <summary>
        /// Sends invites to the three ids in Config.USERIDS_TEAM_YAS one after another: each next
        /// request is sent only from the previous success callback, so an error at any step stops
        /// the chain. The label and the analytics call change at once, without waiting for any
        /// reply.
        /// </summary>
        public void onTapInviteTeamYas() {
            addTeamYasText.text = "Requests sent!";

            Dictionary<string, object> userIn = new Dictionary<string, object>() {
                {"invitedUserId", Config.USERIDS_TEAM_YAS[0]},
            };

            NetworkAPIManager.inviteFriend(userIn, (bool isSuccess0) => {
                userIn = new Dictionary<string, object>() {
                    {"invitedUserId", Config.USERIDS_TEAM_YAS[1]},
                };

                NetworkAPIManager.inviteFriend(userIn, (bool isSuccess1) => {     
                    userIn = new Dictionary<string, object>() {
                        {"invitedUserId", Config.USERIDS_TEAM_YAS[2]},
                    };

                    NetworkAPIManager.inviteFriend(userIn, (bool isSuccess2) => {     
                        
                    }, (string error) => {
                        Debug.Log("[AddFriendButton] error adding friend");    
                    });

                }, (string error) => {
                    Debug.Log("[AddFriendButton] error adding friend");    
                });

            }, (string error) => {
                Debug.Log("[AddFriendButton] error adding friend");    
            });

            AnalyticsManager.tapButton("onTapInviteTeamYas", "");
        }

        public void onTapShowContacts() {
            enableContactsButton(false);
            loadContacts();
        }

        public void enableContactsButton(bool isShow) {
            if(isShow) {
                loadingContacts.SetActive(false);
                showContactsButton.SetActive(true);
            }else {
                showContactsButton.SetActive(false);
                loadingContacts.SetActive(true);
            }
        }

        public void loadContacts() {
        }

        public void showContacts() {
        }

        /// <summary>
        /// Does the same rebuild as loadFriends but skips eventLoadedFriendList, the tutorial
        /// slide-up and friendListLoaded, so the delayed showFriends it may schedule returns early
        /// unless loadFriends has already succeeded.
        /// </summary>
        public void loadFriendsAfterAcceptInvite() {
            Debug.Log("[FriendsManager] loadFriendsAfterAcceptInvite");
            NetworkAPIManager.getFriends(delegate(List<User> users) {
                friendScrollView.clear();

                List<User> sortedUsers = SortUtils.GetUsersByIsOnline(users);    
                friendScrollView.initFriends(sortedUsers);
                _users = sortedUsers;

                showAddFriendsGraphic();

                // The flag lives in Globals, so the follow-up showFriends is scheduled only by a
                // successful load that finds it false; it fetches again after
                // Config.DELAY_REFRESH_FRIENDS_LIST seconds.
                if(!Globals.isFriendListRefreshed) {
                    Globals.isFriendListRefreshed = true;

                    Invoke("showFriends", Config.DELAY_REFRESH_FRIENDS_LIST);
                } 
            }, delegate(string error) {
                Debug.Log("FriendsManager ERROR: " + error);
            });
        }

        /// <summary>
        /// Fetches friends, then clears, sorts and rebuilds the view and announces the load through
        /// eventLoadedFriendList; all of this happens in the success callback, so on error the old
        /// list stays.
        /// </summary>
        public void loadFriends() {
            Debug.Log("[FriendsManager] loadFriends");
            NetworkAPIManager.getFriends(delegate(List<User> users) {
                friendScrollView.clear();

                List<User> sortedUsers = SortUtils.GetUsersByIsOnline(users);    
                friendScrollView.initFriends(sortedUsers);
                
                EventManager.instance.eventLoadedFriendList.Invoke(true);

                _users = sortedUsers;

                showAddFriendsGraphic();
                
                if(!Globals.isFriendListRefreshed) {
                    Globals.isFriendListRefreshed = true;

                    Invoke("showFriends", Config.DELAY_REFRESH_FRIENDS_LIST);
                } 

                //for tutorial
                UILobbyController.instance.initFriendsListSlideUp();

                // Only this method sets the flag, and showFriends does no work until it is set.
                friendListLoaded = true;

            }, delegate(string error) {
                Debug.Log("FriendsManager ERROR: " + error);
            });
        }

        /// <summary>
        /// Linear scan of the last loaded list, so it returns false for everyone until a load has
        /// succeeded.
        /// </summary>
        public bool isFriend(string userId) {
            for(int i = 0; i < _users.Count; i++) {
                if(_users[i].userId == userId) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches friends again but rebuilds the view only when the sorted result differs from the
        /// list the scroll view holds, so an unchanged list is not cleared and scrolled back to the
        /// top.
        /// </summary>
        public void showFriends() {
            if(!friendListLoaded) {
                return;
            }
            
            Debug.Log("[FriendsManager] showFriends");
            NetworkAPIManager.getFriends(delegate(List<User> users) {
                List<User> sortedUsers = SortUtils.GetUsersByIsOnline(users);    

                if(!SortUtils.isSameUsersLists(sortedUsers, friendScrollView.getUsers())) {
                    Debug.Log("[FriendsManager] showFriends clear and refresh");
                    
                    friendScrollView.clear();
                    friendScrollView.initFriends(sortedUsers);

                    _users = sortedUsers;

                    showAddFriendsGraphic();
                }else {
                    Debug.Log("[FriendsManager] showFriends don't refresh");
                }

            }, delegate(string error) {
                Debug.Log("FriendsManager ERROR: " + error);
            });
        }

        void showAddFriendsGraphic() {
            addTeamYas.SetActive(false);
        }

        public void clearFriendsList() {
            friendScrollView.clear();
        }

        public void clearSearchUsersField() {
            searchUserField.text = "";
        }

        public void onTapInputField() {
            _selectedInputField = true;
        }

        void deselectInputField() {
            if(searchUserField.isFocused){
                searchUserField.DeactivateInputField(false);
                StartCoroutine(MoveTextEnd_NextFrame());
            }
     
            _selectedInputField = false;
        }

        IEnumerator MoveTextEnd_NextFrame() {
            yield return new WaitForEndOfFrame();
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Switches the panel between search mode and the normal friends view depending on whether
        /// the text is empty, then debounces the network search. Empty text reloads friends and
        /// applies any refresh held back during the search.
        /// </summary>
        public void searchUsers(string searchInput) {
            _search = searchInput.ToLower();
            searchUsersAndContactsScrollView.Clear();
            
            if(searchInput.Length > 0) {
                isSearching = true;
                roomsContainer.SetActive(false);
                friendsTextTitle.SetActive(false);
                addTeamYas.SetActive(false);

                contactsContainer.gameObject.SetActive(false);
                yourContactsTitle.gameObject.SetActive(false);
                suggestedFriendsScrollRect.SetActive(false); 
                shareLinkButton.SetActive(false);
                showContactsContainer.SetActive(false);

                searchIcon.SetActive(false);
                friendScrollView.setVisibility(false);
                cancelSearchButton.SetActive(true);
                searchListContainer.SetActive(true);
            } else {
                loadFriends();

                isSearching = false;

                cancelSearchButton.SetActive(false);
                searchListContainer.SetActive(false);
                searchIcon.SetActive(true);

                contactsContainer.gameObject.SetActive(true);
                yourContactsTitle.gameObject.SetActive(true);
                friendsTextTitle.SetActive(true);
                shareLinkButton.SetActive(true);
                showContactsContainer.SetActive(true);
                friendScrollView.setVisibility(true);

                if(Globals.isShowRooms) {
                    roomsContainer.SetActive(true);
                }

                showAddFriendsGraphic();
                
                if(_hasSuggestedFriends) {
                    suggestedFriendsScrollRect.SetActive(true);
                }

                if(refreshFriendsList) {
                    refreshFriends();
                    refreshFriendsList = false;
                }
            }

            // The first keystroke stamps the time and schedules a search. Each later keystroke
            // cancels the pending one and restarts the wait, unless the interval has already
            // passed, in which case the search runs at once. With a 300 ms interval, for example,
            // keys 100 ms apart keep delaying the search until typing pauses for 300 ms.
            if( _time == 0) {
                 _time = TimeUtil.Current();
            }else {
                CancelInvoke("searchingUsers");
                if( TimeUtil.MilliSecondsElapsed(_time) < Config.INTERVAL_INPUT_CHANGE) {
                    _time = TimeUtil.Current();
                }else {
                    searchingUsers();
                    return;
                }
            }

            Invoke("searchingUsers", Config.INTERVAL_INPUT_CHANGE/1000f);
        }

        void refreshFriends() {
            showAddFriendsGraphic();
            _users = SortUtils.GetUsersByIsOnline(_users);
            Debug.Log("[FriendsManager] refreshFriendsList");
            friendScrollView.clear();
            friendScrollView.initFriends(_users);
            showAddFriendsGraphic();
        }

        /// <summary>
        /// Runs from the debounce timer or directly from searchUsers; resetting _time first opens a
        /// new debounce window for the next keystroke. An empty search sends no request.
        /// </summary>
        void searchingUsers() {
            _time = 0;

            if(_search.Length > 0) {
                Dictionary<string, object> userIn = new Dictionary<string, object>() {
                    {"search", _search},
                };

                NetworkAPIManager.getUsers(userIn, delegate(List<User> users) {
                    searchUsersAndContactsScrollView.initUsers(users);
                }, delegate(string error) {
                    Debug.Log("FriendsManager: " + error);
                });
            }
        }

        /// <summary>
        /// Clears the flag and the field text; the friends sections are restored by searchUsers
        /// when it is called with empty text.
        /// </summary>
        public void onTapCancelSearch() {
            isSearching = false;
            searchUserField.text = "";
        }

        /// <summary>
        /// The suggested list is shown, and _hasSuggestedFriends set, only for a non-empty result;
        /// an empty list or an error leaves both unchanged.
        /// </summary>
        public void showSuggestedFriends(){
            NetworkAPIManager.getConnectedUsers(delegate(List<User> users) { 
                if(users.Count > 0) {
                    Debug.Log("[FriendsManager] successfully getConnectedUsers");
                    suggestedFriendsScrollRect.SetActive(true);
                    suggestedFriendsScrollView.initSuggestedFriends(users);
                    _hasSuggestedFriends = true;
                }
            }, delegate(string error) {
                Debug.Log("[FriendsManager] error on getConnectedUsers");
            });
        }

        /// <summary>
        /// Returns the cached user with that id, or a new User built from a null dictionary when
        /// none matches; that fallback is not added to _users.
        /// </summary>
        User getUserByUserId(string userId) {
            for(int i = 0; i < _users.Count; i++) {
                if(_users[i].userId == userId) {
                    return _users[i];
                }
            }
            
            return new User((Dictionary<string, object>)null);
        }

        /// <summary>
        /// Events about being here or leaving a channel are ignored once friends are loaded, and
        /// events during a search only mark the list for refresh. Otherwise the user's online,
        /// channel and focus fields are updated, and the whole list is sorted again and rebuilt.
        /// </summary>
        void onEventStatus(EventData eventData) {
            Debug.Log("[FriendsManager] onEventStatus: " + eventData.stringify());
            object eventVariables = eventData.data;
            string userId = Parser.getString(eventVariables, "userId", "");
            bool isOnline = Parser.getBoolean(eventVariables, "isOnline", false);
            bool isHere = Parser.getBoolean(eventVariables, "isHere", false);
            bool isSelfLeftChannel = Parser.getBoolean(eventVariables, "isSelfLeftChannel", false);
            bool hasFocus = Parser.getBoolean(eventVariables, "hasFocus", false);
            string channelId = Parser.getString(eventVariables, "channelId", "");

            // With an empty _users list these events still pass this check, so they can cause a
            // rebuild before any friend has loaded.
            if((isSelfLeftChannel || isHere) && _users.Count != 0) {
                return;
            }
            
            if(isSearching) {
                refreshFriendsList = true;
                return;
            }

            User user = getUserByUserId(userId);

            Debug.Log("FriendsManager onEventStatus user.channelId: " + user.channelId);

            user.isOnline = isOnline;
            user.channelId = channelId;
            user.hasFocus = hasFocus;
            
            showAddFriendsGraphic();

            _users = SortUtils.GetUsersByIsOnline(_users);
            Debug.Log("[FriendsManager] onEventStatus clear and refresh");
            friendScrollView.clear();
            friendScrollView.initFriends(_users);

            showAddFriendsGraphic();
        }

        /// <summary>
        /// When the app regains focus after the search field was tapped, the field loses focus, but
        /// only for an authenticated user.
        /// </summary>
        private void OnApplicationFocus(bool focus) {
            if(focus && _selectedInputField) {
                if(DorreRelAuth.instance.isAuthenticated) {
                    deselectInputField();
                }
            }
        }
    }
}
