/*
 * Drives the local player's camera, AR costume tracking, miniature, stats, name and room-code
 * display from pairs of UI toggles, one in a panel and one in a toolbar. Each onTap handler reads
 * whichever toggle of the pair governs the current window or streaming mode, applies the effect,
 * then copies the value onto the twin so both show the same state. enableCamera is the hub:
 * turning the camera on hides the raw camera image, switches costume tracking on and plays the
 * webcam texture, while turning it off reverses each step and brings the miniature back. Start
 * publishes the static instance and sizes the render textures, so other controllers that reach
 * this one through instance need Start to have run.
 */
using UnityEngine;
using BNB;
using UnityEngine.UI;
using Byn.Awrtc;

namespace TeltaBex
{
    public class UIDndCameraController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it is null until then, and a later instance would overwrite an
        /// earlier one.
        /// </summary>
        public static UIDndCameraController instance;

        public CameraDevice cameraDevice;
        public GameObject banuba;
        public GameObject mainCamera;
        public Camera gameCamera;
        public Camera mapRenderTextureCamera;
        public RenderTexture backgroundRenderTexture;
        public RenderTexture banubaRenderTexture;
        public RenderTexture costumeRenderTexture;
        public RenderTexture diceRenderTexture;
        public RenderTexture mapRenderTexture;

        /// <summary>
        /// Serves as the camera-off marker: enableCamera(false) activates it, enableCamera(true)
        /// deactivates it, and checkIfCameraViewImageActive and enableBodyAndFaceTracking read its
        /// activeSelf to tell which state is current.
        /// </summary>
        public GameObject cameraViewRawImage;

        [Header("Player")]
        public Toggle enablePlayerCameraToggle;
        public Toggle enablePlayerCostumeToggle;
        public Toggle enablePlayerStatsToggle;
        public Toggle enablePlayerNameToggle;
        public Toggle enablePlayerMiniatureToggle;

        /// <summary>
        /// Toolbar twins of the panel toggles above; the onTap handlers keep each pair showing the
        /// same value.
        /// </summary>
        public Toggle enablePlayerCameraToggleToolbar;
        public Toggle enablePlayerCostumeToggleToolbar;
        public Toggle enablePlayerToolbarStatsToggle;
        public Toggle enablePlayerToolbarNameToggle;
        public Toggle enablePlayerMiniatureToolbarToggle;

        [Header("DM")]
        public Toggle enableDMNameToggle;
        public Toggle enableToolbarDMNameToggle;
        public Toggle enableDMRoomCodeToggle;
        public Toggle enableToolbarDMRoomCodeToggle;

        public GameObject roomCodeMessageText;

        public GameObject faces;
        public GameObject bodyCostumeGroup;

        public GameObject playerNameBar;
        public GameObject roomCodeText;
        public GameObject playerStatsBar;

        private void Start()
        {
            instance = this;

            // The render textures are sized here once, from the screen size at startup.
            setRenderTexturesDimensions();
        }

        /// <summary>
        /// Resizes five render textures from the current screen size: banubaRenderTexture gets the
        /// full size and the other four get half, by integer division, so a 1920x1080 screen gives
        /// 960x540 and an odd width of 1921 also rounds down to 960.
        /// </summary>
        public void setRenderTexturesDimensions()
        {
            // Unity does not allow a created RenderTexture to change size, hence Release before
            // setting the new width and height and Create afterwards.
            backgroundRenderTexture.Release();
            backgroundRenderTexture.width = Screen.width / 2;
            backgroundRenderTexture.height = Screen.height / 2;
            backgroundRenderTexture.Create();

            banubaRenderTexture.Release();
            banubaRenderTexture.width = Screen.width;
            banubaRenderTexture.height = Screen.height;
            banubaRenderTexture.Create();

            costumeRenderTexture.Release();
            costumeRenderTexture.width = Screen.width / 2;
            costumeRenderTexture.height = Screen.height / 2;
            costumeRenderTexture.Create();

            diceRenderTexture.Release();
            diceRenderTexture.width = Screen.width / 2;
            diceRenderTexture.height = Screen.height / 2;
            diceRenderTexture.Create();

            mapRenderTexture.Release();
            mapRenderTexture.width = Screen.width / 2;
            mapRenderTexture.height = Screen.height / 2;
            mapRenderTexture.Create();
        }

