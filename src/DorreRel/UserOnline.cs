/*
 * Fetches a user by id through NetworkAPIManager and fills the username, full name and photo when
 * the reply arrives; the error callback does nothing, so the fields keep their previous content.
 */
using UnityEngine;
using static DorreRel.Delegate;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DorreRel{

/**
 * User Online.
 */
public class UserOnline : MonoBehaviour {
	public TextMeshProUGUI username;
	public TextMeshProUGUI fullName;
	public RawImage profileImage;

	private string _userId;

	public void init(string userId){
		_userId = userId;
		// Prepare Params
		Dictionary<string, object> parameters = new Dictionary<string, object>(){
			{"userId", userId}
		};

		// Send Get User Request
		NetworkAPIManager.getUser(parameters,
		(User user) =>{
			username.text = user.username;
			fullName.text = user.name;
			MediaController.instance.loadImage(profileImage, user.urlPhoto);
		},
		(string error) =>{
		});
	}



}
}
