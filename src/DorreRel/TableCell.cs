using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DorreRel {

public class TableCell : MonoBehaviour {
	public Channel _channel;

	public TextMeshProUGUI tableNameText;

	public Transform userPhotoContainer;
	public GameObject userProfileImageMaskPrefab;
	public Texture blankSeatProfileImage;
	public Texture defaultProfileTexture;

	public GridLayoutGroup tableGroupPhotoGridLayout;

    public string channelId;
    
    private string _channelName;
	[SerializeField]
	private List<User> _users;

    private LayoutElement _roomLayoutElement;
    
    // INIT

    void Awake() {
        // Hidden until _delay has sized the cell, so users never see it at the wrong size.
        this.gameObject.SetActive(false);
        setBlankProfileImages();
    }

    /// <summary>
    /// Every seat starts blank; HideAndDontSave marks a seat whose texture is the shared blank one
    /// and must not be destroyed.
    /// </summary>
    void setBlankProfileImages() {
        for (int i = 0; i < Config.MAXIMUM_NUM_OF_PLAYERS; i++) {
            // get the photo holder obj
            userPhotoContainer.transform.GetChild(i).GetChild(0).GetComponent<RawImage>().texture = blankSeatProfileImage;
            userPhotoContainer.transform.GetChild(i).GetChild(0).GetComponent<RawImage>().hideFlags = HideFlags.HideAndDontSave;
        }
    }

    public void init(Channel channel, List<User> users) {
		transform.localScale = new Vector3(1f, 1f, 1f);

		this._channel = channel;
		this._users = users;

		setInfo();
		setUsers();
	}

	void setInfo() {
		this._channelName = _channel.channelName;
        this.channelId = _channel.channelId;
		
		this.tableNameText.text = this._channelName;
		
		_roomLayoutElement = GetComponent<LayoutElement>();
		Timing.RunCoroutine(_delay());
	}

    // have to wait for 1 frame, for xx.rect to get correct info
    IEnumerator<float> _delay() {
        yield return Timing.WaitForOneFrame;
        
		float imageSize = 0f;
		// An instantiated "tableCell" prefab fits three photo rows per height; other cells divide
		// by 3.4, e.g. height 300 gives 100 or about 88.
		if (this.name == "tableCell(Clone)") {
			imageSize = userPhotoContainer.GetComponent<RectTransform>().rect.height / 3f;
        } else {
			imageSize = userPhotoContainer.GetComponent<RectTransform>().rect.height / 3.4f;
        }
		tableGroupPhotoGridLayout.cellSize = new Vector2(imageSize, imageSize);

		_roomLayoutElement.preferredWidth = this.GetComponent<RectTransform>().sizeDelta.x; // have to wait for 1 frame, for xx.rect to get correct info
		_roomLayoutElement.preferredHeight = this.GetComponent<RectTransform>().sizeDelta.y;

        // enable when necessary info is updated
        this.gameObject.SetActive(true);
    }

	// INIT USER

	void setUser(User user) {
		// override the profile pic if user exists
		for (int i = 0; i < this._users.Count; i++) {
			if (this._users[i].userId == user.userId) {
				this.setUserProfilePhoto(this._users[i], this.userPhotoContainer.transform.GetChild(i).GetChild(0).transform);
				return;
			}
		}
		
		// The new user's seat is the next index; above the seat limit the photo is skipped.
		int index = this._users.Count;
		if (index >= Config.MAXIMUM_NUM_OF_PLAYERS) { // if there's more users than MAXIMUM_NUM_OF_PLAYERS, don't show user
			return;
		}

		setUserProfilePhoto(user, this.userPhotoContainer.transform.GetChild(index).GetChild(0).transform);
	}

	void removeUser(User user) {
		int removeUserIndex = -1;
		for (int i = 0; i < this._users.Count; i++) {
			if (this._users[i].userId == user.userId) {
				removeUserIndex = i;
				this._users.RemoveAt(i);
				Debug.Log("[TableCell] removeUser");
				// Called with i, which equals removeUserIndex because of the break.
				setBlankSeatProfileImage(i);
				break;
			}
		}

		// reset the list photos
		if (removeUserIndex != -1) {
			// Users after the removed one shift up a seat, and the freed seats at the end are
			// blanked.
			for (int i = removeUserIndex; i < this._users.Count; i++) {
				setUserProfilePhoto(this._users[i], this.userPhotoContainer.transform.GetChild(i).GetChild(0).transform);
			}
			
			// reset the rest of cells to blank seat
			for (int i = this._users.Count; i < Config.MAXIMUM_NUM_OF_PLAYERS; i++) {
				setBlankSeatProfileImage(i);
			}
		}
	}

	void setBlankSeatProfileImage(int i) {
		RawImage photoHolder = this.userPhotoContainer.transform.GetChild(i).GetChild(0).GetComponent<RawImage>();
		
		// A downloaded texture is destroyed before the blank is set; the shared blank texture is
		// kept.
		if (photoHolder.hideFlags != HideFlags.HideAndDontSave) {
			photoHolder.hideFlags = HideFlags.None;
			Destroy(photoHolder.texture);
		}
		
		photoHolder.texture = blankSeatProfileImage;
       photoHolder.hideFlags = HideFlags.HideAndDontSave;
	}

    void setUsers() {
        for (int i = 0; i < this._users.Count; i++) {
           setUserProfilePhoto(this._users[i], this.userPhotoContainer.transform.GetChild(i).GetChild(0).transform);
        }
    }
    
    void setUserProfilePhoto(User user, Transform userObjCell) {
        RawImage userPhoto = userObjCell.GetComponent<RawImage>();
        if (user.urlPhoto == "") {
            Debug.Log("[MediaController] setUserProfilePhoto default profile image");
            
            MediaController.instance.setTexture(userPhoto, defaultProfileTexture, true);
        } else {
            MediaController.instance.loadImage(userPhoto, user.urlPhoto);
        }
       userObjCell.localScale = new Vector3(1f, 1f, 1f);
    }

	/* USER EVENT UPDATES */

	public void updateTable(User user, bool isOnline, string channelId, string state) { // net status change
		// Going offline or leaving removes the user; any other event shows them and adds them to
		// the list when not already there.
		if (isOnline == false || state == "leaveChannel") {
			removeUser(user);
		} else {
			bool isListed = this._users.Exists(u => u.userId == user.userId);
			setUser(user);
			if (!isListed) {
				this._users.Add(user);
			}
		}
	}

	/*-------*/
	/* TABLE */
	/*-------*/
	
	public void onTapJoinTable() {
		TapticManager.Impact(ImpactFeedback.Medium);
		
		// Tapping the current table only closes the friends list and never rejoins.
		if (Globals.channelId == this.channelId) { // if already in the same channel
			Debug.Log("[TableCell] onTapJoinTable already in table");
			UILobbyController.instance.HideFriendsList();
			return;
		}
		
		// a table can have six users
		// if channel user is more than six, return
		if (this._users.Count >= Config.MAXIMUM_NUM_OF_PLAYERS) {
			Debug.Log("[TableCell] onTapJoinTable room is full");
			return ;
		}

		Timing.RunCoroutine(_joiningTable());
	} 
	
	IEnumerator<float> _joiningTable() {
		// Each step waits a frame so the menu switch and frame sending start before the room join.
		yield return Timing.WaitForOneFrame;
		
		UICollegeMenuController.instance.joinTable();
		
		DorreRelRoom.instance.isSendFrame = true; // start sending frames for video chat
		
		yield return Timing.WaitForOneFrame;
		
		// join the table
		DorreRelRoom.instance.joinPublicRoom(channelId, _channelName);
		
		// clear rooms and tables menu
		clearRoomsAndTables();

		// show new friends list view, show events bottom nav
		UILobbyController.instance.HideFriendsList();

		UIGameInstructionsController.instance.showLobbyToolTips();
	}
	
	/// <summary>
	/// Also unsubscribes, since the table lists that needed channel events are gone.
	/// </summary>
	void clearRoomsAndTables() {
		TablesManager.instance.clearTables();
		RoomsManager.instance.clearRooms();
		RoomsManager.instance.unsubscribeChannelEvents();
	}
}

}
