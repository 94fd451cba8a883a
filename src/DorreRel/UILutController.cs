/*
 * Lets the user choose a colour grading lookup texture for an Amplify Color effect, and shows or
 * hides the bar that offers those choices. Opening the bar saves the profile button's visibility
 * and the first room title's text, blanks every room title and hides the toolbar buttons. Closing
 * plays the out animation, restores the titles and buttons, and deactivates the bar 0.35 s later.
 * onTapLUT maps a name to one of the texture fields and moves the selection marker under the
 * tapped button.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace DorreRel
{	
	public class UILutController : MonoBehaviour
	{
		public static UILutController instance;

		public Transform roomsTitleTextGroup;

		
		public AmplifyColorEffect amplifyColor;
		public GameObject lutBar;
		public GameObject lutSelection;
		public Transform lutSelector;
		public Transform clearLUTParent;

		[Header ("Tool Bar")]
		public GameObject lutButton;
		public GameObject profileButton;
		public GameObject instructionButton;

		public Texture vibrantTexture;
		public Texture invertedTexuture;
		public Texture blueHueTexture;
		public Texture redHueTexture;
		public Texture orangeHueTexture;
		public Texture gamebobTexture;
		public Texture blackAndWhiteTexture;
		public Texture blockBusterTexture;
		public Texture robotActionTexture;
		public Texture stockTexture;
		public Texture underwaterTexture;
		public Texture vintageTexture;

		/// <summary>
		/// Saved when the bar opens and used on close to decide whether the profile button or the
		/// instruction button comes back. It stays false if the bar is closed without having been
		/// opened.
		/// </summary>
		private bool _isLobbyProfileButtonActive;
		private string _roomsTitleText;

		void Start ()
		{
			instance = this;
		}

		public void enableLUTBar (bool isShow)
		{
			if (isShow)
			{
				UIUtils.setFPSto30();

				_isLobbyProfileButtonActive = profileButton.activeSelf;
				// Only the first title child's text is saved, and every child gets that text back
				// on close, so titles that differed all end up with the first one's text.
				_roomsTitleText = roomsTitleTextGroup.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text;
				fillRoomsTitleText(true);
				lutBar.SetActive(true);
				lutSelection.GetComponent<Animator>().Play("lutBar_animIn", -1, 0);
				profileButton.SetActive(false);
				instructionButton.SetActive(false);
				lutButton.SetActive(false);
			}
			else
			{
				lutSelection.GetComponent<Animator>().Play("lutBar_animOut", -1, 0);
				// Deactivation waits 0.35 s so the out animation can play. The name string must
				// match hidingLutBar.
				Invoke("hidingLutBar", 0.35f);
				lutButton.SetActive(true);
				fillRoomsTitleText(false);
				if (_isLobbyProfileButtonActive)
				{
					instructionButton.SetActive(false);
					profileButton.SetActive(true);
				}
				else
				{
					profileButton.SetActive(false);
					instructionButton.SetActive(true);
				}
			}
		}

		private void fillRoomsTitleText (bool isHide)
		{
			if (isHide) {
				foreach (Transform child in roomsTitleTextGroup) {
					child.GetComponent<TMPro.TextMeshProUGUI>().text = "";
				}
			} else {
				foreach (Transform child in roomsTitleTextGroup) {
					child.GetComponent<TMPro.TextMeshProUGUI>().text = _roomsTitleText;
				}
			}
		}

		private void hidingLutBar ()
		{
			lutBar.SetActive(false);
		}

		public void onTapLUT (string lut)
		{
			// Relies on the tapped button being the EventSystem's current selection. The selector
			// is reparented to that button's parent and centred there.
			GameObject selectedLut = EventSystem.current.currentSelectedGameObject;
			lutSelector.transform.SetParent(selectedLut.transform.parent);
			lutSelector.transform.localPosition = Vector3.zero;

			// "clear" removes the texture, and a name that matches none of these branches leaves
			// the current texture unchanged.
			if (lut == "clear")
			{
				amplifyColor.LutTexture = null;
			}
			else if (lut == "vibrant")
			{
				amplifyColor.LutTexture = vibrantTexture;
			}
			else if (lut == "inverted")
			{
				amplifyColor.LutTexture = invertedTexuture;
			}
			else if (lut == "blue")
			{
				amplifyColor.LutTexture = blueHueTexture;
			}
			else if (lut == "red")
			{
				amplifyColor.LutTexture = redHueTexture;
			}
			else if (lut == "orange")
			{
				amplifyColor.LutTexture = orangeHueTexture;
			}
			else if (lut == "gamebob")
			{
				amplifyColor.LutTexture = gamebobTexture;
			}
			else if (lut == "blackAndWhite")
			{
				amplifyColor.LutTexture = blackAndWhiteTexture;
			}
			else if (lut == "blockbuster")
			{
				amplifyColor.LutTexture = blockBusterTexture;
			}
			else if (lut == "robotAction")
			{
				amplifyColor.LutTexture = robotActionTexture;
			}
			else if (lut == "stock")
			{
				amplifyColor.LutTexture = stockTexture;
			}
			else if (lut == "underwater")
			{
				amplifyColor.LutTexture = underwaterTexture;
			}
			else if (lut == "vintage")
			{
				amplifyColor.LutTexture = vintageTexture;
			}
		}

		public void clearLUT()
		{
			amplifyColor.LutTexture = null;
		}
	}
}
