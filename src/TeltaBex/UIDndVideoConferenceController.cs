/*
 * Controls the conference video UI: the video on/off button, moving the video tiles between a
 * panel and a map container, and a monitor that offers a rejoin button. The video button's current
 * texture is its only on/off state. startMonitorConferenceCall schedules repeated checks by method
 * name; showRejoinConferenceCallButton counts short calls, and
 * enableShowRejoinConferenceCallButton ends the cooldown after the button appears. Layout moves
 * rebuild their container after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
  public class UIDndVideoConferenceController : MonoBehaviour {
    #region PUBLIC_VARS
    public static UIDndVideoConferenceController instance;
    public VirtualConferenceCall virtualConferenceCall;
    public GridManager gridManager;
    public bool isVideoConferenceMap;
    public GameObject virtualCameraCanvas;
    public GameObject videoPanel;
    public Transform videoLayoutContainer;
    public Transform mapVideoPlayersContainer;
    public GameObject videoButton;
    public RawImage videoButtonImage;
    public Texture videoOnTexture;
    public Texture videoOffTexture;
    public GameObject micButton;
    public RawImage micButtonImage;
    public Texture micOnTexture;
    public Texture micOffTexture;
    public GameObject conferenceLoadingText;
    public GameObject rejoinConferenceCallButton;
    [SerializeField]
    int _rejoinCounter = 0;
    #endregion

    #region PRIVATE_VARS

    /// <summary>
    /// False during the cooldown after the rejoin button has been shown.
    /// </summary>
    bool _showRejoinConferenceCallButton = true;

    #endregion

    #region UNITY_CALLBACKS

    // Use this for initialization
    void Start() {
      instance = this;
    }
    #endregion

    #region PUBLIC_METHODS

    /// <summary>
    /// Sets only the icon and triggers none of the camera changes made by onTapVideoButton.
    /// </summary>
    public void enableVideoButtonTexture(bool isEnable) {
      if (isEnable) {
        videoButtonImage.texture = videoOnTexture;
      } else {
        videoButtonImage.texture = videoOffTexture;
      }
    }

    /// <summary>
    /// Reads on/off from the texture: if it is the on texture, video is turned off, otherwise on.
    /// </summary>
    public void onTapVideoButton() {
      if (videoButtonImage.texture == videoOnTexture) {
        videoButtonImage.texture = videoOffTexture;
        UIDndCameraController.instance.showCostumeToggle(false);
        UIDndCameraController.instance.enableCamera(false);
        UIDndCameraController.instance.enablePlayerCameraToggle.isOn = false;
      } else {
        videoButtonImage.texture = videoOnTexture;
        UIDndCameraController.instance.showCostumeToggle(true);
        UIDndCameraController.instance.enableCamera(true);
        UIDndCameraController.instance.enablePlayerCameraToggle.isOn = true;
        if (MapController.instance.is3DMap) {
          UIDndMapController.instance.switch3DMiniaturesTransparent(true);
        }
        SwitchCameraController.instance.resetVirtualCamera();
      }
    }

    public void stopMonitorConferenceCall() {
      Debug.Log("stopMonitorConferenceCall");
      // The string names must match the method names exactly, or CancelInvoke and Invoke silently
      // do nothing.
      CancelInvoke("showRejoinConferenceCallButton");
      CancelInvoke("enableShowRejoinConferenceCallButton");
      // Ends any cooldown, so the next monitoring session can show the button as soon as the
      // threshold is reached.
      _showRejoinConferenceCallButton = true;
    }

    public void startMonitorConferenceCall() {
      Debug.Log("startMonitorConferenceCall");
      // Cancels first so repeated starts do not stack several repeating checks.
      CancelInvoke("showRejoinConferenceCallButton");
      InvokeRepeating("showRejoinConferenceCallButton", DorreRel.Config.INTERVAL_REJOIN_CONFERENCE, DorreRel.Config.INTERVAL_REJOIN_CONFERENCE);
    }

    /// <summary>
    /// Each check counts while the call has fewer peers than the room has other users; after
    /// THRESHOLD_REJOIN_CONFERENCE checks in a row the rejoin button shows, and it is not shown
    /// again by the monitor until as long has passed once more.
    /// </summary>
    public void showRejoinConferenceCallButton() {
      // One user ID is the local user. For example, with 4 IDs, 3 or more connections count as
      // fully connected and reset the counter.
      if (VirtualConferenceCall.instance.ConnectionCount >= DndNetworkController.instance.userIds.Count - 1) {
        _rejoinCounter = 0;
        return;
      }

      _rejoinCounter++;
      if (_rejoinCounter < DorreRel.Config.THRESHOLD_REJOIN_CONFERENCE || !_showRejoinConferenceCallButton) return;

      _rejoinCounter = 0;
      _showRejoinConferenceCallButton = false;
      rejoinConferenceCallButton.SetActive(true);
      // The cooldown equals threshold times interval seconds; for example, a 5-second interval and
      // a threshold of 3 give 15 seconds.
      Invoke("enableShowRejoinConferenceCallButton", DorreRel.Config.THRESHOLD_REJOIN_CONFERENCE * DorreRel.Config.INTERVAL_REJOIN_CONFERENCE);
    }

    void enableShowRejoinConferenceCallButton() {
      _showRejoinConferenceCallButton = true;
    }

    public void rejoinConferenceCall() {
      StartCoroutine(rejoiningConferenceCall());
    }

    /// <summary>
    /// Hides the button before rejoining so it cannot be tapped twice.
    /// </summary>
    IEnumerator rejoiningConferenceCall() {
      rejoinConferenceCallButton.SetActive(false);
      yield return new WaitForEndOfFrame();
      VirtualConferenceCall.instance.joinRoom(Globals.channelId, false);
    }

    public void transferVideosToMapContainer() {
      isVideoConferenceMap = true;
      videoPanel.SetActive(false);
      StartCoroutine(refreshingMapContainer());
    }

    public void transferVideosFromMapToVideoLayout() {
      isVideoConferenceMap = false;
      videoPanel.SetActive(true);
      // Points the conference call at the panel container, presumably so new video tiles are
      // placed there.
      virtualConferenceCall.uVideoLayout = videoLayoutContainer.gameObject;
      StartCoroutine(refreshingVideoPanelContainer());
    }

    /// <summary>
    /// Waits for the frame to end plus 0.25 seconds before the rebuild, so tiles moved in the
    /// meantime are laid out.
    /// </summary>
    IEnumerator refreshingVideoPanelContainer() {
      yield return new WaitForEndOfFrame();
      yield return new WaitForSeconds(0.25f);
      LayoutRebuilder.ForceRebuildLayoutImmediate(videoLayoutContainer.GetComponent<RectTransform>());
      Canvas.ForceUpdateCanvases();
    }

    public void refreshMapContainer() {
      StartCoroutine(refreshingMapContainer());
    }

    IEnumerator refreshingMapContainer() {
      yield return new WaitForEndOfFrame();
      yield return new WaitForSeconds(0.25f);
      LayoutRebuilder.ForceRebuildLayoutImmediate(mapVideoPlayersContainer.GetComponent<RectTransform>());
      Canvas.ForceUpdateCanvases();
    }
    #endregion

    #region PRIVATE_METHODS

    #endregion

    #region DELEGATE_CALLBACKS

    #endregion

    #region UI_CALLBACKS

    #endregion

  }
}