        /// <summary>
        /// Plays or pauses the webcam texture of cameraDevice; with no texture it returns before
        /// doing anything, including the log.
        /// </summary>
        public void playCamera(bool isPlay)
        {
            if (cameraDevice.webCamTexture == null)
            {
                return;
            }

            Debug.Log("playCamera " + isPlay);

            if (isPlay)
            {
                cameraDevice.webCamTexture.Play();
                // Only the play path updates the video button texture here; on the pause path
                // enableCamera(false) switches it off itself.
                UIDndVideoConferenceController.instance.enableVideoButtonTexture(true);
            }
            else
            {
                // Pause is requested only while the texture is playing, so a stopped or already
                // paused texture is left alone.
                if (cameraDevice.webCamTexture.isPlaying)
                {
                    cameraDevice.webCamTexture.Pause();
                }
            }
        }

        /// <summary>
        /// Activates the banuba and main camera objects together and switches background
        /// segmentation on.
        /// </summary>
        public void enableBanuba()
        {
            banuba.SetActive(true);
            mainCamera.SetActive(true);

            UIDndBackgroundController.instance.enableBackgroundSegmentation(true);
        }

        /// <summary>
        /// Because enableCamera leaves cameraViewRawImage active while the camera is off, this
        /// shows the player's miniature when the camera is off and hides every miniature when it is
        /// on.
        /// </summary>
        public void checkIfCameraViewImageActive()
        {
            if (cameraViewRawImage.activeSelf == true)
            {
                UIDndMapController.instance.showMiniature();
            }
            else
            {
                UIDndMapController.instance.hideAllMiniatures();
            }
        }

        /// <summary>
        /// Unlike onTapEnableCameraToggle, this writes both toggles of each pair directly instead
        /// of reading one and mirroring it, so the result is the same in every window mode; the
        /// visibility swap matches showCostumeToggle(false).
        /// </summary>
        public void disableCamera()
        {
            Debug.Log("disableCamera");
            // Assigning Toggle.isOn raises onValueChanged when the value changes, so any listener
            // wired to these toggles also runs.
            enablePlayerCameraToggle.isOn = false;
            enablePlayerCameraToggleToolbar.isOn = false;

            enablePlayerMiniatureToggle.isOn = true;
            enablePlayerMiniatureToolbarToggle.isOn = true;

            enablePlayerCostumeToggle.gameObject.SetActive(false);
            enablePlayerCostumeToggleToolbar.gameObject.SetActive(false);

            enablePlayerMiniatureToggle.gameObject.SetActive(true);
            enablePlayerMiniatureToolbarToggle.gameObject.SetActive(true);

            enableCamera(false);
        }

