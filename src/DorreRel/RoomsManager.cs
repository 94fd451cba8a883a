/*
 * Drives the rooms menu. It fetches the user's channel filter, requests the rooms for it, and
 * fills roomContainer with one RoomCell per room, or shows the general public buttons when there
 * are none. Tapping a room calls loadRoom, which builds a TableCell per channel and subscribes to
 * those channels' events. Globals.clubFilter carries the active filter between showRooms,
 * loadRooms and code entry, and instance is set only once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MEC;
using TMPro;

namespace DorreRel {

public class RoomsManager : MonoBehaviour {

	/// <summary>
	/// Null until this component's Start runs, so callers that run earlier cannot reach the
	/// manager.
	/// </summary>
	public static RoomsManager instance;

	public GameObject roomsTitleText;
	public GameObject roomCell;
    public ScrollRectEx roomsScrollView;

    public Transform roomContainer;

    public GameObject tableCell;
    public GameObject tableCellScrollView;

    public Transform tableScrollViewContainer;

    public GameObject codeInputScreen;
    public GameObject invalidCodeText;
    
    public GameObject loadingBoxOverlayCanvas;

    public TextMeshProUGUI collegeTitleWhitePink;

    [Header("Loading animation")]
    public GameObject loadingRoomAnimation;
    public GameObject joiningRoomLoadingAnimation;

    [Header("Code Input")] 
    public TMP_InputField codeInputField;
    
	// private
    private string _channelFilterName = "";
    
    private List<Room> _rooms = new List<Room>();
    private List<Channel> _roomEventChannels = new List<Channel>();

    private List<Channel> _roomsEventChannels = new List<Channel>();
		
	/* INIT */

	void Start() {
		instance = this;

		setKeyboardControlSettings();
		addListeners();
	}
		
	void setKeyboardControlSettings() {

	}

	void addListeners() {
		// Removed again in OnDestroy so EventManager stops calling onEventStatus on a destroyed
		// manager.
		EventManager.instance.eventStatus.AddListener(onEventStatus);
	}

	void OnDestroy() {
		EventManager.instance.eventStatus.RemoveListener(onEventStatus);
	}

    /// <summary>
    /// Only the first filter returned is used. With no filters, or on error, the rooms are shown
    /// unfiltered, so the menu is filled in either way.
    /// </summary>
    public void init() {
        NetworkAPIManager.getChannelFiltersByUserId(delegate (List<ChannelFilter> channelFilters) {
            Debug.Log("[RoomsManager] channelFilters count: " + channelFilters.Count);

            if (channelFilters.Count == 0) {
                showRooms();
            } else {
                showRooms(channelFilters[0]);
            }
        }, delegate (string error) {
            Debug.Log("[RoomsManager] init error");
            showRooms();
        });
    }

	/* GET, PROCESS, LOAD ROOMS */

    public void showRooms(ChannelFilter channelFilter = null) {
        // The filter and its name are reset on every call, so calling showRooms with no argument
        // clears any earlier filter.
        Globals.clubFilter = channelFilter != null ? channelFilter.channelFilter : "";
        _channelFilterName = channelFilter != null ? channelFilter.channelFilterName : "";
        Debug.Log("[RoomsManager] showRooms roomFilter: " + Globals.clubFilter);
        
        var data = new Dictionary<string, object>();
        if (Globals.clubFilter != "") {
            data.Add("roomFilter", Globals.clubFilter);
        }

        NetworkAPIManager.getRooms(data, delegate (List<Room> rooms) {
            Debug.Log("[RoomsManager] getRoomsCount count: " + rooms.Count);

            // In both branches the splash is hidden after 2 seconds; the branches differ only in
            // which button set is shown and in Globals.isShowRooms.
            if (rooms.Count == 0) {
                Globals.isShowRooms = false;
                showGeneralPublicUserUI();
                DorreRelRoom.instance.hideLoadingSplash(2f);
                return;
            } else {
                Globals.isShowRooms = true;
                showRoomsMenuUI();
                DorreRelRoom.instance.hideLoadingSplash(2f);
            }
            
            // rooms is non-empty here because the empty case returned above, so rooms[0] is valid.
            // A name from the fetched filter takes priority over the room's.
            _channelFilterName = _channelFilterName != "" ? _channelFilterName : rooms[0].roomFilterName;
            
            updateCollegeRoomTitleText();
            UICollegeMenuController.instance.initializeRoomsAndTables();
        
            renderRooms(rooms);
        }, delegate (string error) {
            Debug.Log("[RoomsManager] loadRooms Error: " + error);
            Globals.isShowRooms = false;
            showGeneralPublicUserUI();
            DorreRelRoom.instance.hideLoadingSplash(2f);
        });
        
        // This line follows the getRooms call itself, not its callbacks, so the overlay is hidden
        // when the request is issued rather than when the rooms arrive.
        loadingBoxOverlayCanvas.SetActive(false);
    }

    /// <summary>
    /// Refreshes the list with the filter already in Globals.clubFilter. The scroll view stays
    /// disabled and the loading animation visible until the empty, error or rendering path turns
    /// them back.
    /// </summary>
    public void loadRooms() {
        Debug.Log("[RoomsManager] loadRooms");

        this.roomsScrollView.enabled = false;
        loadingRoomAnimation.SetActive(true);
        
        var data = new Dictionary<string, object>();
        if (Globals.clubFilter != "") {
            data.Add("roomFilter", Globals.clubFilter);
        }

        NetworkAPIManager.getRooms(data, delegate (List<Room> rooms) {
            Debug.Log("[RoomsManager] loadRooms count: " + rooms.Count);

            // An empty result keeps the existing cells, and the loading animation is hidden and
            // the scroll view enabled again.
            if (rooms.Count == 0) {
                Debug.Log("[RoomsManager] getRooms no rooms");
                this.roomsScrollView.enabled = true;
                loadingRoomAnimation.SetActive(false);
            } else {
                renderRooms(rooms);
            }
        }, delegate (string error) {
            Debug.Log("[RoomsManager] loadRooms Error: " + error);
            this.roomsScrollView.enabled = true;
            loadingRoomAnimation.SetActive(false);
        });
    }


    // RENDER ROOMS
    void renderRooms(List<Room> rooms) {
        // Stored before the old cells are cleared; the cells are rebuilt from this list one frame
        // later in _loadingRooms.
        this._rooms = rooms;
        
        int roomsCount = rooms.Count;

        UILobbyController.instance.hideToolbar();

        // clear out existing room gameobjects
        clearRooms();
        
        // The coroutine yields before creating anything, so loadTables below runs before the new
        // room cells exist.
        Timing.RunCoroutine(_loadingRooms(roomsCount, rooms));
        
        TablesManager.instance.loadTables();
    }

    IEnumerator<float> _loadingRooms(int roomsCount, List<Room> rooms) {
        // Destroy calls made by clearRooms complete at the end of the frame, so after this wait
        // the old cells are gone before new ones are parented.
        yield return Timing.WaitForOneFrame;

        if (roomsCount == 0) {
            showGeneralPublicUserUI();
            yield break;
        }

        // configure and store the gameobject as a prefab/variable to be set later
        for (int i = 0; i < roomsCount; i++) {
            Debug.Log("[RoomsManager] loadRooms channel: " + rooms[i].stringify());

            GameObject roomObjCell = (GameObject)Instantiate(roomCell);
            roomObjCell.transform.SetParent(roomContainer);

            // Each cell gets the room and that room's own user list, which RoomCell keeps by
            // reference.
            roomObjCell.GetComponent<RoomCell>().init(rooms[i], rooms[i].users);
        }

        this.roomsScrollView.enabled = true;
        loadingRoomAnimation.SetActive(false);
    }

    void showGeneralPublicUserUI() {
        UICollegeMenuController.instance.showGeneralPublicUIButtons();
    }

    void showRoomsMenuUI() {
        UICollegeMenuController.instance.showRoomsUIButtons();
        UICollegeMenuController.instance.loadChatEventPromo();
    }

    public void updateCollegeRoomTitleText() {
        this.collegeTitleWhitePink.text = _channelFilterName;
        // Every direct child of the title must carry a TextMeshProUGUI; otherwise GetComponent
        // returns null and setting text throws.
        foreach (Transform child in this.collegeTitleWhitePink.transform) {
            child.GetComponent<TextMeshProUGUI>().text = _channelFilterName; // MUST BE IN THIS SPECIFIC ORDER
        }
    }

	public void updateRoomTitleText(string roomName) {
        this.collegeTitleWhitePink.text = roomName;

        foreach (Transform child in this.collegeTitleWhitePink.transform) {
            child.GetComponent<TextMeshProUGUI>().text = roomName; // MUST BE IN THIS SPECIFIC ORDER
        }
    }

    /* GET, PROCESS, LOAD ROOM */

    public void loadRoom(string roomId) {
        joiningRoomLoadingAnimation.SetActive(true);

		var data = new Dictionary<string, object>();
		data.Add("roomId", roomId);
		
		// Assigned before the request, so it holds the new room id even if getRoom fails.
		Globals.localRoomId = roomId; // for new presence system

		NetworkAPIManager.getRoom(data, delegate(Room room) {
            Debug.Log("[RoomsManager] loadRoom room: " + room.stringify());
            Debug.Log("[RoomsManager] loadRoom count: " + room.channels.Count);

			// configure and store the gameobject as a prefab/variable to be set later
			for (int i = 0; i < room.channels.Count; i++) {
			    // One TableCell per channel, each initialised with that channel's users; a
			    // TableCell stays inactive until its own one-frame layout pass has run.
			    GameObject tableObjCell = (GameObject)Instantiate(tableCellScrollView);
                tableObjCell.transform.SetParent(tableScrollViewContainer);

                tableObjCell.GetComponent<TableCell>().init(room.channels[i], room.channels[i].users);
			}

			// clear rooms
            clearRooms();
            TablesManager.instance.clearTables();
            
            // keep track of channels to subscribe to channel events
            _roomEventChannels = room.channels;

            // subscribe to channel events
            subscribeChannelEvents(room.channels);
			
            joiningRoomLoadingAnimation.SetActive(false);
		}, delegate(string error) {
			Debug.Log("[RoomsManager] testGetRoom Error: " + error);
			joiningRoomLoadingAnimation.SetActive(false);
		});
    }

    /* USER EVENTS */

    public void subscribeChannelEvents(List<Channel> channels) {
        // An empty list returns before any network call, so no subscription is made.
        if (channels.Count == 0) {
            Debug.Log("[RoomsManager] subscribeChannelEvents count is zero");
            return;
        }
        
        // Builds a comma-separated id list; for example channels c1, c2 and c3 produce "c1,c2,c3".
        // There is no trailing comma because the separator is added only before items after the
        // first.
        string channelIds = "";
        for (int i = 0; i < channels.Count; i++) {
            if (i > 0) {
                channelIds += ",";
            }
            channelIds += channels[i].channelId;
        }
        
        Debug.Log("[RoomsManager] subscribeChannelEvents channelIds: " + channelIds);

        NetworkAPIManager.subscribeChannelEvents(channelIds, delegate(bool isSuccess) {
            Debug.Log("[RoomsManager] subscribeChannelEvents success");
        }, delegate(string error) {
            Debug.Log("[RoomsManager] subscribeChannelEvents error");
        });
    }

    public void unsubscribeChannelEvents() {
        NetworkAPIManager.unsubscribeChannelEvents(delegate(bool isSuccess) {
            Debug.Log("[RoomsManager] unsubscribeChannelEvents success");
        }, delegate(string error) {
            Debug.Log("[RoomsManager] unsubscribeChannelEvents error");
        });
    }

    /* CLEAR */

    public void clearRooms() {
        // Children named "space" are kept; every other child is destroyed, and that destruction
        // completes at the end of the frame.
        foreach (Transform child in this.roomContainer) {
            if (child.name != "space") {
                Destroy(child.gameObject);
            }
        }
    }

	/*----------*/
    /* CALLBACK */
    /*----------*/
	
	void onEventStatus(EventData eventData) {
		Debug.Log("[RoomManager] onEventStatus: " + eventData.stringify());

		var eventDataJsonObj = eventData.data;
		string state = Parser.getString(eventDataJsonObj, "state", "");
		string userId = Parser.getString(eventDataJsonObj, "userId", "");
		bool isOnline = Parser.getBoolean(eventDataJsonObj, "isOnline", false);
		string channelId = Parser.getString(eventDataJsonObj, "channelId", "");
		
		if (userId == "") {
			return;
		}
		
		// need to re-load everything for some reason - maybe because we removed the user earlier before getting the user from the event?
		var data = new Dictionary<string, object>();
		data.Add("userId", userId);
		// The user is fetched before any cell is touched, so cells update only if this request
		// succeeds; on error the event is only logged.
		NetworkAPIManager.getUser(data, delegate(User user) {
			Debug.Log("[RoomsManager] onEventStatus getUser");

			// A leaveChannel event about the signed-in user stops here; other events about that
			// user still reach the cells.
			if (state == "leaveChannel") {
				if (userId == Globals.user.userId) { // if user is me, just let self-user model handle all the update - return
					return;
				}
			}

			// Only children with a RoomCell get the update; the "space" child and any child
			// without one are skipped.
			foreach (Transform child in this.roomContainer) {
				if (child.name == "space") {
					continue;
				}
				
				RoomCell roomCell = child.gameObject.GetComponent<RoomCell>();
				
				if (roomCell != null) {
					roomCell.updateRoom(user, isOnline, channelId, state);
				}
			}
		}, delegate(string error) {
			Debug.Log("[RoomCell] updateUsers error");
		});
	}

	void OnApplicationQuit() {
		Debug.Log("[RoomsManager] onApplicationQuit unsubscribeChannelEvents");
		
		// only for registered users
		if (Globals.isUserSession()) {
			unsubscribeChannelEvents();
		}
	}

    public void onTapEnterCodeInputField() {
        invalidCodeText.SetActive(false);
        loadingBoxOverlayCanvas.SetActive(true);
        
        var channelFilter = new ChannelFilter();
        // The code is lowercased before it is sent, and the same lowercased text becomes
        // Globals.clubFilter on success.
        channelFilter.channelFilter = this.codeInputField.text.ToLower();
        
        NetworkAPIManager.addChannelFilterUser(channelFilter, delegate(bool isSuccess) {
            Debug.Log("[RoomsManager] addChannelFilterUser success");
            Globals.clubFilter = this.codeInputField.text.ToLower();
            // init fetches the filters again and calls showRooms, which hides the loading overlay
            // shown above.
            init();
        }, delegate(string error) {
            Debug.Log("[RoomsManager] addChannelFilterUser error");
            // On error the overlay is hidden, the invalid-code text is shown, and
            // Globals.clubFilter keeps its earlier value.
            loadingBoxOverlayCanvas.SetActive(false);
            invalidCodeText.SetActive(true);
        });
    }
}

}
