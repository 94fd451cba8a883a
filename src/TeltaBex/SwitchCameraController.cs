/*
 * Manages the webcam choice, the full-screen preference and the window's 16:9 shape. At startup it
 * requests a 1280x720 window, fills five camera dropdowns with the same device list and syncs five
 * full-screen toggles from PlayerPrefs. A dropdown change or full-screen toggle switches the
 * CameraDevice on this object and can restart the camera through UIDndCameraController. When
 * forced, a repeating check recomputes the height from the width and rebuilds the virtual camera
 * and render textures. currentWidth, _isInit and _isToggledFullScreen are the state shared between
 * these paths.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using BNB;
using BestHTTP;
using Byn.Awrtc.Unity;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


namespace TeltaBex
{
    public class SwitchCameraController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so other components can reach it from their Start.
        /// </summary>
        public static SwitchCameraController instance;
        public RawImage settingsCameraPreview;
        
        public RawImage targetTexture;

        public TMP_Dropdown mainMenuSettingsCamerasDropdown;
        public TMP_Dropdown playerGameFrameCamerasDropdown;
        public TMP_Dropdown playerToolbarCamerasDropdown;
        public TMP_Dropdown dmGameFrameCamerasDropdown;
        public TMP_Dropdown dmToolbarCamerasDropdown;
    
        public string selectedCamera;
        public Toggle mainMenuSettingsFullScreenToggle;
        public Toggle playerGameFrameFullScreenToggle;
        public Toggle playerToolbarFullScreenToggle;
        public Toggle dmGameFrameFullScreenToggle;
        public Toggle dmToolbarFullScreenToggle;

        /// <summary>
        /// Used by forcingAspectRatio to derive the window height from the width.
        /// </summary>
        private float aspectRatio = 16f/9f; // Your desired aspect ratio
        private Camera _mainCamera;
        /// <summary>
        /// Last width this class set or snapshotted; forcingAspectRatio only acts when Screen.width
        /// differs from it.
        /// </summary>
        private float currentWidth;
        private float currentHeight;

        /// <summary>
        /// Starts true and is cleared one second after Start; onToggleFullScreen ignores every call
        /// until then.
        /// </summary>
        [SerializeField] private bool _isInit = true;
        /// <summary>
        /// Guards onToggleFullScreen against re-entry: set at its start and cleared at the end of
        /// SetFullScreenToggles.
        /// </summary>
        [SerializeField] private bool _isToggledFullScreen;

        private void Awake()
        {
            instance = this;
            Application.targetFrameRate = 30;
         // Both branches request 1280x720 windowed; only the streaming branch records Screen's
         // reported size, while the other records 1280x720 directly.
         if (DndConfig.IS_THIRD_PARTY_STREAMING) {
            Screen.SetResolution(1280, 720, false);
            currentWidth = Screen.width;
            currentHeight = Screen.height;
         }
            else
            {
                Screen.SetResolution(1280, 720, false);
                currentWidth = 1280;
                currentHeight = 720;
            }
            
            OpenCameraDevice();
            SetFullScreenToggles();
        }

        private void Start()
        {
            // The preview texture is copied after 2 seconds and init ends after 1 second; both are
            // timed rather than tied to any event.
            Invoke(nameof(setSettingsCameraPreviewTexture), 2f);
            Invoke(nameof(finishedInit), 1f);
            // addVirtualCamera relies on this reference, which is only set here.
            _mainCamera = GetComponent<Camera>();
        }

        void Update()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                if (!UIDndGameController.instance.mainMenuCanvas.activeSelf)
                {
                }
            }
        }

        private void finishedInit() => _isInit = false;

        public void force1280x720AspectRatio()
        {
            // Only acts if the recorded width is not already 1280.
            if (currentWidth != 1280)
            {
                Screen.SetResolution(1280, 720, false);
                currentWidth = Screen.width;
                currentHeight = Screen.height;
            }
        }

        /// <summary>
        /// Reads the !FullScreen preference, where an unset value counts as 0 (off), and sets all
        /// five toggles to match.
        /// </summary>
        private void SetFullScreenToggles()
        {
            Debug.Log("[SwithCamereaController] SetFullScreenToggles toggle: " + PlayerPrefs.GetInt("!FullScreen"));
            if (PlayerPrefs.GetInt("!FullScreen") == 0)
            {
                mainMenuSettingsFullScreenToggle.isOn       = false;
                playerGameFrameFullScreenToggle.isOn        = false;
                playerToolbarFullScreenToggle.isOn              = false;
                dmGameFrameFullScreenToggle.isOn            = false;
                dmToolbarFullScreenToggle.isOn                  = false;
            }
            else
            {
                mainMenuSettingsFullScreenToggle.isOn       = true;
                playerGameFrameFullScreenToggle.isOn        = true;
                playerToolbarFullScreenToggle.isOn              = true;
                dmGameFrameFullScreenToggle.isOn            = true;
                dmToolbarFullScreenToggle.isOn                  = true;
            }

            // Clearing the flag here re-arms onToggleFullScreen once the toggles are updated.
            _isToggledFullScreen = false;
        }

        /// <summary>
        /// true restarts the periodic check: it snapshots the current size, stops any running
        /// resize coroutine, then checks once per second after a 5 second delay. false stops both
        /// without restarting.
        /// </summary>
        public void forceAspectRatioSwitching(bool isForce)
        {
            if (isForce)
            {
                currentWidth = Screen.width;
                currentHeight = Screen.height;
                
                if (_switchingAspectRatioCoroutine != null)
                {
                    StopCoroutine(_switchingAspectRatioCoroutine);
                }
                CancelInvoke(nameof(forceAspectRatio));
                InvokeRepeating(nameof(forceAspectRatio), 5f, 1f);
            }
            else
            {
                Debug.Log("Cancel forceAspectRatio");
                if (_switchingAspectRatioCoroutine != null)
                {
                    StopCoroutine(_switchingAspectRatioCoroutine);
                }
                CancelInvoke(nameof(forceAspectRatio));
            }
        }

        /// <summary>
        /// Shows targetTexture's texture in the settings preview and makes the preview fully white
        /// so the texture is not tinted.
        /// </summary>
        private void setSettingsCameraPreviewTexture()
        {
            settingsCameraPreview.color = Color.white;
            settingsCameraPreview.texture = targetTexture.texture;
        }

        Coroutine _switchingAspectRatioCoroutine;
        private void forceAspectRatio()
        {
            _switchingAspectRatioCoroutine = StartCoroutine(forcingAspectRatio());
        }
        
        /// <summary>
        /// Skipped for transparent windows. Only a width change triggers a resize, with height
        /// ceil(width / (16/9)): width 1000 gives 562.5, which becomes 563, and width 1920 gives
        /// 1080. A change in height alone is not corrected.
        /// </summary>
        private IEnumerator forcingAspectRatio()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW) yield break;
            
            yield return new WaitForEndOfFrame();
            
            if (currentWidth != Screen.width)
            {
                Debug.Log("switch width");
                int newHeight = (int)Mathf.Ceil(Screen.width / aspectRatio);
                Screen.SetResolution(Screen.width, newHeight, false);
                currentWidth = Screen.width;
                currentHeight = newHeight;
                
                // The virtual camera and render textures are rebuilt one frame after the new
                // resolution is requested.
                yield return new WaitForEndOfFrame();
                addVirtualCamera();
                UIDndCameraController.instance.setRenderTexturesDimensions();
            }
        }

        public void resetVirtualCamera()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING || !UIDndGameController.instance.isGameStart) return;
            addVirtualCamera();
            UIDndCameraController.instance.setRenderTexturesDimensions();
        }

        /// <summary>
        /// Skipped for third-party streaming or before the game starts. Destroy is deferred to the
        /// end of the frame, so the old and new ConferenceVirtualCamera briefly coexist on the
        /// camera object.
        /// </summary>
        private void addVirtualCamera()
        {
            if (DndConfig.IS_THIRD_PARTY_STREAMING || !UIDndGameController.instance.isGameStart) return;
            
            Debug.Log("addVirtualCamera destroy main camera");
            Destroy(_mainCamera.GetComponent<ConferenceVirtualCamera>());
            _mainCamera.gameObject.AddComponent<ConferenceVirtualCamera>();
        }

        /// <summary>
        /// Builds the dropdown list from a leading -- placeholder, then only front-facing devices
        /// other than the two excluded names; supported resolutions are only logged.
        /// </summary>
        private void OpenCameraDevice()
        {
            List<string> cameras = new List<string>();
            cameras.Add("--");
            foreach (WebCamDevice cam in WebCamTexture.devices)
            {
                if (cam.name != "AR Webcam" && cam.name != "AR D&D")
                {
                    Resolution[] resolutions = cam.availableResolutions;
                    if (resolutions != null)
                    {
                        foreach (Resolution res in resolutions)
                        {
                            Debug.Log("\t" + res.ToString());
                        }
                    }

                    if (cam.isFrontFacing)
                    {
                        cameras.Add(cam.name);
                    }
                }
            }
            updateDropdown(cameras);
        }

        /// <summary>
        /// Returns if the main menu dropdown is unassigned. Otherwise all five get the same list,
        /// so a given index means the same camera in each.
        /// </summary>
        public void updateDropdown(List<string> cameras)
        {
            if (mainMenuSettingsCamerasDropdown == null) return;
            mainMenuSettingsCamerasDropdown.options.Clear();
            mainMenuSettingsCamerasDropdown.AddOptions(cameras);
            
            playerGameFrameCamerasDropdown.options.Clear();
            playerGameFrameCamerasDropdown.AddOptions(cameras);
            
            playerToolbarCamerasDropdown.options.Clear();
            playerToolbarCamerasDropdown.AddOptions(cameras);
            
            dmGameFrameCamerasDropdown.options.Clear();
            dmGameFrameCamerasDropdown.AddOptions(cameras);
            
            dmToolbarCamerasDropdown.options.Clear();
            dmToolbarCamerasDropdown.AddOptions(cameras);
        }
        
        /// <summary>
        /// Selects the saved camera name in all five dropdowns; an unset or empty SavedCamera
        /// leaves them as they are. A name not in the list makes FindIndex return -1.
        /// </summary>
        public void goToDropdownValue()
        {
            if (PlayerPrefs.GetString("SavedCamera") != "")
            {
                Debug.Log("goToDropdownValue: " + PlayerPrefs.GetString("SavedCamera"));
                mainMenuSettingsCamerasDropdown.value = mainMenuSettingsCamerasDropdown.options.FindIndex(option => option.text == PlayerPrefs.GetString("SavedCamera"));
                playerGameFrameCamerasDropdown.value = playerGameFrameCamerasDropdown.options.FindIndex(option => option.text == PlayerPrefs.GetString("SavedCamera"));
                playerToolbarCamerasDropdown.value = playerToolbarCamerasDropdown.options.FindIndex(option => option.text == PlayerPrefs.GetString("SavedCamera"));
                dmGameFrameCamerasDropdown.value = dmGameFrameCamerasDropdown.options.FindIndex(option => option.text == PlayerPrefs.GetString("SavedCamera"));
                dmToolbarCamerasDropdown.value = dmToolbarCamerasDropdown.options.FindIndex(option => option.text == PlayerPrefs.GetString("SavedCamera"));
            }
        }

        /// <summary>
        /// Ignores the -- placeholder and any reselection of the current camera. The switch goes
        /// through the CameraDevice on this object, and while the main menu is hidden the camera is
        /// also restarted after a short delay.
        /// </summary>
        public void onDropdownChange(TMP_Dropdown dropdown)
        {
            List<TMP_Dropdown.OptionData> options = dropdown.GetComponent<TMP_Dropdown>().options;
            int currentValue = dropdown.GetComponent<TMP_Dropdown>().value;
            string cameraName = options[currentValue].text;
            if (cameraName == "--") return;
            
            if (selectedCamera != cameraName)
            {
                GetComponent<CameraDevice>().switchToCamera(cameraName);
                selectedCamera = cameraName;
                if (!UIDndGameController.instance.mainMenuCanvas.activeSelf)
                {
                    StartCoroutine(changingCamera());
                }
            }
        }

        /// <summary>
        /// Waits for the end of the frame and a further half second before asking
        /// UIDndCameraController to play the camera.
        /// </summary>
        private IEnumerator changingCamera()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.5f);
            UIDndCameraController.instance.playCamera(true);
            Debug.Log("changingCamera");
        }

        /// <summary>
        /// Flips !FullScreen between 0 and 1 (any non-zero value becomes 0), updates all toggles,
        /// switches again to the saved camera and restarts it. Setting _isToggledFullScreen first
        /// makes any call during the toggle updates return early.
        /// </summary>
        public void onToggleFullScreen()
        {
            if (_isInit || _isToggledFullScreen) return;
            
            _isToggledFullScreen = true;
            if (PlayerPrefs.GetInt("!FullScreen") == 0)
            {
                PlayerPrefs.SetInt("!FullScreen", 1);
            }
            else
            {
                PlayerPrefs.SetInt("!FullScreen", 0);
            }

            SetFullScreenToggles();
            
            GetComponent<CameraDevice>().switchToCamera(PlayerPrefs.GetString("SavedCamera"));
            
            StartCoroutine(changingCamera());
        }
    }
}