        /// <summary>
        /// In transparent-window mode the toolbar toggle is read and the panel toggle is set to
        /// match; otherwise the panel toggle is read and the toolbar one follows. For example, with
        /// IS_TRANSPARENT_WINDOW true and the toolbar toggle switched on, the costume toggles are
        /// shown, the camera starts and the panel toggle is set on. The costume, miniature and
        /// stats handlers repeat this pattern.
        /// </summary>
        public void onTapEnableCameraToggle()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (enablePlayerCameraToggleToolbar.isOn)
                {
                    showCostumeToggle(true);

                    enableCamera(true);

                    enablePlayerCameraToggle.isOn = true;

                    // Miniatures are switched to transparent only when the camera turns on; the
                    // off branch does not switch them back.
                    if (MapController.instance.is3DMap)
                    {
                        UIDndMapController.instance.switch3DMiniaturesTransparent(true);
                    }
                }
                else
                {
                    showCostumeToggle(false);

                    enableCamera(false);

                    enablePlayerCameraToggle.isOn = false;
                }
            }
            else
            {
                if (enablePlayerCameraToggle.isOn)
                {
                    showCostumeToggle(true);

                    enableCamera(true);

                    enablePlayerCameraToggleToolbar.isOn = true;

                    if (MapController.instance.is3DMap)
                    {
                        UIDndMapController.instance.switch3DMiniaturesTransparent(true);
                    }
                }
                else
                {
                    showCostumeToggle(false);

                    enableCamera(false);

                    enablePlayerCameraToggleToolbar.isOn = false;
                }
            }
        }

        /// <summary>
        /// Swaps which pair is visible: true shows the costume pair and hides the miniature pair,
        /// false does the opposite.
        /// </summary>
        public void showCostumeToggle(bool isShowCostumeToggles)
        {
            if (isShowCostumeToggles)
            {
                enablePlayerMiniatureToggle.gameObject.SetActive(false);
                enablePlayerMiniatureToolbarToggle.gameObject.SetActive(false);

                enablePlayerCostumeToggle.gameObject.SetActive(true);
                enablePlayerCostumeToggleToolbar.gameObject.SetActive(true);
            }
            else
            {
                enablePlayerCostumeToggle.gameObject.SetActive(false);
                enablePlayerCostumeToggleToolbar.gameObject.SetActive(false);

                enablePlayerMiniatureToggle.gameObject.SetActive(true);
                enablePlayerMiniatureToolbarToggle.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Changes only the panel miniature toggle; its toolbar twin keeps its current interactable
        /// state.
        /// </summary>
        public void enablePlayerMiniatureToggleInteractable(bool isEnable)
        {
            enablePlayerMiniatureToggle.interactable = isEnable;
        }

        /// <summary>
        /// Turning the camera on or off also moves the costume toggles, miniatures, avatar and
        /// tracking into matching states, and each branch undoes what the other sets.
        /// </summary>
        public void enableCamera(bool isEnable)
        {
            if (isEnable)
            {
                // This must happen before onTapEnableARCostumeToggle below, because on a 3D map
                // enableBodyAndFaceTracking returns early while this image is active, which would
                // leave tracking off.
                cameraViewRawImage.SetActive(false);

                enablePlayerCostumeToggle.interactable = true;
                enablePlayerCostumeToggleToolbar.interactable = true;


                // On a 3D map the miniatures and avatar stay visible while the camera is on; only
                // a 2D map hides them.
                if (!MapController.instance.is3DMap)
                {
                    UIDndMapController.instance.hideAllMiniatures();

                    ReadyPlayerMeLoadAvatar.instance.targetParent.gameObject.SetActive(false);
                }

                // Both costume toggles are set on before onTapEnableARCostumeToggle reads one of
                // them, so it takes its enable branch here in either window mode.
                enablePlayerCostumeToggle.isOn = true;
                enablePlayerCostumeToggleToolbar.isOn = true;

                onTapEnableARCostumeToggle();

                playCamera(true);

                UIDndVideoConferenceController.instance.enableVideoButtonTexture(true);
            }
            else
            {
                // Showing the raw image marks the camera as off for checkIfCameraViewImageActive
                // and enableBodyAndFaceTracking.
                cameraViewRawImage.SetActive(true);

                UIDndVideoConferenceController.instance.enableVideoButtonTexture(false);
                

                enablePlayerCostumeToggle.isOn = false;
                enablePlayerCostumeToggleToolbar.isOn = false;

                // The costume toggles stay off and locked until the camera is enabled again.
                enablePlayerCostumeToggle.interactable = false;
                enablePlayerCostumeToggleToolbar.interactable = false;

                enablePlayerMiniatureToggle.isOn = true;
                enablePlayerMiniatureToolbarToggle.isOn = true;

                UIDndMapController.instance.showMiniature();

                ReadyPlayerMeLoadAvatar.instance.targetParent.gameObject.SetActive(true);

                disableBodyAndFaceTracking();

                // Pauses rather than stops the webcam texture, and does nothing if it is not
                // playing or there is no texture.
                playCamera(false);
            }
        }

        /// <summary>
        /// Same as cameraViewRawImage.SetActive(isEnable); it changes the camera-off marker without
        /// touching toggles, tracking or the webcam.
        /// </summary>
        public void enableCameraRawViewImage(bool isEnable)
        {
            if (isEnable)
            {
                cameraViewRawImage.SetActive(true);
            }
            else
            {
                cameraViewRawImage.SetActive(false);
            }
        }

        /// <summary>
        /// Applies the same governing-toggle rule as onTapEnableCameraToggle to costume tracking;
        /// enableCamera(true) also calls it after setting both costume toggles on.
        /// </summary>
        public void onTapEnableARCostumeToggle()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (enablePlayerCostumeToggleToolbar.isOn)
                {
                    enableBodyAndFaceTracking();

                    enablePlayerCostumeToggle.isOn = true;
                }
                else
                {
                    disableBodyAndFaceTracking();

                    enablePlayerCostumeToggle.isOn = false;
                }
            }
            else
            {
                if (enablePlayerCostumeToggle.isOn)
                {
                    enableBodyAndFaceTracking();

                    enablePlayerCostumeToggleToolbar.isOn = true;
                }
                else
                {
                    disableBodyAndFaceTracking();

                    enablePlayerCostumeToggleToolbar.isOn = false;
                }
            }
        }

        /// <summary>
        /// On a 3D map, tracking is refused while cameraViewRawImage is active, that is while the
        /// camera is off; on a 2D map it is always switched on.
        /// </summary>
        public void enableBodyAndFaceTracking()
        {
            if (MapController.instance.is3DMap)
            {
                if (cameraViewRawImage.activeSelf)
                {
                    return;
                }
            }

            banuba.SetActive(true);
            bodyCostumeGroup.SetActive(true);
            faces.SetActive(true);
            // The face mesh belongs to UIDndCharacterController, so that controller's Start must
            // have set its instance before this runs.
            UIDndCharacterController.instance.facemesh.SetActive(true);
        }

        /// <summary>
        /// Hides only the faces and body costumes; banuba and the face mesh that
        /// enableBodyAndFaceTracking activated stay active.
        /// </summary>
        public void disableBodyAndFaceTracking()
        {
            faces.SetActive(false);
            bodyCostumeGroup.SetActive(false);
        }

        /// <summary>
        /// Follows the same toolbar-or-panel rule, showing the player's miniature or hiding all
        /// miniatures and setting the other toggle to match.
        /// </summary>
        public void onTapEnableMiniature()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (enablePlayerMiniatureToolbarToggle.isOn)
                {
                    UIDndMapController.instance.showMiniature();

                    enablePlayerMiniatureToggle.isOn = true;
                }
                else
                {
                    UIDndMapController.instance.hideAllMiniatures();

                    enablePlayerMiniatureToggle.isOn = false;
                }
            }
            else
            {
                if (enablePlayerMiniatureToggle.isOn)
                {
                    UIDndMapController.instance.showMiniature();

                    enablePlayerMiniatureToolbarToggle.isOn = true;
                }
                else
                {
                    UIDndMapController.instance.hideAllMiniatures();

                    enablePlayerMiniatureToolbarToggle.isOn = false;
                }
            }
        }

        /// <summary>
        /// Same rule for the stats bar: the governing toggle decides whether playerStatsBar is
        /// visible, and its twin is set to match.
        /// </summary>
        public void onTapEnablePlayerStatsToggle()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (enablePlayerToolbarStatsToggle.isOn)
                {
                    playerStatsBar.SetActive(true);
                    enablePlayerStatsToggle.isOn = true;
                }
                else
                {
                    playerStatsBar.SetActive(false);
                    enablePlayerStatsToggle.isOn = false;
                }
            }
            else
            {
                if (enablePlayerStatsToggle.isOn)
                {
                    playerStatsBar.SetActive(true);
                    enablePlayerToolbarStatsToggle.isOn = true;
                }
                else
                {
                    playerStatsBar.SetActive(false);
                    enablePlayerToolbarStatsToggle.isOn = false;
                }
            }
        }

        /// <summary>
        /// Unlike the handlers above, the mode switch here is IS_THIRD_PARTY_STREAMING: when
        /// streaming, the toolbar toggle drives playerNameBar; otherwise the name text on the local
        /// video is updated and broadcast, and the toolbar toggle is neither read nor mirrored.
        /// </summary>
        public void onTapEnablePlayerNameToggle()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                if (enablePlayerToolbarNameToggle.isOn)
                {
                    playerNameBar.SetActive(true);
                    enablePlayerNameToggle.isOn = true;
                }
                else
                {
                    playerNameBar.SetActive(false);
                    enablePlayerNameToggle.isOn = false;
                }
            }
            else
            {
                onTapCharacterTextToggleInAppVideo();
            }
        }

        /// <summary>
        /// Drives the same playerNameBar as the player name toggle, so whichever of the two
        /// handlers runs last decides its visibility.
        /// </summary>
        public void onTapEnableDMNameToggle()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                if (enableToolbarDMNameToggle.isOn)
                {
                    playerNameBar.SetActive(true);
                    enableDMNameToggle.isOn = true;
                }
                else
                {
                    playerNameBar.SetActive(false);
                    enableDMNameToggle.isOn = false;
                }

            }
            else
            {
                onTapCharacterTextToggleInAppVideo();
            }
        }

        /// <summary>
        /// Picks the DM toggle or the player toggle by isDungeonMaster, shows or hides the
        /// character name text on the local video to match it, and sends that state over the
        /// network. For example, a DM with enableDMNameToggle off hides the text and sends false,
        /// whatever the player toggle shows.
        /// </summary>
        private void onTapCharacterTextToggleInAppVideo()
        {
            bool textActive = false;
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (enableDMNameToggle.isOn)
                {
                    // selfVideo must carry a VideoProperty component with characterNameText set,
                    // or this line throws.
                    GreenScreenPlayerController.instance.selfVideo.GetComponent<VideoProperty>().characterNameText.gameObject.SetActive(true);
                    textActive = true;
                }
                else
                {
                    GreenScreenPlayerController.instance.selfVideo.GetComponent<VideoProperty>().characterNameText.gameObject.SetActive(false);
                    textActive = false;
                }
            }
            else
            {
                if (enablePlayerNameToggle.isOn)
                {
                    GreenScreenPlayerController.instance.selfVideo.GetComponent<VideoProperty>().characterNameText.gameObject.SetActive(true);
                    textActive = true;
                }
                else
                {
                    GreenScreenPlayerController.instance.selfVideo.GetComponent<VideoProperty>().characterNameText.gameObject.SetActive(false);
                    textActive = false;
                }
            }

            // Sent on every call, even when the value has not changed.
            DndNetworkController.instance.sendEventCharacterTextActive(textActive);
        }

        /// <summary>
        /// When streaming, roomCodeText follows the toolbar toggle and the panel toggle is
        /// mirrored; otherwise roomCodeMessageText follows the panel toggle and the toolbar toggle
        /// is left as it is.
        /// </summary>
        public void onTapEnableDMRoomCodeToggle()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                if (enableToolbarDMRoomCodeToggle.isOn)
                {
                    roomCodeText.SetActive(true);
                    enableDMRoomCodeToggle.isOn = true;
                }
                else
                {
                    roomCodeText.SetActive(false);
                    enableDMRoomCodeToggle.isOn = false;
                }
            }
            else
            {
                if (enableDMRoomCodeToggle.isOn)
                {
                    roomCodeMessageText.SetActive(true);
                }
                else
                {
                    roomCodeMessageText.SetActive(false);
                }

            }
        }

        /// <summary>
        /// Turns the name bar back on and sets all four name toggles on; it neither updates the
        /// in-video name text nor sends a network event.
        /// </summary>
        public void resetNameBar()
        {
            playerNameBar.SetActive(true);

            enablePlayerNameToggle.isOn = true;
            enablePlayerToolbarNameToggle.isOn = true;
            enableDMNameToggle.isOn = true;
            enableToolbarDMNameToggle.isOn = true;
        }
    }
}
