/*
 * Manages a Unity media picker and upload flow for user content, and loads remote images into UI
 * textures. Every window, text and button exists twice, a normal set and a toolbar set, and
 * DndConfig.IS_TRANSPARENT_WINDOW picks which one is shown or read. _mediaType is set through
 * setMediaType before the picker is used, and it drives file validation, upload-button rules,
 * extension mapping and the upload category. An upload first asks NetworkAPIManager.newContent for
 * a destination, then sends the bytes with uploadBytes, then registers the result through
 * UserContentManager. A cancel flag makes the callbacks that return after a cancel stop quietly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Crosstales.FB;
using DorreRel;
using static DorreRel.Delegate;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

namespace TeltaBex {
	/// <summary>
	/// MonoBehaviour that holds the scene references for both UI sets and the state shared by the
	/// picker, the validation code and the upload callbacks.
	/// </summary>
	public class UploadManager : MonoBehaviour
	{
		/// <summary>
		/// Static reference set only in Start, so it stays null until this component's Start has
		/// run.
		/// </summary>
		public static UploadManager instance;
		public GameObject selectCustomMediaWindow;
		public GameObject selectCustomMediaToolbarWindow;
		public GameObject uploadCustomMediaWindow;
		public GameObject uploadCustomMediaToolbarWindow;
		public GameObject customMediaPanel;
		public GameObject customMediaPanelToolbar;
		public Transform uploadCustomMediaScrollViewContainer;
		public Transform uploadCustomMediaScrollViewContainerToolbar;

		public RawImage previewImage;
		public RawImage previewImageToolbar;
		public GameObject customMediaNameText;
		public GameObject customMediaNameTextToolbar;
		public GameObject uploadingWindow;
		public GameObject uploadingToolbarWindow;
		public GameObject loadingSelectCustomMedia;
		public GameObject loadingSelectCustomMediaToolbar;
		public GameObject moreWindowLoadingSelectCustomMedia;
		public GameObject moreWindowLoadingSelectCustomMediaToolbar;

		public TMP_InputField customMediaTitleInputField;
		public TMP_InputField customMediaTitleInputFieldToolbar;

		[Header("Upload File Fields")]
		public TextMeshProUGUI fileLocationText;
		public TextMeshProUGUI fileLocationTextToolbar;
		public TextMeshProUGUI selectCustomMediaTitleText;
		public TextMeshProUGUI selectCustomMediaTitleTextToolbar;
		public TextMeshProUGUI uploadCustomMediaTitleText;
		public TextMeshProUGUI uploadCustomMediaTitleTextToolbar;

		public Button uploadMediaButton;
		public Button uploadMediaButtonToolbar;

		public GameObject deleteCustomMediaWindow;
		public GameObject deleteCustomMediaWindowToolbar;
		[HideInInspector]
		public GameObject deletingGO = null;
		[HideInInspector]
		public string deletingMediaId = "";

		/// <summary>
		/// Set by checkIfValidfile and reset when the upload window closes; loadPreviewImage and
		/// enableUploadButton both read it.
		/// </summary>
		public bool validFile = false;
		/// <summary>
		/// True whenever the title field holds at least one character; only the music rule in
		/// enableUploadButton requires it.
		/// </summary>
		public bool validTitle = false;

		/// <summary>
		/// Holds the last path that passed validation; onTapUploadFile reads the file from here,
		/// not from the label text.
		/// </summary>
		public string filePath = "";
		[SerializeField]
		private string _mediaType = "";

		/// <summary>
		/// Raised by onTapCancelUploading and cleared when a new upload starts; each upload
		/// callback checks it first and returns if it is set.
		/// </summary>
		private bool _isStopUpload = false;

		void Start () {
			instance = this;
		}
		#region REQUEST IMAGE

		public void loadImageToTexture(string urlLink, RawImage rawImageIn) {
			StartCoroutine(loadingImageToTexture(urlLink, false, rawImageIn, null));
		}
		
		public void setCharacterProfileTexture(string urlLink, GameObject gameObject) {
			StartCoroutine(loadingImageToTexture(urlLink, true, null, gameObject));
		}

		/// <summary>
		/// Downloads an image and copies it into a new RGBA32 texture without mipmaps, then
		/// destroys the downloaded texture so only the copy stays alive. isTexture sends the copy
		/// to a MapPlayerToken; otherwise it goes to the RawImage. On a network or HTTP error it
		/// only logs and leaves the target unchanged.
		/// </summary>
		IEnumerator loadingImageToTexture(string urlLink, bool isTexture, RawImage rawImageIn, GameObject gameObject) {
			Debug.Log("[UploadManager] loadImageToTexture url: " + urlLink);
			UnityWebRequest request = UnityWebRequestTexture.GetTexture(urlLink);
			yield return request.SendWebRequest();

			if (request.isNetworkError || request.isHttpError) {
				Debug.Log(request.error);
			} else {
				Texture2D originTexture = DownloadHandlerTexture.GetContent(request);
				Texture2D tempTexture = new Texture2D(originTexture.width, originTexture.height, TextureFormat.RGBA32, false);
				Graphics.ConvertTexture(originTexture, tempTexture);
				if (isTexture) {
					gameObject.GetComponent<MapPlayerToken>().characterProfileTexture = tempTexture;
				} else {
					rawImageIn.texture = tempTexture;
					if (rawImageIn.GetComponent<AspectRatioFitter>() != null) {
						// Aspect is width over height, so a 1920x1080 image gives about 1.78 for
						// the fitter.
						float imageAspectRatio = (float)originTexture.width / (float)originTexture.height;
						Debug.Log("loadingImageToTexture imageAspectRatio: " + imageAspectRatio);
						rawImageIn.gameObject.GetComponent<AspectRatioFitter>().aspectRatio = imageAspectRatio;
					}
				}
				Destroy(originTexture);
			}
		}
		#endregion

		#region REQUEST MEDIAS
		/// <summary>
		/// Opening shows one window set and fetches the list; closing hides both sets and clears
		/// the media type, so setMediaType must be called again before the next use.
		/// </summary>
		public void showSelectCustomAudioWindow(bool isShow) {
			if (isShow) {
				if (DndConfig.IS_TRANSPARENT_WINDOW) {
					selectCustomMediaToolbarWindow.SetActive(true);
				} else {
					selectCustomMediaWindow.SetActive(true);
				}
				getMedia();
			} else {
				selectCustomMediaWindow.SetActive(false);
				selectCustomMediaToolbarWindow.SetActive(false);
				_mediaType = "";
			}
		}

		/// <summary>
		/// Clears the list and refills it from UserContentManager for the current media type. Each
		/// container keeps its "noContentText" child because showEmptyMediaText finds it by that
		/// name. Both loading indicators are hidden once the callback runs.
		/// </summary>
		void getMedia() {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				loadingSelectCustomMediaToolbar.SetActive(true);
			} else {
				loadingSelectCustomMedia.SetActive(true);
			}
			foreach (Transform child in uploadCustomMediaScrollViewContainer) {
				if (child.name != "noContentText") {
					Destroy(child.gameObject);
				}
			}
			foreach (Transform child in uploadCustomMediaScrollViewContainerToolbar) {
				if (child.name != "noContentText") {
					Destroy(child.gameObject);
				}
			}
			UserContentManager.getUserContent(_mediaType, (List<Media> medias) => {
				if (medias.Count > 0) {
					showEmptyMediaText(false);
				} else {
					showEmptyMediaText(true);
				}
				foreach (Media item in medias) {
					loadMedia(item);
					Debug.Log("[UploadManager] getMedia: " + item.stringify());
				}
				loadingSelectCustomMedia.SetActive(false);
				loadingSelectCustomMediaToolbar.SetActive(false);
			});
		}

		/// <summary>
		/// Closes the progress and upload windows, then reloads the list so a newly added item
		/// appears.
		/// </summary>
		public void refreshSelectAudioWindow() {
			showUploadingInProgressWindow(false);
			showUploadCustomMediaWindow(false);
			getMedia();
		}

		public void setMediaType(string mediaType) {
			_mediaType = mediaType;
		}

		/// <summary>
		/// Closing also resets the validity flags, the path and the active set's title and location
		/// text, and destroys its preview texture, so the next upload starts from empty.
		/// </summary>
		public void showUploadCustomMediaWindow(bool isShow) {
			Debug.Log("showUploadCustomMediaWindow " + isShow);
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				uploadCustomMediaToolbarWindow.SetActive(isShow);
			} else {
				uploadCustomMediaWindow.SetActive(isShow);
			}
			if (!isShow) {
				validFile = false;
				validTitle = false;
				filePath = "";
				if (DndConfig.IS_TRANSPARENT_WINDOW) {
					customMediaTitleInputFieldToolbar.text = "";
					fileLocationTextToolbar.text = "";
					Destroy(previewImageToolbar.texture);
					previewImageToolbar.gameObject.SetActive(false);
				} else {
					customMediaTitleInputField.text = "";
					fileLocationText.text = "";
					Destroy(previewImage.texture);
					previewImage.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Only hides the window and sets the flag; a request already in flight still finishes, but
		/// its callback exits without adding media.
		/// </summary>
		public void onTapCancelUploading() {
			showUploadingInProgressWindow(false);
			_isStopUpload = true;
		}

		public void showUploadingInProgressWindow(bool isShow) {
			if (isShow) {
				if (DndConfig.IS_TRANSPARENT_WINDOW) {
					uploadingToolbarWindow.SetActive(true);
				} else {
					uploadingWindow.SetActive(true);
				}
			} else {
				uploadingWindow.SetActive(false);
				uploadingToolbarWindow.SetActive(false);
			}
		}

		/// <summary>
		/// Both location labels get the raw path first; checkIfValidfile may then replace them with
		/// an error message. The check must run before loadPreviewImage, because the preview relies
		/// on the validFile value it sets.
		/// </summary>
		public void openFile() {
			string path = FileBrowser.Instance.OpenSingleFile("*");
			Debug.Log("OpenSingleFile: '" + path + "'", this);
			fileLocationText.text = path;
			fileLocationTextToolbar.text = path;
			checkIfValidfile(path);
			loadPreviewImage(path);
		}

		/// <summary>
		/// LoadImage resizes the 1x1 placeholder to the real image size and returns false for data
		/// it cannot decode, in which case no preview is shown. Music files are never read here.
		/// </summary>
		void loadPreviewImage(string path) {
			if (validFile && _mediaType != "music") {
				byte[] fileData = System.IO.File.ReadAllBytes(path);
				Texture2D texture = new Texture2D(1, 1);
				bool isSuccess = texture.LoadImage(fileData);
				if (isSuccess) {
					if (DndConfig.IS_TRANSPARENT_WINDOW) {
						previewImageToolbar.gameObject.SetActive(true);
						previewImageToolbar.texture = texture;
						previewImageToolbar.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / (float)texture.height;
					} else {
						previewImage.gameObject.SetActive(true);
						previewImage.texture = texture;
						previewImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / (float)texture.height;
					}
				}
			}
		}

		/// <summary>
		/// An empty or null path hides both previews and disables both buttons, then returns before
		/// the size check. Files over 25,000,000 bytes are rejected whatever the type. The
		/// extension is lower-cased, so "PHOTO.PNG" passes for an image type. A media type outside
		/// both known groups accepts any extension.
		/// </summary>
		void checkIfValidfile(string path) {
			if (path == "" || path == null) {
				previewImage.gameObject.SetActive(false);
				previewImageToolbar.gameObject.SetActive(false);
				validFile = false;
				uploadMediaButton.interactable = false;
				uploadMediaButtonToolbar.interactable = false;
				return;
			}
			string fileExtension = Path.GetExtension(path).ToLower();
			if ((new FileInfo(path)).Length > 25000000) {
				fileLocationText.text = "The file you picked is too big! Max limit is 25mb";
				fileLocationTextToolbar.text = "The file you picked is too big! Max limit is 25mb";
				validFile = false;
			} else if (fileExtension != ".mp3" && fileExtension != ".wav" && _mediaType == "music") {
				setInvalidFile("audio");
			} else if (fileExtension != ".jpg" && fileExtension != ".jpeg" && fileExtension != ".gif" && fileExtension != ".png" && (_mediaType == "background" || _mediaType == "creature" || _mediaType == "image" || _mediaType == "map" || _mediaType == "profilePhoto")) {
				setInvalidFile("visual");
			} else {
				filePath = path;
				validFile = true;
			}
			enableUploadButton();
		}

		/// <summary>
		/// Only "audio" and "visual" are handled; any other argument changes nothing.
		/// </summary>
		void setInvalidFile(string mediaType) {
			switch (mediaType)
			{
				case "audio":
					fileLocationText.text = "Invalid audio file! Only mp3 or wav files work";
					fileLocationTextToolbar.text = "Invalid audio file! Only mp3 or wav files work";
					validFile = false;
					break;
				
				case "visual":
					fileLocationText.text = "Invalid image file! Only jpg, gif, or png files work";
					fileLocationTextToolbar.text = "Invalid image file! Only jpg, gif, or png files work";
					validFile = false;
					break;
			}
		}

		// INPUT FIELDS
		public void onInputFieldTextValueChange(TMP_InputField inputField) {
			if (inputField.text.Length > 0) {
				validTitle = true;
			} else {
				validTitle = false;
			}
			enableUploadButton();
		}

		/// <summary>
		/// Music needs both a valid file and a title; the image types need only a valid file. A
		/// valid state turns on only the active set's button, while an invalid one turns both off.
		/// For any other media type the buttons are left as they are.
		/// </summary>
		void enableUploadButton() {
			if (_mediaType == "music") {
				if (validFile && validTitle) {
					if (DndConfig.IS_TRANSPARENT_WINDOW) {
						uploadMediaButtonToolbar.interactable = true;
					} else {
						uploadMediaButton.interactable = true;
					}
				} else {
					uploadMediaButton.interactable = false;
					uploadMediaButtonToolbar.interactable = false;
				}
			} else if (_mediaType == "background" || _mediaType == "creature" || _mediaType == "image" || _mediaType == "map" || _mediaType == "profilePhoto") {
				if (validFile) {
					if (DndConfig.IS_TRANSPARENT_WINDOW) {
						uploadMediaButtonToolbar.interactable = true;
					} else {
						uploadMediaButton.interactable = true;
					}
				} else {
					uploadMediaButton.interactable = false;
					uploadMediaButtonToolbar.interactable = false;
				}
			}
		}

		/// <summary>
		/// Creates a panel from the prefab of the active set, parents it without keeping world
		/// position so it follows the scroll layout, and fills it from the media item.
		/// </summary>
		public void loadMedia(Media media) {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				GameObject tempCustomMediaPanel = Instantiate(customMediaPanelToolbar);
				tempCustomMediaPanel.transform.SetParent(uploadCustomMediaScrollViewContainerToolbar, false);
				tempCustomMediaPanel.GetComponent<CustomMedia>().setCustomInfo(media);
			} else {
				GameObject tempCustomMediaPanel = Instantiate(customMediaPanel);
				tempCustomMediaPanel.transform.SetParent(uploadCustomMediaScrollViewContainer, false);
				tempCustomMediaPanel.GetComponent<CustomMedia>().setCustomInfo(media);
			}
		}

		public void showEmptyMediaText(bool isShow) {
			uploadCustomMediaScrollViewContainer.Find("noContentText").gameObject.SetActive(isShow);
			uploadCustomMediaScrollViewContainerToolbar.Find("noContentText").gameObject.SetActive(isShow);
		}

		/// <summary>
		/// Maps a path to a bare extension allowed for the current type, for example "A.JPEG" with
		/// "image" gives "jpeg". A mismatch, such as a .png under "music", gives "".
		/// </summary>
		public string getFileExtension(string filePathIn) {
			string fileExtension = Path.GetExtension(filePathIn).ToLower();
			if (_mediaType == "music") {
				if (fileExtension == ".mp3") {
					return "mp3";
				} else if (fileExtension == ".wav") {
					return "wav";
				}
			} else if (_mediaType == "background" || _mediaType == "creature" || _mediaType == "image" || _mediaType == "map" || _mediaType == "profilePhoto") {
				if (fileExtension == ".jpg") {
					return "jpg";
				} else if (fileExtension == ".jpeg") {
					return "jpeg";
				} else if (fileExtension == ".gif") {
					return "gif";
				} else if (fileExtension == ".png") {
					return "png";
				}
			}

			return "";
		}

		/// <summary>
		/// Reads the whole validated file into memory first, then asks newContent for a
		/// destination, passing the bucket name and extension. The uploaded file name is the last
		/// segment of the returned "url" value. The content type is category plus extension, for
		/// example "audio/" + "mp3" gives "audio/mp3". On success the new Media gets a fresh id,
		/// that url and the current title field text.
		/// </summary>
		public void onTapUploadFile() {
			_isStopUpload = false;
			showUploadingInProgressWindow(true);
			string url = filePath;
			Debug.Log("[UploadManager] url: " + url);
			byte[] fileBytes = File.ReadAllBytes(url);

			Dictionary<string, object> metaData = new Dictionary<string, object>();
			metaData.Add("bucket", "arealmugc");
			metaData.Add("extension", getFileExtension(filePath));
			NetworkAPIManager.newContent(metaData, (Dictionary<string, object> contentMetaData) => {
				if (_isStopUpload) {
					return;
				}
				string urlIn = Parser.getString(contentMetaData, "url", "");
				string fileName = Path.GetFileName(urlIn);
				NetworkAPIManager.uploadBytes(
					"arealmugc",
					"",
					fileName,
					fileBytes,
					getMediaCategory() + getFileExtension(filePath),
					(bool isSuccess) => {
						if (_isStopUpload) {
							return;
						}
						Debug.Log("[UploadManager] uploadBytes: " + isSuccess);
						Debug.Log("[UploadManager] uploadBytes urlIn: " + urlIn);
						// The media entry is built and added only when the byte upload succeeded.
						if (!isSuccess) {
							showUploadingInProgressWindow(false);
							return;
						}
						Media newMedia = new Media(null, false);
						newMedia.setNewMediaId();
						newMedia.url = urlIn;
						newMedia.title = getFileTitle();
						Debug.Log("[UploadManager] title: " + newMedia.title);
						UserContentManager.addUserContent(newMedia, _mediaType, true);
					}
				);
			}, null);
		}

		/// <summary>
		/// Any type other than "music" is sent under "photo/".
		/// </summary>
		string getMediaCategory() {
			if (_mediaType == "music") {
				return "audio/";
			} else {
				return "photo/";
			}
		}

		/// <summary>
		/// Reads the title from the field of the active set, matching the set where the user typed
		/// it.
		/// </summary>
		string getFileTitle() {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				return customMediaTitleInputFieldToolbar.text;
			} else {
				return customMediaTitleInputField.text;
			}
		}

		/// <summary>
		/// Builds a Media from the given values and passes it to addUserContent with false as the
		/// last argument, unlike the true used for new uploads. Nothing happens unless the current
		/// type is "music".
		/// </summary>
		public void editMedia(string mediaUrlIn, string titleIn, string mediaIdIn) {
			Media newMedia = new Media(null, false);
			newMedia.mediaId = mediaIdIn;
			newMedia.url = mediaUrlIn;
			newMedia.title = titleIn;
			if (_mediaType == "music") {
				UserContentManager.addUserContent(newMedia, "music", false);
			}
		}

		/// <summary>
		/// Closing clears the pending panel and id, so removeAudioMedia has to read them before
		/// calling this.
		/// </summary>
		public void showDeleteMediaWindow(bool isShow) {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				deleteCustomMediaWindowToolbar.SetActive(isShow);
			} else {
				deleteCustomMediaWindow.SetActive(isShow);
			}
			if (!isShow) {
				deletingGO = null;
				deletingMediaId = "";
			}
		}

		/// <summary>
		/// Uses the id and panel stored in the public fields, which are set outside this class. The
		/// content entry is removed only for music, but the panel is destroyed for any type.
		/// </summary>
		public void removeAudioMedia() {
			Media mediaIn = new Media(null, false);
			mediaIn.mediaId = deletingMediaId;
			if (_mediaType == "music") {
				UserContentManager.removeUserContent(mediaIn, "music");
			}
			//Remove the panel that has the UI on it
			if (deletingGO != null) {
				Destroy(deletingGO);
			}
			showDeleteMediaWindow(false);
		}

		/// <summary>
		/// Removes the entry for the given type and id. It destroys the parent of mediaObj, not
		/// mediaObj itself, so the panel's parent object goes with it.
		/// </summary>
		public void removeUserMedia(string mediaTypeIn, string mediaIDIn, GameObject mediaObj = null) {
			Media media = new Media(null, false);
			media.mediaId = mediaIDIn;
			UserContentManager.removeUserContent(media, mediaTypeIn);
			//Remove the panel that has the UI on it
			if (mediaObj != null && mediaObj.transform.parent.gameObject != null) {
				Destroy(mediaObj.transform.parent.gameObject);
			}
		}
		#endregion

	}
}
