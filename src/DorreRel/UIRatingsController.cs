/*
 * Runs a one-time ratings prompt. The first call to showAskRatings opens it after 2.5 seconds, and
 * star taps light the stars from the first up to the chosen one. The okay button then opens a
 * feedback form for three stars or fewer, or a rate-us group otherwise.
 */
using UnityEngine;

namespace DorreRel {
public class UIRatingsController : MonoBehaviour {
	public static UIRatingsController instance;
	public GameObject ratingsPrompt;

	public GameObject star01;
	public GameObject star02;
	public GameObject star03;
	public GameObject star04;
	public GameObject star05;

	public GameObject starsGroup;
	public GameObject rateUsGroup;
	public GameObject leaveFeedbackGroup;

	public GameObject feedbackOkayButton;

	public TMPro.TMP_InputField feedbackInputField;

	public GameObject feedbackPrompt;
	public GameObject thankYou;

	// PRIVATE
	private int _starNum;
	
	/* INIT */

	void Start() {
		instance = this;

		setKeyboardControlSettings();
	}
		
	void setKeyboardControlSettings() {

	}

	/* SHOW */

	public void showAskRatings() {
		// GetInt returns 0 for a missing key, so the prompt is scheduled only while the flag is
		// unset. The flag is saved before the delay, so later calls do nothing even if the app
		// closes before the prompt appears.
		if (PlayerPrefs.GetInt("isAskRatings") == 0) {
         PlayerPrefs.SetInt("isAskRatings", 1);

			Invoke("activateRatingsPrompt", 2.5f);
		}
	}

	void activateRatingsPrompt() {
		ratingsPrompt.SetActive(true);
	}

	/* COLLECT RATINGS */

	public void onTapStar(int starNum) {
		// reset all 5 stars to off
		resetStars();

		_starNum = starNum;

		// Values outside 1 to 5 leave every star off but are still stored in _starNum.
		if (starNum == 1) {
			star01.SetActive(true);
		} else if (starNum == 2) {
			star01.SetActive(true);
			star02.SetActive(true);
		} else if (starNum == 3) {
			star01.SetActive(true);
			star02.SetActive(true);
			star03.SetActive(true);
		} else if (starNum == 4) {
			star01.SetActive(true);
			star02.SetActive(true);
			star03.SetActive(true);
			star04.SetActive(true);
		} else if (starNum == 5) {
			star01.SetActive(true);
			star02.SetActive(true);
			star03.SetActive(true);
			star04.SetActive(true);
			star05.SetActive(true);
		}
	}

	/// <summary>
	/// _starNum starts at 0, so pressing okay before tapping any star counts as three or fewer and
	/// opens the feedback form; a rating of 4 or 5 opens the rate-us group.
	/// </summary>
	public void onTapOkayStarGroup() {
		// hide star group
		starsGroup.SetActive(false);

		// show leave feedback group, if star num is less than or equal 3 
		if (_starNum <= 3) {
			leaveFeedbackGroup.SetActive(true);
		} else {
			// else show rate us group
			rateUsGroup.SetActive(true);
		}
	}

	void resetStars() {
		star01.SetActive(false);
		star02.SetActive(false);
		star03.SetActive(false);
		star04.SetActive(false);
		star05.SetActive(false);
	}

	/* DISPLAY THANK YOU */

	public void onTapCloseRatings() {
		ratingsPrompt.SetActive(false);
	}

	public void onTapSendFeedbackToEmail() {
		// The feedback is sent with the signed-in user's id, then the form is swapped for the
		// thank-you view.
		UIMessagesController.instance.sendFeedback(Globals.user.userId, this.feedbackInputField.text);
		
		this.feedbackInputField.gameObject.SetActive(false);
		feedbackPrompt.SetActive(false);
		feedbackOkayButton.SetActive(false);
		thankYou.SetActive(true);
	}

	public void onTapGoToAppStore() {
		Application.OpenURL("https://app.example/");

		onTapCloseRatings();
	}
}

}
