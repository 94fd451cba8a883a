/*
 * Drives one row of a recycling user list. The row shows a user, plus any users added to the same
 * row, with name, photo, online and same-channel status, an unread badge, and friend, invite,
 * join, wave or unblock buttons. init stores the user, clears grouped users and calls setInfo,
 * which applies friend, online, here, invite and message state in that order, so the invite step
 * can hide buttons the online step showed. Taps send requests through NetworkAPIManager or
 * DorreRelRoom, and EventManager events update or destroy the row when they concern its user.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DorreRel{
public class UserCell : RecyclingListViewItem {

	public GameObject profilePhoto;
	public RawImage profileImage;
	public TextMeshProUGUI username;
	public TextMeshProUGUI fullName;
	public TextMeshProUGUI isOnlineText;
	public TextMeshProUGUI channelIdText;
	public GameObject greenDot;
	public GameObject addFriendButton;
	public GameObject joinFriendButton;
	public GameObject hereButton;
	public GameObject waveButton;
	public GameObject unblockButton;
	public GameObject acceptInviteButton;
	public GameObject declineInviteButton;
	public GameObject pending;
	public GameObject added;
	public Animator handWave;
	public Texture defaultProfileImage;

	public GameObject messageNotification;
	public TextMeshProUGUI numberOfMessagesText;

	public User _user;
	private bool _isFriend = false;
	private bool _isOnline = false;
	private bool _isSearch = false;
	private bool _isOnlineProfileImage = false;

	/// <summary>
	/// Extra users shown in this same row. They only change the names, height and labels once add
	/// is followed by another setInfo call, because init clears this list before running setInfo.
	/// </summary>
	private List<User> _users = new List<User>();

	/// <summary>
	/// The profile photo is the only button not wired here, because init manages it and search mode
	/// removes it.
	/// </summary>
	void Start () {
		// Add Event Listeners
		addFriendButton.GetComponent<Button>().onClick.AddListener(onTapInviteFriend);
		hereButton.GetComponent<Button>().onClick.AddListener(onTapHere);
		joinFriendButton.GetComponent<Button>().onClick.AddListener(onTapJoinFriend);
		waveButton.GetComponent<Button>().onClick.AddListener(onTapWaveFriend);
		acceptInviteButton.GetComponent<Button>().onClick.AddListener(onTapAcceptInvite);
		declineInviteButton.GetComponent<Button>().onClick.AddListener(onTapDeclineInvite);
		unblockButton.GetComponent<Button>().onClick.AddListener(onTapUnblockUser);

		// Add Listener for events
		EventManager.instance.eventStatus.AddListener(onEventStatus);
		EventManager.instance.eventRemoveFriend.AddListener(onEventRemoveFriend);
		EventManager.instance.eventInvite.AddListener(onEventInvite);
		EventManager.instance.eventBlock.AddListener(onEventBlock);
	}

	void OnDestroy() {
		// Remove Listeners for events
		EventManager.instance.eventStatus.RemoveListener(onEventStatus);
		EventManager.instance.eventRemoveFriend.RemoveListener(onEventRemoveFriend);
		EventManager.instance.eventInvite.RemoveListener(onEventInvite);
		EventManager.instance.eventBlock.RemoveListener(onEventBlock);

		// Remove Event Listeners
		addFriendButton.GetComponent<Button>().onClick.RemoveListener(onTapInviteFriend);
		hereButton.GetComponent<Button>().onClick.RemoveListener(onTapHere);
		profilePhoto.GetComponent<Button>().onClick.RemoveListener(onTapProfilePhoto);
		joinFriendButton.GetComponent<Button>().onClick.RemoveListener(onTapJoinFriend);
		waveButton.GetComponent<Button>().onClick.RemoveListener(onTapWaveFriend);
		unblockButton.GetComponent<Button>().onClick.RemoveListener(onTapUnblockUser);
		acceptInviteButton.GetComponent<Button>().onClick.RemoveListener(onTapAcceptInvite);
		declineInviteButton.GetComponent<Button>().onClick.RemoveListener(onTapDeclineInvite);
	}
	
	public void init(User user, bool isSearch = false, bool isHidden = false){
		_user = user;
		_isSearch = isSearch;
		clear();
		setInfo();

		// Removing the listener before adding it keeps a reused row from stacking duplicate photo
		// listeners across repeated init calls.
		profilePhoto.GetComponent<Button>().onClick.RemoveListener(onTapProfilePhoto);
		profilePhoto.GetComponent<Button>().onClick.AddListener(onTapProfilePhoto);

		// Search rows show the username under the full name, at y offsets 8 and -15. They also
		// hide the online label and stop the photo from opening the profile.
		if (isSearch){
			isOnlineText.text = "";
			username.gameObject.SetActive(true);
			fullName.GetComponent<RectTransform>().anchoredPosition = new Vector2(fullName.GetComponent<RectTransform>().anchoredPosition.x, 8);
			username.GetComponent<RectTransform>().anchoredPosition = new Vector2(username.GetComponent<RectTransform>().anchoredPosition.x, -15);
			profilePhoto.GetComponent<Button>().onClick.RemoveListener(onTapProfilePhoto);
		}
		if (isHidden){
			setIsHidden(isHidden);
		}
	}

	public void setIsHidden(bool isHidden){
		gameObject.SetActive(!isHidden);
	}
	
	public void add(User user){
		_users.Add(user);
	}

	public void remove(string userId){
		// Removes the first member whose userId matches and then stops; an unknown id leaves the
		// list unchanged.
		for(int i = 0; i < _users.Count; i++){
			if (userId == _users[i].userId){
				_users.Remove(_users[i]);
				return;
			}
		}
	}

	public void clear(){
		// A downloaded photo texture is destroyed to release its memory, but the shared default
		// texture never is.
		if ( _isOnlineProfileImage && profileImage.texture != defaultProfileImage){
			// Free up memory
			Destroy(profileImage.texture);
		}
		_users.Clear();
	}

	void dispose(){
		clear();
		Destroy(this.gameObject);
	}

	public void setInfo(){
		fullName.text = getFullName();
		username.text = getUsername();
		setUserCellHeight();
		// An empty urlPhoto leaves the flag as it is. A non-empty one first frees any previously
		// downloaded texture, then sets the flag so a later clear or setInfo frees this one.
		if (_user.urlPhoto != ""){
			if ( _isOnlineProfileImage && profileImage.texture != defaultProfileImage){
				// Free up memory
				Destroy(profileImage.texture);
			}
			_isOnlineProfileImage = true;
		}
		MediaController.instance.loadImage(profileImage, _user.urlPhoto);
		setIsFriend(_user.isFriend);
		setIsOnline(_user.isOnline, true);
		// The here flag is true when this user's stored channel equals Globals.channelId.
		setIsHere(_user.channelId, _user.isOnline, _user.channelId == Globals.channelId, false);
		setInvite(_user.isInvite);
		setMessages(_user.messages);
	}

	private void setMessages(int numOfMessages){
		// Search rows never show the badge; other rows show it with the count only when the count
		// is above zero.
		if (_isSearch){
			return;
		}
		if (numOfMessages > 0){
			messageNotification.SetActive(true);
			numberOfMessagesText.text = numOfMessages.ToString();
		}else{
			messageNotification.SetActive(false);
		}
	}

	public User getUser(){
		return _user;
	}

	string getFullName(){
		// Joins the main name and each grouped user's name with newlines: "A" with grouped users
		// "B" and "C" gives "A\nB\nC". An empty main name gets no leading newline.
		string nameString = _user.name;
		int count = _users.Count;
		for (int i = 0; i < count; i++){
			if (nameString != "") {
				nameString += "\n";
			}
			nameString += _users[i].name;
		}
		return nameString;
	}

	void setUserCellHeight(){
		// Height grows with grouped users: 0 or 1 gives 100, 2 gives 120, 3 gives 160 and 4 gives
		// 180. Beyond that each extra user adds 40, so 6 gives (6 - 4) * 40 + 180 = 260. The width
		// is fixed at 600.
		int numUser = _users.Count;
		// Default is 100
		float height = 100;
		if (numUser == 2) {
			height = 120;
		}else if (numUser == 3){
			height = 160;
		}else if (numUser == 4){
			height = 180;
		}else if (numUser > 4){
			height = (numUser - 4) * 40 + 180;
		}
		GetComponent<RectTransform>().sizeDelta = new Vector2(600, height);
	}

	string getUsername(){
		if (_users.Count > 0){
			return "";
		}
		return _user.username;
	}

	void onTapInviteFriend() {
		TapticManager.Impact(ImpactFeedback.Heavy);
		// The button swaps to the pending marker before the request is sent; both callbacks only
		// log, so that state stays whatever the reply.
		addFriendButton.SetActive(false);
		pending.SetActive(true);

		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"invitedUserId", _user.userId}
		};

		// Send Invite Requet
		NetworkAPIManager.inviteFriend(parameters,
		(bool isSuccess) =>{
			Debug.Log("[usercell] successfully added friend");
		},
		(string error) =>{
			Debug.Log("[usercell] error adding friend");
		});

	}

	void onTapJoinFriend(){
		TapticManager.Impact(ImpactFeedback.Medium);
		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"friendUserId", _user.userId}
		};

		// Send Get Channel Request
		DorreRelRoom.instance.joinFriend(_user.userId,
		(bool isSuccess) =>{
			Debug.Log("[UserCell] joinFriendSuccess");
			Dictionary<string, object> data = new Dictionary<string, object>(){
				{"channelId", _user.channelId},
				{"isHere", true}
			};
			EventManager.instance.eventStatus.Invoke(new EventData(){data = data});
			GamesController.instance.enableGamesListButtonCooldown();
			if (Globals.isShowingCollegeMenu) { UICollegeMenuController.instance.hideCollegeMenuCanvas(); }
		},
		(string error) =>{
			Debug.Log("[UserCell] joinFriendError");
			UILobbyController.instance.enableLoadingBoxOverlayCanvas(false);
		});
	}

	void onTapHere(){
		UILobbyController.instance.HideFriendsList();
	}

	void onTapWaveFriend(){
		// Restarts the wave animation from its first frame on every tap.
		handWave.GetComponent<Animator>().Play("handWave",-1,0f);
		TapticManager.Impact(ImpactFeedback.Heavy);
		DorreRelRoom.instance.waveFriend(_user.userId,
		(bool isSuccess) =>{
			Debug.Log("[UserCell] onTapWaveFriend success");
			AnalyticsManager.tapButton("userWaved");
			// The chat message goes out only after the wave succeeds, and its own success then
			// opens this user's profile.
			sendWaveMessage();
		},
		(string error) =>{
			Debug.Log("[UserCell] onTapWaveFriend error");
		});
	}

	void sendWaveMessage(){
		string waveString = Globals.user.name + " said hey to " + _user.name + "!";

		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"toUserId", _user.userId},
			{"message", waveString}
		};

		// Send Send Message Requet
		NetworkAPIManager.sendMessage(parameters,
		(bool isSuccess) =>{
			Debug.Log("[UserCell] sendWaveMessageSuccess");
			UILobbyController.instance.ontTapOpenUserProfile(_user);
		},
		(string error) =>{
			Debug.Log("[UserCell] sendWaveMessage Error");
		});
	}
	
	public void onTapProfilePhoto(){
		messageNotification.SetActive(false);
		UILobbyController.instance.ontTapOpenUserProfile(_user);
		TapticManager.Impact(ImpactFeedback.Light);
	}

	public void onTapAcceptInvite(){
		TapticManager.Impact(ImpactFeedback.Medium);
		// dispose removes the row at once. Unity's Destroy only takes effect at the end of the
		// frame, and _user stays readable in this method and its callbacks.
		dispose();
		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"invitingUserId", _user.userId},
			{"isAcceptInvite", true}
		};

		// Send Set Invite Requet
		NetworkAPIManager.setInvite(parameters,
		(bool isSuccess) =>{
			FriendsManager.instance.showFriends();
		},
		(string error) =>{
			Debug.Log("show error accepting friend invite");
		});
	}

	public void onTapDeclineInvite(){
		TapticManager.Impact(ImpactFeedback.Light);
		dispose();
		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"invitingUserId", _user.userId},
			{"isAcceptInvite", false}
		};

		// Send Set Invite Requet
		NetworkAPIManager.setInvite(parameters,
		(bool isSuccess) =>{
		},
		(string error) =>{
			Debug.Log("show error declining friend invite");
		});
	}

	public void onTapUnblockUser(){
		TapticManager.Impact(ImpactFeedback.Medium);
		dispose();
		// Send Set Invite Requet
		NetworkAPIManager.removeBlock(_user.userId,
		(bool isSuccess) =>{
			Debug.Log("[UserCell] Succesfully removed blocked user");
		},
		(string error) =>{
			Debug.Log("[UserCell] Error removing blocked user");
		});
	}

	void setIsOnline(bool isOnline, bool hasFocus = true){
		// Stored so onEventStatus can re-apply the last known online state when another user
		// leaves this row's channel.
		_isOnline = isOnline;
		if (_isFriend){
			// An online friend gets the join button, the green dot and an Online label, which
			// stays blank for grouped rows, and the row moves to sibling index 1. An offline
			// friend gets the wave button instead.
			if (isOnline && hasFocus) {
				isOnlineText.text = _users.Count > 0 ? "" : "Online";
				waveButton.SetActive(false);
				joinFriendButton.SetActive(true);
				greenDot.SetActive(true);
				transform.SetSiblingIndex(1);
			}else{
				isOnlineText.text = "";
				joinFriendButton.SetActive(false);
				greenDot.SetActive(false);
				waveButton.SetActive(true);
			}
			addFriendButton.SetActive(false);
		}else{
			// Non-friends always get the add button; the label reads Online only for an online,
			// ungrouped row.
			isOnlineText.text = (_users.Count > 0 || !isOnline) ? "" : "Online";
			joinFriendButton.SetActive(false);
			waveButton.SetActive(false);
			addFriendButton.SetActive(true);
		}
	}

	public bool isInCell(string userId){
		if (_user.userId == userId){
			return true;
		}
		for (int i = 0; i < _users.Count; i++){
			if (_users[i].userId == userId){
				return true;
			}
		}
		return false;
	}

	void setIsHere(string channelId, bool isOnline, bool isHere = false, bool isSelfLeftChannel = false){
		// A leave notice hides the here button only when the channel is Globals.channelId.
		if (isSelfLeftChannel){
			if (channelId == Globals.channelId){
				hereButton.SetActive(false);
			}
		}else{
			// The check reads the channel stored before this call, so a row whose user had no
			// channel leaves the here button untouched. The new channel is stored afterwards and
			// shown in channelIdText.
			if (_user.channelId != ""){
				hereButton.SetActive(isHere);
			}
			_user.channelId = channelId;
		}
		channelIdText.text = _user.channelId;
	}

	public void setInvite(bool isInvite){
		// A pending invite shows only accept and decline, hides the online indicators and uses the
		// same name layout as search rows.
		acceptInviteButton.SetActive(isInvite);
		declineInviteButton.SetActive(isInvite);
		if (isInvite){
			addFriendButton.SetActive(false);
			joinFriendButton.SetActive(false);
			hereButton.SetActive(false);
			waveButton.SetActive(false);
			isOnlineText.text = "";
			greenDot.SetActive(false);
			username.gameObject.SetActive(true);
			fullName.GetComponent<RectTransform>().anchoredPosition = new Vector2(fullName.GetComponent<RectTransform>().anchoredPosition.x, 8);
			username.GetComponent<RectTransform>().anchoredPosition = new Vector2(username.GetComponent<RectTransform>().anchoredPosition.x, -15);
		}
	}

	void setIsFriend(bool isFriend){
		_isFriend = isFriend;
	}

	/// <summary>
	/// Leaves unblock as the only visible action.
	/// </summary>
	public void showBlockButton(){
		hideAllButtons();
		unblockButton.SetActive(true);
	}

	void hideAllButtons(){
		addFriendButton.SetActive(false);
		joinFriendButton.SetActive(false);
		hereButton.SetActive(false);
		waveButton.SetActive(false);
		acceptInviteButton.SetActive(false);
		declineInviteButton.SetActive(false);
		unblockButton.SetActive(false);
	}

	void onEventStatus(EventData eventData){
		object dataObj = eventData.data;
		string state = Parser.getString(dataObj, "state", "");
		string userId = Parser.getString(dataObj, "userId", "");
		bool isOnline = Parser.getBoolean(dataObj, "isOnline", false);
		bool isHere = Parser.getBoolean(dataObj, "isHere", false);
		bool isSelfLeftChannel = Parser.getBoolean(dataObj,"isSelfLeftChannel",false);
		string channelId = Parser.getString(dataObj, "channelId", "");
		// Runs for any user's event: a here notice for the channel this row's user is in marks the
		// row as here.
		if (isHere && _user.channelId == channelId){
			setIsHere(channelId, true, true);
		}

		if (_user.userId == userId){
			// For this row's user, leaving a channel marks the row offline. Any other state copies
			// the channel and online flag from the event and recomputes here against
			// Globals.channelId.
			if (state == "leaveChannel") {
				setIsOnline(false, true);
			} else {
				_user.channelId = channelId;
				setIsOnline(isOnline, true);
				setIsHere(channelId, isOnline, channelId == Globals.channelId);
			}
		}else{
			// If another user left the cell's channel, update here button
			if (isSelfLeftChannel && channelId == _user.channelId){
				setIsOnline(_isOnline, true);
				setIsHere(channelId, _isOnline, false, true);
			}
		}
	}

	void onEventRemoveFriend(string userId){
		if (_user.userId == userId) {
			clear();
			Destroy(this.gameObject);
		}
	}

	void onEventBlock(EventData eventData){
		string blockUserId = Parser.getString(eventData.data, "blockUserId", "");
		Debug.Log("UserCell onEventBlock parent name: "  + transform.parent.name);
		// Only rows whose parent is named friendsListContent are removed, so rows for the same
		// user under other parents stay.
		if (_user.userId == blockUserId && transform.parent.name == "friendsListContent"){
			clear();
			Destroy(this.gameObject);
		}
	}

	void onEventInvite(EventData eventData){
		object dataObj = eventData.data;
		string userId = Parser.getString(dataObj, "userId", "");
		string state = Parser.getString(dataObj, "state", "");
		string invitingUserId = Parser.getString(dataObj, "invitingUserId", "");
		string invitedUserId = Parser.getString(dataObj, "invitedUserId", "");

		if (_isSearch) {
			Debug.Log("[UserCell] onEventInvite" + Json.Serialize(dataObj));
		}

		// For "friend", the row for the inviter or userId shows added. For "inviting", the row for
		// the invited user clears both markers. For "unfriend", the row for userId is disposed.
		if ( state == "friend") {
			if (invitingUserId == _user.userId  ||
					userId == _user.userId){
				pending.SetActive(false);
				added.SetActive(true);
			}
		}else if (state == "inviting"){
			if (invitedUserId == _user.userId){
				pending.SetActive(false);
				added.SetActive(false);
			}
		}else if (state == "unfriend"){
			if (userId == _user.userId){
				dispose();
			}
		}
	}

}

}
