using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace TeltaBex {
  /// <summary>
  /// Owns the game master's image library panel and the images placed on the shared scene; the
  /// scene side is kept in step by media id, whether an image was dropped here or arrived by sync.
  /// </summary>
  public class UIDndImagesController : MonoBehaviour {

    //-----------------------------------
    // Singleton
    //-----------------------------------
    public static UIDndImagesController instance;

    public GameObject imagePrefab;
    public GameObject imagePanelPrefab;
    public Transform addImagePanel;

    // store media ids so that for live stream sync, don't insantiate same media more than once
    [SerializeField] private List<string> _imageMediaIds = new List<string>();

    public Transform dmImagesContainer;
    public GameObject dragItemToSceneText;
    public GameObject loadingImagesText;

    public GameObject customItemInputWindow;
    public RawImage textureFollowMouse;
    public bool isFollowMouse;

    // media url to send to error window when image fails to load
    public string currentMediaUrl = "";

    /// <summary>
    /// The instance is only set in Start, so another script that reads it from its own Awake will
    /// see null.
    /// </summary>
    void Start() {
      instance = this;
    }

    void Update() {
      // if user click and drop image onto battlemap, create battlemap image
      if (isFollowMouse) {
        // Offset by 10 pixels right and down so the preview sits beside the cursor rather than
        // under it.
        textureFollowMouse.transform.position = new Vector3(Input.mousePosition.x + 10, Input.mousePosition.y - 10, Input.mousePosition.z);

        // Releasing the button anywhere while dragging places the image; there is no check that
        // the pointer is over the map.
        if (Input.GetMouseButtonUp (0)) {
          newImage();
          textureFollowMouse.gameObject.SetActive(false);
          isFollowMouse = false;
          // Cleared after the drop so the next drag cannot carry over the previous url.
          currentMediaUrl = "";
        }
      }
    }

    // create image on user drop image onto the map
    void newImage() {
      // The z value is the distance in front of the camera, which ScreenToWorldPoint needs; with z
      // = 0 every drop would land at the camera position.
      Vector3 customPosition = Input.mousePosition;
      customPosition.z = 100.0f; //Distance in front of camera

      GameObject newImage = Instantiate(imagePrefab) as GameObject;
      newImage.transform.SetParent(GreenScreenPlayerController.instance.greenScreenGroup , false);
      newImage.transform.position = UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(customPosition);
      newImage.GetComponent<CustomImage>().customImageTexture.texture = textureFollowMouse.texture;

      // reset new image object
      newImage.GetComponent<CustomImage>().mediaId = StringUtils.generateRandomId();
      newImage.GetComponent<CustomImage>().mediaUrl = currentMediaUrl;
      newImage.GetComponent<CustomImage>().aspctRatio.aspectRatio = textureFollowMouse.GetComponent<AspectRatioFitter>().aspectRatio;

      // send new object image position and size via socket message
      newImage.GetComponent<CustomImage>().sendImageTransforms();

      // Recording the id locally makes the echoed sync message for this image take the update path
      // instead of creating a second copy.
      _imageMediaIds.Add(newImage.GetComponent<CustomImage>().mediaId);
    }

    public void showCustomItemInputWindow(bool isShow) {
      customItemInputWindow.SetActive(isShow);
    }

    // player click on + to upload custom bg image
    public void showUploadCustomBGWindow(bool isShow) {
      // because initWindow can generate either new window, or edit window
      UploadManager.instance.customMediaTitleInputField.transform.parent.gameObject.SetActive(false);
      UploadManager.instance.customMediaTitleInputFieldToolbar.transform.parent.gameObject.SetActive(false);
      UploadManager.instance.customMediaNameText.transform.parent.gameObject.SetActive(false);
      UploadManager.instance.customMediaNameTextToolbar.transform.parent.gameObject.SetActive(false);

      UploadManager.instance.showUploadCustomMediaWindow(isShow);
      
      // The in-app and toolbar layouts each have their own title text, so both must be set.
      UploadManager.instance.uploadCustomMediaTitleText.text = "custom image";
      UploadManager.instance.uploadCustomMediaTitleTextToolbar.text = "custom image";
      UploadManager.instance.setMediaType("image");
    }

    public void refreshSelectImageWindow() {
      UploadManager.instance.showUploadingInProgressWindow(false);
			UploadManager.instance.showUploadCustomMediaWindow(false);
      getCustomImages();
    }

    // get game custom images
    public void getCustomImages() {
      Debug.Log("[UIDndImagesController] getCustomImages");
      
      loadingImagesText.SetActive(true);

      // clearImagesContainer first or loadCustomMediaIntoContainer would duplicate
      clearImagesContainer();

      // The callback runs when the content arrives, so the loading text stays visible until then;
      // on an empty list the drag hint is hidden.
      UserContentManager.getUserContent("image", medias => {
        foreach(Media media in medias) {
          loadImageMedia(media);
          Debug.Log("[UIDndImagesController] getCustomImages: " + media.stringify());
        }

        // prompt user to drag an item if there are items
        if (medias.Count > 0) {
          dragItemToSceneText.SetActive(true);
        } else {
          dragItemToSceneText.SetActive(false);
        }

        loadingImagesText.SetActive(false);
      });
    }

    // load custom image files
    private void loadImageMedia(Media media) {
      GameObject imagePanel = Instantiate(imagePanelPrefab) as GameObject;
      imagePanel.GetComponent<CustomImagePanel>().imageURL = media.url;
      imagePanel.GetComponent<CustomImagePanel>().mediaId = media.mediaId;

      // cannot convert gif to texture, hence not loading and storing it here
      if (StringUtils.getPathExtension(media.url) == ".gif") {
        imagePanel.GetComponent<CustomImagePanel>().isGif = true;
        imagePanel.transform.SetParent(dmImagesContainer, false);
      } else {
        StartCoroutine(loadOnlineImageToTexture(media.url, imagePanel, dmImagesContainer, true));
      }
    }

    /// <summary>
    /// Applies a synced image transform. An id not yet seen creates the image first, and the
    /// transform is applied right away even though its texture may still be downloading.
    /// </summary>
    public void adjustImage(string mediaIdIn, string mediaUrlIn, Vector2 mediaPos, Vector3 mediaRot, float mediaWidth, float mediaHeight) {
      // if media image is not at all instantiated:
      if (!_imageMediaIds.Contains(mediaIdIn)) {
        GameObject newImage = Instantiate(imagePrefab) as GameObject;
        newImage.GetComponent<CustomImage>().mediaUrl = mediaUrlIn;
        newImage.GetComponent<CustomImage>().mediaId = mediaIdIn;

        // The id is added before the download finishes, so a repeated message for the same media
        // moves the existing object instead of creating it again.
        _imageMediaIds.Add(mediaIdIn);

        // we're not storing a texture so we cannot have a texture for gif, so update media metadata only
        if (StringUtils.getPathExtension(mediaUrlIn) == ".gif") {
          newImage.GetComponent<CustomImage>().isGif = true;

          // Gifs have no texture to size from, so the synced size is kept as the initial size.
          newImage.GetComponent<CustomImage>().initWidth = mediaWidth;
          newImage.GetComponent<CustomImage>().initHeight = mediaHeight;

          newImage.transform.SetParent(GreenScreenPlayerController.instance.greenScreenGroup, false);
        } else {
          StartCoroutine(loadOnlineImageToTexture(mediaUrlIn, newImage, GreenScreenPlayerController.instance.greenScreenGroup, false));
        }

        // For non-gif images the object is not parented until the download ends, so these values
        // are applied while it has no parent; SetParent with worldPositionStays false keeps them.
        adjustImageTransform(newImage.GetComponent<RectTransform>(), mediaPos, mediaRot, mediaWidth, mediaHeight); 
      } else { // if media image is instantiated:
        // Every media child with a matching id is updated, so duplicates would all move together.
        foreach (Transform childObj in GreenScreenPlayerController.instance.greenScreenGroup) {
          if (childObj.tag == "media") {
            if (childObj.GetComponent<CustomImage>().mediaId == mediaIdIn) {
              adjustImageTransform(childObj.GetComponent<RectTransform>(), mediaPos, mediaRot, mediaWidth, mediaHeight);
            }
          }
        }
      }
    }

    private void adjustImageTransform(RectTransform imageRectTransform, Vector2 mediaPos, Vector3 mediaRot, float mediaWidth, float mediaHeight) {
      imageRectTransform.anchoredPosition = mediaPos;
      imageRectTransform.transform.localEulerAngles = mediaRot;
      imageRectTransform.sizeDelta = new Vector2 (mediaWidth, mediaHeight);
    }

    // load image from link and stuff the template's panel with it so that it's onscreen scrollable
    IEnumerator loadOnlineImageToTexture(string urlLink, GameObject panel, Transform panelParent, bool isCustomImagePanel) {
      // On failure the panel or image is never parented or destroyed; it stays parentless and its
      // media id remains recorded.
      using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(urlLink)) {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError) {
          Debug.Log(request.error);
        } else {
          Texture2D onlineTexture = DownloadHandlerTexture.GetContent(request);
          int newWidth = onlineTexture.width;
          int newHeight = onlineTexture.height;
          // set higher res images to lower resolution to speed up graphics
          if (onlineTexture.width > 800 || onlineTexture.height > 800) {
            newWidth = onlineTexture.width / 5;
            newHeight = onlineTexture.height / 5;
          }
 
          // resize image
          Texture2D resizedOnlineTexture = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
          // ConvertTexture does the scaling on the GPU into the smaller RGBA32 texture.
          Graphics.ConvertTexture(onlineTexture, resizedOnlineTexture);
          Destroy(onlineTexture);

          if (isCustomImagePanel) {
            panel.GetComponent<CustomImagePanel>().imageTexture.texture = resizedOnlineTexture;
            panel.GetComponent<CustomImagePanel>().imageURL = urlLink;
            panel.transform.SetParent(panelParent, false);
            fitTexture(panel.GetComponent<CustomImagePanel>().imageTexture.gameObject, newWidth, newHeight);
          } else {
            panel.GetComponent<CustomImage>().customImageTexture.texture = resizedOnlineTexture;
            panel.GetComponent<CustomImage>().mediaUrl = urlLink;
            panel.transform.SetParent(panelParent, false);

            // set image aspect ratio
            float aspectRatioRect = (float)newWidth / newHeight;
            Debug.Log("aspectRatioRect: " + aspectRatioRect);
            panel.GetComponent<CustomImage>().aspctRatio.aspectRatio = aspectRatioRect;
          }

          // Waiting one frame lets the newly added panel take its place in the layout before the
          // add button is moved back to the end.
          yield return new WaitForEndOfFrame();
          this.addImagePanel.SetAsLastSibling();
        }
      }
    }

    /// <summary>
    /// Stretches the image to its parent and lets the AspectRatioFitter keep the texture's
    /// proportions.
    /// </summary>
    private void fitTexture(GameObject img, float width, float height) {
      float aspectRatioRect = width / height;
      img.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatioRect;
      img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
      img.GetComponent<RectTransform>().anchorMin = Vector2.zero;
      img.GetComponent<RectTransform>().anchorMax = Vector2.one;
      img.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
    }

    // upon refreshing custom images, clears all images
    private void clearImagesContainer() {
      // Only children tagged "media" are destroyed, so the add-image panel and other fixed
      // children survive a refresh.
      foreach (Transform childObj in dmImagesContainer) {
        if (childObj.tag == "media") {
          Destroy(childObj.gameObject);
        }
      }
    }

    /// <summary>
    /// Removes the id as well, so a later sync message for the same id creates the image again
    /// instead of looking for it in vain.
    /// </summary>
    public void deleteImage(string mediaIdIn) {
      foreach (Transform childObj in GreenScreenPlayerController.instance.greenScreenGroup) {
        if (childObj.tag == "media") {
          if (childObj.GetComponent<CustomImage>().mediaId == mediaIdIn) {
            _imageMediaIds.Remove(mediaIdIn);
            Destroy(childObj.gameObject);
          }
        }
      }
    }
  }
}
