/*
 * Shows one room in the rooms list. init stores the room and its user list, writes the name and
 * user count, and loads a photo; one frame later it copies the cell's size into its LayoutElement.
 * Tapping the cell joins the room through UICollegeMenuController and RoomsManager unless the room
 * already has six or more users. init has to run first, since the other methods read _room, _users
 * and _roomLayoutElement.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DorreRel {

public class RoomCell : MonoBehaviour {
	public TextMeshProUGUI channelName;
	public RawImage roomProfilePhoto;
	public TextMeshProUGUI usersCountText;
	public Room _room;

	public Transform userPhotoContainer;
	public GameObject userProfileImageMaskPrefab;
	public Texture defaultProfileImage;
	
	private string _roomName;
	private string _roomId;
	private List<User> _users;
	
	private LayoutElement _roomLayoutElement;
	
	/* INIT */

	public void init(Room room, List<User> users) {
		// RoomsManager parents this cell with SetParent, which keeps world scale by default and so
		// can change the local scale; this puts it back to 1.
		transform.localScale = new Vector3(1f, 1f, 1f);

		_room = room;
		_users = users;

		setInfo();
		setChannelURLPhoto();
		
		// Fetched here, before the coroutine starts, because _resizeRect uses it after its
		// one-frame wait.
		_roomLayoutElement = GetComponent<LayoutElement>();
		
		Timing.RunCoroutine(_resizeRect());
	}
	
	IEnumerator<float> _resizeRect() { // have to wait for 1 frame, for xx.rect to get correct info
		yield return Timing.WaitForOneFrame;
		// Copying sizeDelta gives the parent layout the cell's own size to read; for example a 300
		// by 120 sizeDelta becomes preferredWidth 300 and preferredHeight 120.
		_roomLayoutElement.preferredWidth = this.GetComponent<RectTransform>().sizeDelta.x;
		_roomLayoutElement.preferredHeight = this.GetComponent<RectTransform>().sizeDelta.y;
	}

	void setInfo() {
		_roomName = _room.roomName;
		_roomId = _room.roomId;
		
		channelName.text = _roomName;
		// The count comes from the list passed to init, not from the room object.
		usersCountText.text = _users.Count.ToString();
	}

	void setChannelURLPhoto() {
		// A room photo URL takes priority; otherwise the first user's photo is used, and with no
		// room URL and no users the image is left as it is.
		if (_room.roomUrlPhoto != "") {
			MediaController.instance.loadImage(roomProfilePhoto, _room.roomUrlPhoto);
		} else {
			// set channel profile photo
			if (_users.Count > 0) {
				MediaController.instance.loadImage(roomProfilePhoto, _users[0].urlPhoto);
			}
		}
	}
	
	/* USER UPDATE */

	void setUser(User user, string channelId) {
		// printing for debugging
		Debug.Log("[RoomCell] setUser userCount: " + this._users.Count);
		
		int hasUserResultIndex = -1;
		for (int i = 0; i < this._users.Count; i++) {
			if (this._users[i].userId == user.userId) {
				if (channelId != this._roomId) { // remove user if the event is not from this cell
					Destroy(userPhotoContainer.GetChild(i).gameObject);
				} else {
					hasUserResultIndex = i;
				}
			}
		}

		// don't show user if the event is not from this cell
		if (channelId != this._roomId) {
			return;
		}
		
		if (hasUserResultIndex != -1) { // don't create new obj if user already in the list
			GameObject userObj = userPhotoContainer.GetChild(hasUserResultIndex).gameObject;
			setUserProfilePhoto(user, userObj.transform);
		} else {
			GameObject userObjCell = (GameObject)Instantiate(userProfileImageMaskPrefab);
			userObjCell.transform.SetParent(userPhotoContainer);
			setUserProfilePhoto(user, userObjCell.transform);
			this._users.Add(user);
		}

		this.usersCountText.text = this._users.Count.ToString();
	}

	void removeUserByUserId(string userId) {
		int removeUserIndex = -1;
		for (int i = 0; i < this._users.Count; i++) {
			if (this._users[i].userId == userId) {
				removeUserIndex = i;
				this._users.RemoveAt(i);
				break;
			}
		}

		if (removeUserIndex != -1) {
			Debug.Log(removeUserIndex);
			
			GameObject userObjCell = userPhotoContainer.GetChild(removeUserIndex).gameObject;
			if (userObjCell != null) {
				Destroy(userObjCell);
			}
		}
	}

	void setUsers() {
		for (int i = 0; i < this._users.Count; i++) {
			GameObject userObjCell = userPhotoContainer.GetChild(i).gameObject;
			setUserProfilePhoto(this._users[i], userObjCell.transform);
		}
	}

	void setUserProfilePhoto(User user, Transform userObj) {
		RawImage userPhoto = userObj.GetComponent<RawImage>();

		// if user already has a profile picture, and it's not a preset default profile image
		if (user.urlPhoto != "" && userPhoto.GetComponent<RawImage>().texture != defaultProfileImage) {
			Destroy(userPhoto.GetComponent<RawImage>().texture);
		}
		
		MediaController.instance.loadImage(userPhoto, user.urlPhoto);
		userObj.localScale = new Vector3(1f, 1f, 1f);
	}
	
	public void updateRoom(User user, bool isOnline, string channelId, string state) {
	}
	
	/* ROOM EVENTS */
	
	public void onTapJoinRoom() {
		// Six or more users blocks the join without any feedback; for example 6 users returns
		// here, while 5 continues.
		if (_users.Count >= 6) {
			return;
		}
		
		TapticManager.Impact(ImpactFeedback.Medium);
		
		//load room
		UICollegeMenuController.instance.joinRoom();
		// The title below is set right after loadRoom is called, from the _roomName cached in
		// setInfo, without waiting for the room request.
		RoomsManager.instance.loadRoom(_room.roomId);
		RoomsManager.instance.updateRoomTitleText(_roomName);
	}
}

}
