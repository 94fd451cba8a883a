/*
 * Drives the college menu screen through one private state machine: every public method here is a
 * thin entry point that passes a single UIState to setUIState, which toggles the menu's
 * GameObjects, updates shared flags in Globals and calls into the TablesManager and RoomsManager
 * singletons. Whether tablesScrollView is active stands for being inside a room, and several
 * states use it to decide whether to reload rooms and tables. The static instance is published in
 * Start. loadChatEventPromo works apart from the state machine, fetching club events and loading
 * their promo images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static DorreRel.Delegate;
using TMPro;
using System.Linq;
using UnityEngine.SceneManagement;
using System;


namespace DorreRel {
    public class UICollegeMenuController : MonoBehaviour {

        /// <summary>
        /// Each value is handled by one case in setUIState; leaveTable has a case that changes
        /// nothing.
        /// </summary>
        public enum UIState
        {
            initRoomsAndTables,
            joinRoom,
            leaveRoom,
            joinTable,
            leaveTable,
            showCollegeMenuCanvas,
            hideCollegeMenuCanvas,
            generalPublicUIButtons,
            roomsUIButtons,
            friendTab,
            roomTab,
        };
        /// <summary>
        /// Set in Start rather than Awake, so a script that reads it from its own Awake may find it
        /// unassigned; with several controllers, the last one to start wins.
        /// </summary>
        public static UICollegeMenuController instance;

        public GameObject roomAndTableGroup;

        public GameObject tablesScrollView;
        public Transform tablesScrollViewContainer;
        public GameObject backButtonScrollViewTables;

        public GameObject eventPromoBG;
        public RawImage eventPromoImage;

        [Header("Tabs")]
        public GameObject friendTab;
        public GameObject roomTab;
        
        public TextMeshProUGUI friendTabText;
        public TextMeshProUGUI roomTabText;

        /// <summary>
        /// Tab styling pairs: the selected tab gets purpleTabColor behind whiteTabColor text, and
        /// the other tab gets whiteTabColor behind purpleTabTextColor text.
        /// </summary>
        private Color32 whiteTabColor = new Color32 ( 255, 255, 255, 255 );
        private Color32 purpleTabColor = new Color32 ( 108, 30, 168, 255 );
        private Color32 purpleTabTextColor = new Color32 ( 151, 55, 235, 255 );

        public Transform friendsListScrollView;
        public Transform roomsAndTablesScrollView;

        public GameObject roomsAndTablesScreen;
        public GameObject codeInputScreen;
        public GameObject topBarBG;

        // Start is called before the first frame update
        void Start() {
            instance = this;
        }

        public void joinRoom()
        {
            setUIState(UIState.joinRoom);
        }

        public void joinTable()
        {
            setUIState(UIState.joinTable);
        }

        /// <summary>
        /// Destroys every table entry under the container; Unity's Destroy takes effect at the end
        /// of the frame, so the children are still present for the rest of the current frame.
        /// </summary>
        public void clearTableScrollView()
        {
            foreach (Transform child in tablesScrollViewContainer)
            {
                Destroy(child.gameObject);
            }
        }

        public void onTapBackScrollViewTables()
        {
            setUIState(UIState.leaveRoom);
        }

        public void onTapShowCollegeMenuCanvas()
        {
            setUIState(UIState.showCollegeMenuCanvas);
        }

        public void hideCollegeMenuCanvas()
        {
            setUIState(UIState.hideCollegeMenuCanvas);
        }

        public void showGeneralPublicUIButtons()
        {
            setUIState(UIState.generalPublicUIButtons);
        }

        public void showRoomsUIButtons()
        {
            setUIState(UIState.roomsUIButtons);
        }

        public void onTapFriendTab()
        {
            setUIState(UIState.friendTab);
        }

        public void onTapRoomTab()
        {
            setUIState(UIState.roomTab);
        }

        public void initializeRoomsAndTables ()
        {
            setUIState(UIState.initRoomsAndTables);
        }

        /// <summary>
        /// Sends eventFilter only when Globals.clubFilter is not the empty string. On success,
        /// every returned event's promo URL is passed to MediaController for the same
        /// eventPromoImage, so with several events they all target one image; with none, nothing is
        /// loaded. The error callback only logs and leaves the image unchanged.
        /// </summary>
        public void loadChatEventPromo(){
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (Globals.clubFilter != "") {
                parameters.Add("eventFilter", Globals.clubFilter);
            }
            NetworkAPIManager.getClubEvents(parameters , delegate (List<ChatEvent> chatEvents){
                Debug.Log("[UICollegeMenuController] loadChatEventPromo getChatEvents count: " + chatEvents.Count);
                for(int i = 0; i < chatEvents.Count; i++){
                    Debug.Log("[UICollegeMenuController] loadChatEventPromo: " + chatEvents[i].stringify());

                    Debug.Log("loadChatEvents url: " + chatEvents[i].eventUrlPromo);
                    MediaController.instance.loadImage(eventPromoImage, chatEvents[i].eventUrlPromo);
                }

            }, delegate (string error) {
                Debug.Log("[UICollegeMenuController] loadChatEventPromo error");
            });
        }


        // UI State Machine
        private void setUIState(UIState state)
        {
            switch (state)
            {
                // Shows the rooms list instead of the friends list without loading anything.
                case UIState.initRoomsAndTables:
                    Globals.isShowingFriendsList = false;
                    friendsListScrollView.gameObject.SetActive(false);
                    roomsAndTablesScrollView.gameObject.SetActive(true);
                    break;

                // Enters a room: the room/table group and promo are swapped for the tables list
                // and its back button, and TablesManager is told the container is open. No tables
                // are loaded by this case.
                case UIState.joinRoom:
                    eventPromoBG.gameObject.SetActive(false);
                    roomAndTableGroup.SetActive(false);
                    tablesScrollView.SetActive(true);
                    backButtonScrollViewTables.SetActive(true);
                    TablesManager.instance.tablesScrollViewContainerOpened = true;
                    break;

                case UIState.leaveRoom:
                    Debug.Log("[UICollegeMenuController] UIState.leaveRoom"); ;

                    // Old table entries are destroyed first; without this they would remain in the
                    // container the next time a room is joined.
                    clearTableScrollView();
                    tablesScrollView.SetActive(false);
                    backButtonScrollViewTables.SetActive(false);
                    roomAndTableGroup.SetActive(true);
                    eventPromoBG.gameObject.SetActive(true);

                    // Leaving a room reloads both lists and the room title, then clears the open
                    // flag that joinRoom set.
                    TablesManager.instance.loadTables();
                    RoomsManager.instance.loadRooms();
                    RoomsManager.instance.updateCollegeRoomTitleText();
                    TablesManager.instance.tablesScrollViewContainerOpened = false;
                    break;

                // Joining a table only clears the menu flag and fast UI mode; it leaves every menu
                // object as it is.
                case UIState.joinTable:
                    Globals.isShowingCollegeMenu = false;
                    UIUtils.setFastUI(false);
                    break;

                case UIState.showCollegeMenuCanvas:
                    Debug.Log("[UICollegeMenuController] UIState.showCollegeMenuCanvas"); ;

                    Globals.isShowingCollegeMenu = true;
                    UIUtils.setFPSto60();
                    UIUtils.setFastUI(true);
                    
                        DorreRelRoom.instance.clearRoomTitleText();
                        UILobbyController.instance.hideToolbar();

                    // Inside a room (tables list active) the current table list is kept; otherwise
                    // both lists are reloaded each time the menu is shown.
                    if (!tablesScrollView.activeSelf) {
                        TablesManager.instance.loadTables();
                        RoomsManager.instance.loadRooms();
                    }
                    break;

                // Hiding leaves tablesScrollView as it is, so if the menu is hidden inside a room,
                // the next showCollegeMenuCanvas skips the reload and returns to that room's
                // tables.
                case UIState.hideCollegeMenuCanvas:
                    Globals.isShowingCollegeMenu = false;
                    backButtonScrollViewTables.SetActive(false);
                    RoomsManager.instance.unsubscribeChannelEvents();
                    break;

                // Switches to the code input screen and the friends list, clearing
                // isShowingCollegeMenu and setting isShowingFriendsList.
                case UIState.generalPublicUIButtons:
                    Debug.Log("[UICollegeMenuController] generalPublicUIButtons");

                    roomsAndTablesScreen.SetActive(false);
                    codeInputScreen.SetActive(true);
                    roomsAndTablesScrollView.gameObject.SetActive(false);
                    friendsListScrollView.gameObject.SetActive(true);

                    Globals.isShowingCollegeMenu = false;
                    Globals.isShowingFriendsList = true;
                    break;

                // Shows both tabs and styles the room tab as selected, but does not change which
                // scroll view is active.
                case UIState.roomsUIButtons:
                    friendTab.SetActive(true);
                    roomTab.SetActive(true);
                    topBarBG.SetActive(true);
                    codeInputScreen.SetActive(false);
                    roomsAndTablesScreen.SetActive(true);

                    friendTab.GetComponent<RawImage>().color = whiteTabColor;
                    friendTabText.color = purpleTabTextColor;
                    roomTab.GetComponent<RawImage>().color = purpleTabColor;
                    roomTabText.color = whiteTabColor;
                    break;

                // Switching to friends empties rooms and tables and unsubscribes channel events.
                case UIState.friendTab:
                    Globals.isShowingFriendsList = true;
                    RoomsManager.instance.clearRooms();
                    TablesManager.instance.clearTables();

                    roomsAndTablesScrollView.gameObject.SetActive(false);
                    friendsListScrollView.gameObject.SetActive(true);
                    
                    RoomsManager.instance.unsubscribeChannelEvents();

                    // If a room was open, this repeats leaveRoom's teardown but without reloading
                    // the lists or re-showing the promo background.
                    if (tablesScrollView.activeSelf) {
                        clearTableScrollView();
                        tablesScrollView.SetActive(false);
                        backButtonScrollViewTables.SetActive(false);
                        roomAndTableGroup.SetActive(true);
                        TablesManager.instance.tablesScrollViewContainerOpened = false;
                    }
                    
                    friendTab.GetComponent<RawImage>().color = purpleTabColor;
                    friendTabText.color = whiteTabColor;
                    roomTab.GetComponent<RawImage>().color = whiteTabColor;
                    roomTabText.color = purpleTabTextColor;
                    break;

                case UIState.roomTab:
                    Debug.Log("[UICollegeMenuController] UIState.roomTab"); ;

                    Globals.isShowingFriendsList = false;
                    friendsListScrollView.gameObject.SetActive(false);
                    roomsAndTablesScrollView.gameObject.SetActive(true);

                    // As in showCollegeMenuCanvas, lists are reloaded only when not inside a room;
                    // the promo background comes back with them, because joinRoom hides it and
                    // friendTab does not restore it.
                    if (!tablesScrollView.activeSelf) {
                        TablesManager.instance.loadTables();
                        RoomsManager.instance.loadRooms();

                        eventPromoBG.SetActive(true);
                    }

                    friendTab.GetComponent<RawImage>().color = whiteTabColor;
                    friendTabText.color = purpleTabTextColor;
                    roomTab.GetComponent<RawImage>().color = purpleTabColor;
                    roomTabText.color = whiteTabColor;
                    break;
                    
                case UIState.leaveTable:
                    break;

                default:
                    break;
            }
        }
    }
}
