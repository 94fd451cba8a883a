/*
 * Shows a single item image that flies in and out through an Animator. showItem maps three
 * built-in names to bundled textures, hides the item on an empty string, and treats any other
 * string as an image URL to download. _currentItemTexture holds the texture last animated in, so
 * playItemAnimation can restart the fly-in when the shown texture changes; hideItem clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace TeltaBex {
  public class UIDndItemController : MonoBehaviour {
    //-----------------------------------
    // Singleton
    //-----------------------------------
    public static UIDndItemController instance;
    public GameObject itemObject;
    public AspectRatioFitter itemAspectRatio;
    public Texture potionTexture;
    public Texture scrollTexture;
    public Texture steelSwordTexture;

    private Texture _currentItemTexture;

    void Start() {
      instance = this;
    }

    public void showItem(string item) {
      switch (item) {
        case "potion":
          // Built-in items use a 1:1 ratio with width driving height; downloaded images get their
          // own ratio in fitTexture.
          itemAspectRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
          itemAspectRatio.aspectRatio = 1;
          itemObject.GetComponent<RawImage>().texture = potionTexture;
          playItemAnimation(potionTexture);
          break;
        case "scroll":
          itemAspectRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
          itemAspectRatio.aspectRatio = 1;
          itemObject.GetComponent<RawImage>().texture = scrollTexture;
          playItemAnimation(scrollTexture);
          break;
        case "steel sword":
          itemAspectRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
          itemAspectRatio.aspectRatio = 1;
          itemObject.GetComponent<RawImage>().texture = steelSwordTexture;
          playItemAnimation(steelSwordTexture);
          break;
        case "":
          hideItem();
          break;
        default: // network image
          StartCoroutine(LoadOnlineItem(item));
          break;
      }
    }

    public void hideItem() {
      _currentItemTexture = null;

      // With no texture assigned there is nothing to fly out.
      if (itemObject.GetComponent<RawImage>().texture == null) {
        return;
      }

      // If the fly-out is already playing it is left to finish rather than restarted from frame 0.
      if (!itemObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("item_flyOut")) {
        itemObject.GetComponent<Animator>().Play("item_flyOut", -1, 0f);
      }
    }

    // play transition only if the animation is not currently playing, or if the animating object has changed
    private void playItemAnimation(Texture texture) {
      if (
        !itemObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("item_flyIn") ||
        itemObject.GetComponent<RawImage>().texture != _currentItemTexture) {
        // Layer -1 with normalized time 0 restarts the state from its beginning.
        itemObject.GetComponent<Animator>().Play("item_flyIn", -1, 0f);
      }
      // Updated after the check, so the comparison above sees the texture from the previous call.
      _currentItemTexture = texture;
    }

    IEnumerator LoadOnlineItem(string MediaUrl) {
      Debug.Log("[UIDndItemController] LoadOnlineItem");

      using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl)) {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError) {
          Debug.Log(request.error);
        }
        else {
          Debug.Log("[UIDndItemController] LoadOnlineItem success");
          // The downloaded texture sets the RawImage, sets the aspect sizing, and is passed to the
          // animation check.
          Texture onlineTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;
          itemObject.GetComponent<RawImage>().texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
          fitTexture(onlineTexture.width, onlineTexture.height);
          playItemAnimation(onlineTexture);
        }
      }
      }

    private void fitTexture(float width, float height) {
      float aspectRatioRect = width/height;

      // A 300×600 image gives ratio 0.5 and lets height control width; a square or wider image
      // lets width control height.
      if (height > width) {
        itemAspectRatio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
      } else {
        itemAspectRatio.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
      }

      itemAspectRatio.aspectRatio = aspectRatioRect;
      itemObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
      itemObject.GetComponent<RectTransform>().anchorMin = Vector2.zero;
      itemObject.GetComponent<RectTransform>().anchorMax = Vector2.one;
      itemObject.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
    } 
  }
}
