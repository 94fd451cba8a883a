/*
 * Profile panel for one user, published as the static instance when Start runs. init fills the
 * name, @username and photo and asks UIMessagesController to show that user's messages. Update
 * sends a typed message on Enter. The remove and block actions close the profile and notify
 * UserCell rows through EventManager.
 */
using System.Collections.Generic;
using UnityEngine;
using static DorreRel.Delegate;
using UnityEngine.UI;
using TMPro;

namespace DorreRel{
public class UserProfile : MonoBehaviour {

public static UserProfile instance;

	public GameObject blockAndRemovePage;
	public TextMeshProUGUI username;
	public TextMeshProUGUI fullName;
	public RawImage profileImage;

	public TMP_InputField messageInputField;

	private User _user;
	private bool _allowEnter = false;

	void Start () {
		instance = this;

		setKeyboardControlSettings();

	}

	
	void setKeyboardControlSettings(){
	}
	
	void Update()
    {
        // _allowEnter holds the field's focus from the previous frame, so Enter sends only if the
        // field was focused then and now holds text. Clearing the flag after sending makes one
        // press send once.
        if(_allowEnter && messageInputField.text.Length > 0)
        {
            // Check if Enter or Keypad Enter is pressed and send message
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                UIMessagesController.instance.onTapSendMessage();
				Debug.Log("SEND MESSAGE");
				_allowEnter = false;
				return;
            }
        }
		_allowEnter = messageInputField.isFocused;
	}

	public void init (User user) {
		_user = user;
		fullName.text = _user.name;
		username.text = "@" + _user.username;
		MediaController.instance.loadImage(profileImage, user.urlPhoto);
		UIMessagesController.instance.showMessages(user);
	}

	public void onTapRemoveFriend(){
		UILobbyController.instance.onTapCloseUserProfile();
		blockAndRemovePage.SetActive(false);
		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"friendUserId", _user.userId}
		};

		// Send Remove Friend Request
		NetworkAPIManager.removeFriend(parameters,
		(bool isSuccess) =>{
			Debug.Log("[UserProfile] successfully removed friend");
			// The remove-friend event fires only after the server reports success.
			EventManager.instance.eventRemoveFriend.Invoke(_user.userId);
		},
		(string error) =>{
			Debug.Log("[UserProfile] error removing friend");
		});
	}

	// Blocking user
	public void onTapBlockUser(){
		UILobbyController.instance.onTapCloseUserProfile();
		blockAndRemovePage.SetActive(false);
		EventData eventData = new EventData();
		eventData.data = new Dictionary<string, object>(){
			{"blockUserId", _user.userId}
		};
		// Update blocked users
		EventManager.instance.eventBlock.Invoke(eventData);

		// Send Block User Request
		NetworkAPIManager.addBlock(_user.userId,
		(bool isSuccess) =>{
			Debug.Log("[UserProfile] Succesfully blocked user");
		},
		(string error) =>{
			Debug.Log("[UserProfile] error blocking user");
		});
	}

	public void onTapEnableBlockAndRemoveUserPage(bool isEnable){
		if (isEnable) {
			blockAndRemovePage.SetActive(true);
		} else {
			blockAndRemovePage.SetActive(false);
		}
	}

	public User getProfileUser(){
		return _user;
	}

}

}
