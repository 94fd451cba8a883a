/*
 * Sets the scene background behind the segmented camera image from a string key. The key picks a
 * bundled texture, a 3D environment or a cleared state, and any other value is treated as an image
 * URL to download and fit. changeSegmentedBackground is the entry point: showBG turns the
 * background quad, segmentation and camera group back on, then the texture goes either to the
 * shared material (third-party streaming) or to the DM and player green-screen RawImages. 3D keys
 * instead hide the quad, place the background camera for that environment and flag the
 * MapController as 3D, and that flag later gates camera moves. The other methods open the
 * custom-background windows through UploadManager and fill the picker containers with one tile per
 * uploaded background that UserContentManager returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static DorreRel.Delegate;
using BNB;

namespace TeltaBex
{
    public class UIDndBackgroundController : MonoBehaviour
    {
        /// <summary>
        /// Assigned only once Start runs, so other controllers reach this component through it only
        /// from then on.
        /// </summary>
        public static UIDndBackgroundController instance;

        /// <summary>
        /// Key or URL of the last applied background. A repeat of a non-empty key is skipped, and
        /// setBackgroundCameraInitPos reads this value to choose the 3D camera pose, so it must be
        /// set before that call.
        /// </summary>
        [SerializeField] private string _currentBackground = "";

        private string _filePath = "";
        
        // BNB
        public ColoredBackground coloredBackground;

        /// <summary>
        /// Carries the background in _MainTex for third-party streaming mode; Start gives it the
        /// chroma key texture.
        /// </summary>
        public Material dndBackgroundMaterial;
        
        public Camera backgroundCamera;
        public Transform backgroundCameraGroup;
        public Transform customBGContainer;
        public Transform customBGContainerToolbar;
        
        public Texture tavernLogoTexture;
        public Texture caveTexture;
        public Texture desertTexture;
        public Texture forestTexture;
        public Texture mountainTexture;
        public Texture shopTexture;
        public Texture tavernTexture;
        public Texture townTexture;
        public Texture teltabexTexture;
        public Texture roomTexture;
        public Texture teltabexVideoLayout;
        public Texture videoLayout01;
        public Texture videoLayout02;
        public Texture throneRoomTexture;
        public Texture chromaKeyTexture;
        public GameObject greenScreenBlackBG;

        // Test Greenscreen Background
        public GameObject dmGreenScreenBackgroundParent;
        /// <summary>
        /// The DM and player RawImages each need an AspectRatioFitter and a RectTransform, because
        /// fitOnlineTexture and resetBGAspectRatios fetch both with GetComponent.
        /// </summary>
        public RawImage dmGreenScreenBackground;
        public GameObject playerGreenScreenBackgroundParent;
        public RawImage playerGreenScreenBackground;

        [Header("3D Map")] 
        public GameObject crypt3D;
        public GameObject inn3D;
        public GameObject forest3D;
        public GameObject ship3D;
        public GameObject winterForest3D;
        
        public Camera mapCamera;
        public GameObject mapRenderTextureCamera;
        public GameObject backgroundQuad;

        /// <summary>
        /// Taken from this GameObject in Start. Its is2DMap and is3DMap flags decide whether showBG
        /// may reset the camera and whether setBackgroundCameraAndRotation applies a pose.
        /// </summary>
        private MapController _mapController;

        /// <summary>
        /// Smallest quad scale used in third-party streaming mode. showBG resets the quad to it,
        /// and maximizeBackgroundQuad scales a downloaded image up until one axis reaches it.
        /// </summary>
        private float minBackgroundQuadScaleX = 7.2875f;
        private float minBackgroundQuadScaleY = 4.0986f;

        /// <summary>
        /// Downloaded texture size in world units, pixels divided by 1000; for example, 1920x1080
        /// gives 1.92 by 1.08.
        /// </summary>
        private float _bgWidth;
        private float _bgHeight;

        /// <summary>
        /// True while onTapFlipCameraView has the 3D camera turned 180 degrees; cleared whenever a
        /// new camera pose is applied.
        /// </summary>
        private bool isCameraFlipped;
        /// <summary>
        /// Lets the GIF callback in DownloadImage apply and fit only the first texture it receives
        /// after each download resets it.
        /// </summary>
        private bool _loadGif;

        // Start is called before the first frame update
        void Start()
        {
            // The chroma key texture set below is the material's starting background until a key
            // is applied.
            instance = this;
            _mapController = GetComponent<MapController>();
            // we use a simple rgb chroma key instead
            dndBackgroundMaterial.SetTexture("_MainTex", chromaKeyTexture);
        }

        public void showSelectCustomBGWindow(bool isShow)
        {
            // Opening shows the toolbar variant in transparent-window mode and the regular window
            // otherwise, then reloads the list. Closing hides both variants whatever the mode.
            if (isShow)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    UploadManager.instance.selectCustomMediaToolbarWindow.SetActive(true);
                }
                else
                {
                    UploadManager.instance.selectCustomMediaWindow.SetActive(true);
                }
                getCustomBackground();
            }
            else
            {
                UploadManager.instance.selectCustomMediaWindow.SetActive(false);
                UploadManager.instance.selectCustomMediaToolbarWindow.SetActive(false);
            }
        }

        public void showUploadCustomBGWindow(bool isShow)
        {
            // Hides the title input and file name rows of both window variants before the upload
            // window opens, so the form starts without them.
            UploadManager.instance.customMediaTitleInputField.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaTitleInputFieldToolbar.transform.parent.gameObject.SetActive(false);
            
            UploadManager.instance.customMediaNameText.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaNameTextToolbar.transform.parent.gameObject.SetActive(false);
            
            UploadManager.instance.showUploadCustomMediaWindow(isShow);
            
            UploadManager.instance.uploadCustomMediaTitleText.text = "custom background";
            UploadManager.instance.uploadCustomMediaTitleTextToolbar.text = "custom background";
            
            // Uses the same "background" type string that getCustomBackground requests from
            // UserContentManager.
            UploadManager.instance.setMediaType("background");
        }

        public void onTapUploadBackgroundFile()
        {
            UploadManager.instance.onTapUploadFile();
        }
        
        public void refreshSelectBackgroundWindow()
        {
            // Closes the progress and upload windows, then reloads the picker so the new upload
            // appears as a tile.
            UploadManager.instance.showUploadingInProgressWindow(false);
            UploadManager.instance.showUploadCustomMediaWindow(false);
            
            getCustomBackground();
        }
        
        public void getCustomBackground()
        {
            // Shows the loading indicator for the active window variant only. The callback hides
            // both indicators, so either variant gets cleared.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UploadManager.instance.moreWindowLoadingSelectCustomMediaToolbar.SetActive(true);
            }
            else
            {
                UploadManager.instance.moreWindowLoadingSelectCustomMedia.SetActive(true);
            }
            
            // Old tiles are removed before the request, so the callback, which adds every returned
            // item, doesn't duplicate the list.
            clearContainer();

            // The callback builds one tile per returned Media in list order. An empty list leaves
            // only the add panel and still hides the loading indicators.
            UserContentManager.getUserContent("background", delegate(List<Media> medias)
            {
                foreach (Media media in medias)
                {
                    loadBGMedia(media);
                    Debug.Log("[UIDndBGController] getCustomBG: " + media.stringify());
                }
                UploadManager.instance.moreWindowLoadingSelectCustomMedia.SetActive(false);
                UploadManager.instance.moreWindowLoadingSelectCustomMediaToolbar.SetActive(false);
            });
        }

        /// <summary>
        /// Builds one picker tile from the shared moreItemPrefab. It goes in the toolbar container
        /// in transparent-window mode and in the regular container otherwise, and both branches run
        /// the same steps.
        /// </summary>
        private void loadBGMedia(Media media)
        {
            GameObject tempGO;

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                tempGO = Instantiate(UIDungeonMasterController.instance.moreItemPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                tempGO.transform.SetParent(customBGContainerToolbar, false);
    
            
                // The tile's first child must hold a PanelSelection. Its effectName gets the media
                // URL, the kind of value changeSegmentedBackground treats as an image to download
                // in its default case.
                tempGO.transform.GetChild(0).GetComponent<PanelSelection>().effectName = media.url;
                tempGO.transform.GetChild(0).GetComponent<PanelSelection>().mediaId = media.mediaId;
            
                UIDungeonMasterController.instance.loadCustomPanel(tempGO, "background");
                UIDungeonMasterController.instance.loadOnlineImageToThumbnail(media.url, tempGO, customBGContainerToolbar);
                return;
            }
            
            tempGO = Instantiate(UIDungeonMasterController.instance.moreItemPrefab);
            tempGO.transform.SetParent(customBGContainer, false);
    
            
            tempGO.transform.GetChild(0).GetComponent<PanelSelection>().effectName = media.url;
            tempGO.transform.GetChild(0).GetComponent<PanelSelection>().mediaId = media.mediaId;
 
            UIDungeonMasterController.instance.loadCustomPanel(tempGO, "background");
            UIDungeonMasterController.instance.loadOnlineImageToThumbnail(media.url, tempGO, customBGContainer);
        }
        
        private void clearContainer()
        {
            Debug.Log("clearContainer");

            // Unity's Destroy takes effect at the end of the frame, so removing children while
            // enumerating the transform leaves the loop intact. The child named addCustomPanel is
            // kept in both containers.
            foreach ( Transform child  in customBGContainer)
            {
                if (child.name != "addCustomPanel")
                {
                    Destroy(child.gameObject);
                }
            }

            foreach ( Transform child  in customBGContainerToolbar)
            {
                if (child.name != "addCustomPanel")
                {
                    Destroy(child.gameObject);
                }
            }
        }
        
        public void enableBackgroundSegmentation(bool isEnable)
        {
            // Segmentation is switched on and off by activating or deactivating the
            // ColoredBackground GameObject.
            coloredBackground.gameObject.SetActive(isEnable);
        }

        private void maximizeBackgroundQuad()
        {
            float scaleAmount = 1;
            
            // x is checked first. If x is below its minimum, y is scaled by the same ratio and its
            // own minimum isn't checked. A quad already at or above both minimums keeps
            // scaleAmount 1, so it is never shrunk.
            if (backgroundQuad.transform.localScale.x < minBackgroundQuadScaleX)
            {
                // Example: 1920x1080 gives 1.92 by 1.08, the ratio is 7.2875/1.92 ≈ 3.796, and the
                // result is about 7.2875 by 4.099. A portrait 1080x1920 gives a ratio of ≈ 6.748
                // and about 7.2875 by 12.956.
                scaleAmount = minBackgroundQuadScaleX / backgroundQuad.transform.localScale.x;
            }
            else if (backgroundQuad.transform.localScale.y < minBackgroundQuadScaleY)
            {
                scaleAmount = minBackgroundQuadScaleY / backgroundQuad.transform.localScale.y;
            }
            
            backgroundQuad.transform.localScale = new Vector3(backgroundQuad.transform.localScale.x * scaleAmount, backgroundQuad.transform.localScale.y * scaleAmount, 1);
        }

        // Downloading image from web
        IEnumerator DownloadImage(string MediaUrl)
        {
            // Loads the URL as a texture. On a network or HTTP error only the error is logged and
            // _currentBackground keeps its old value, so the same URL can be requested again.
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
                Debug.Log(request.error);
            else
            {
                // The cast holds because the request was created by
                // UnityWebRequestTexture.GetTexture.
                Texture myTexture = ((DownloadHandlerTexture) request.downloadHandler).texture;
                
                if (DndConfig.IS_THIRD_PARTY_STREAMING == true)
                {
                    // Streaming mode sizes the quad to the image's proportions, then enlarges it
                    // to cover the minimum area before putting the texture on the material.
                    _bgWidth = myTexture.width / 1000f;
                    _bgHeight = myTexture.height / 1000f;

                    backgroundQuad.transform.localScale = new Vector3(_bgWidth, _bgHeight, 1);
                    maximizeBackgroundQuad();
                    
                    dndBackgroundMaterial.SetTexture("_MainTex", myTexture);
                }
                else
                {
                    // Both views show the first decoded image at once. For a GIF, the animated
                    // frames then replace it on one view only.
                    dmGreenScreenBackground.texture = myTexture;
                    playerGreenScreenBackground.texture = myTexture;
                    
                    // Decided only by the URL's extension, compared exactly with ".gif".
                    if (StringUtils.getPathExtension(MediaUrl) == ".gif") 
                    {
                        _loadGif = false;
                        // This GameObject and the URL are passed to iPlayGif. Any textures that
                        // reach the callback after the first are ignored until the next GIF
                        // download resets the flag.
                        PGif.iPlayGif(MediaUrl, gameObject, MediaUrl, delegate(Texture2D texture2D)
                        {
                            if (!_loadGif)
                            {
                                // Only the view for the local role receives the GIF texture; the
                                // other view keeps the static first image.
                                if (UIDndGameController.instance.isDungeonMaster)
                                {
                                    dmGreenScreenBackground.texture = texture2D;
                                }
                                else
                                {
                                    playerGreenScreenBackground.texture = texture2D;
                                }
                                    
                                fitOnlineTexture(texture2D.width, texture2D.height);
                                _loadGif = true;
                            }
                        }, null, false);
                    }
                    else // if file is still jpeg from the URL
                    {
                        // Non-GIF images are fitted from the downloaded texture's own size.
                        fitOnlineTexture(myTexture.width, myTexture.height);
                    }
                }

                // Recorded only after a successful download, so later requests for this URL are
                // skipped.
                _currentBackground = MediaUrl;
            }
        }

        private void fitOnlineTexture(float width, float height)
        {
            // Example: 1920x1080 gives an aspect of about 1.778.
            float aspect = width / height;
            
            // Portrait images let height drive width, while landscape and square images let width
            // drive height, so the whole image stays inside the parent rect.
            if (height > width)
            {
                dmGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectMode =
                    AspectRatioFitter.AspectMode.HeightControlsWidth;
                playerGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectMode =
                    AspectRatioFitter.AspectMode.HeightControlsWidth;
            }
            else
            {
                dmGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectMode =
                    AspectRatioFitter.AspectMode.WidthControlsHeight;
                playerGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectMode =
                    AspectRatioFitter.AspectMode.WidthControlsHeight;
            }
            
            dmGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectRatio = aspect;
            playerGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectRatio = aspect;

            //NOTE: Reset Image Position and Anchors to 0
            dmGreenScreenBackground.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            // With anchors stretched to the parent and a zero sizeDelta, the fitter works from the
            // full parent rect instead of a size left by an earlier image.
            dmGreenScreenBackground.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            dmGreenScreenBackground.GetComponent<RectTransform>().anchorMax = Vector2.one;
            dmGreenScreenBackground.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            playerGreenScreenBackground.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            playerGreenScreenBackground.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            playerGreenScreenBackground.GetComponent<RectTransform>().anchorMax = Vector2.one;
            playerGreenScreenBackground.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
        
        public void changeSegmentedBackground(string bg)
        {
            Debug.Log("changeSegmentedBackground: " + bg);
            // A repeat of the current non-empty key does nothing. An empty key always passes, so
            // the default background can be applied again.
            if(_currentBackground == bg && _currentBackground != "")
            {
                return;
            }

            switch (bg)
            {
                // Any key not matched below is treated as an image URL. The early return means
                // _currentBackground is set by DownloadImage, and only once the download succeeds.
                default:
                {
                    showBG();
                    StartCoroutine(DownloadImage(bg));
                    return;
                }
                case "clear":
                {
                    // Hides the quad, segmentation and background camera without calling showBG,
                    // so the 3D environments and camera pose stay as they are.
                    backgroundQuad.SetActive(false);
                    enableBackgroundSegmentation(false);
                    backgroundCameraGroup.gameObject.SetActive(false);
                    break;
                }
                case "room":
                {
                    // room, tavernLogo, cave, desert and forest set only the two RawImages;
                    // mountain, shop and town set only the material, whatever the streaming mode.
                    showBG();
                    dmGreenScreenBackground.texture = roomTexture;
                    playerGreenScreenBackground.texture = roomTexture;
                    break;
                }
                case "teltabex layout":
                {
                    showBG();

                    // Layout and throne keys branch on streaming mode. Streaming puts the texture
                    // on the material; otherwise both RawImages get it, after the fixed aspect
                    // ratio is restored.
                    if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
                    {
                        dndBackgroundMaterial.SetTexture("_MainTex", teltabexVideoLayout);
                    }
                    else
                    {
                        resetBGAspectRatios();
                        dmGreenScreenBackground.texture = teltabexVideoLayout;
                        playerGreenScreenBackground.texture = teltabexVideoLayout;
                    }
                    break;
                }
                case "ttrpg layout 01":
                {
                    showBG();

                    if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
                    {
                        dndBackgroundMaterial.SetTexture("_MainTex", videoLayout01);
                    }
                    else
                    {
                        resetBGAspectRatios();
                        dmGreenScreenBackground.texture = videoLayout01; 
                        playerGreenScreenBackground.texture = videoLayout01; 
                    }
                    break;
                }
                case "ttrpg layout 02":
                {
                    showBG();

                    if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
                    {
                        dndBackgroundMaterial.SetTexture("_MainTex", videoLayout02);
                    }
                    else
                    {
                        resetBGAspectRatios();
                        dmGreenScreenBackground.texture = videoLayout02;
                        playerGreenScreenBackground.texture = videoLayout02; 
                    }
                    break;
                }
                case "throne":
                {
                    showBG();

                   if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
                   {
                       dndBackgroundMaterial.SetTexture("_MainTex", throneRoomTexture);
                   }
                   else
                   {
                       resetBGAspectRatios();
                       dmGreenScreenBackground.texture = throneRoomTexture;
                       playerGreenScreenBackground.texture = throneRoomTexture;
                   }
                 
                    break;
                }
                case "tavernLogo":
                {
                    showBG();
                    dmGreenScreenBackground.texture = tavernLogoTexture;
                    playerGreenScreenBackground.texture = tavernLogoTexture;
                    break;
                }
                case "cave":
                {
                    showBG();
                    dmGreenScreenBackground.texture = caveTexture;
                    playerGreenScreenBackground.texture = caveTexture;
                    break;
                }
                case "desert":
                {
                    showBG();
                    dmGreenScreenBackground.texture = desertTexture;
                    playerGreenScreenBackground.texture = desertTexture;
                    break;
                }
                case "forest":
                {
                    showBG();
                    dmGreenScreenBackground.texture = forestTexture;
                    playerGreenScreenBackground.texture = forestTexture;
                    break;
                }
                case "mountain":
                {
                    showBG();
                    dndBackgroundMaterial.SetTexture("_MainTex", mountainTexture);
                    break;
                }
                case "shop":
                {
                    showBG();
                    dndBackgroundMaterial.SetTexture("_MainTex", shopTexture);
                    break;
                }
                case "town":
                {
                    showBG();
                    dndBackgroundMaterial.SetTexture("_MainTex", townTexture);
                    break;
                }
                case "3d crypt":
                {
                    // Only a non-DM view activates the environment and the wider camera. The DM
                    // side still gets the camera pose, the 3D map flag and the hidden map
                    // segmentation.
                    if (!UIDndGameController.instance.isDungeonMaster)
                    {
                        enable3DPlayerSettings();
                        crypt3D.SetActive(true);
                    }
                    // Set before enable3DEnvironmentSettings because setBackgroundCameraInitPos
                    // reads it to choose the camera position.
                    _currentBackground = bg;
                    enable3DEnvironmentSettings();
                    break;
                }
                case "3d inn":
                {
                    if (!UIDndGameController.instance.isDungeonMaster)
                    {
                        enable3DPlayerSettings();
                        inn3D.SetActive(true);
                    }
                    _currentBackground = bg;
                    enable3DEnvironmentSettings();
                    break;
                }
                case "3d forest":
                {
                    if (!UIDndGameController.instance.isDungeonMaster)
                    {
                        enable3DPlayerSettings();
                        forest3D.SetActive(true);
                    }
                    _currentBackground = bg;
                    enable3DEnvironmentSettings();
                    break;
                }
                case "3d ship":
                {
                    if (!UIDndGameController.instance.isDungeonMaster)
                    {
                        enable3DPlayerSettings();
                        ship3D.SetActive(true);
                    }
                    _currentBackground = bg;
                    enable3DEnvironmentSettings();
                    break;
                }
                case "3d winter forest":
                {
                    if (!UIDndGameController.instance.isDungeonMaster)
                    {
                        enable3DPlayerSettings();
                        winterForest3D.SetActive(true);
                    }
                    _currentBackground = bg;
                    enable3DEnvironmentSettings();
                    break;
                }
                case "":
                {
                    // An empty key restores the default. Streaming mode puts the Teltabex texture
                    // on the material; otherwise the Teltabex layout goes on both RawImages and
                    // the chroma key goes back on the material.
                    _currentBackground = "";
                    showBG();
                    if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
                    {
                        dndBackgroundMaterial.SetTexture("_MainTex", teltabexTexture);
                    }
                    else
                    {
                        resetBGAspectRatios();
                        dmGreenScreenBackground.texture = teltabexVideoLayout;
                        playerGreenScreenBackground.texture = teltabexVideoLayout;
                        dndBackgroundMaterial.SetTexture("_MainTex", chromaKeyTexture);
                    }
                    break;
                }
            }
            
            // Reached by every case except the URL default, which returns earlier.
            _currentBackground = bg;
        }

        private void resetBGAspectRatios()
        {
            // Fixed ratio for the bundled layouts, replacing any ratio a downloaded image left on
            // the fitters.
            playerGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectRatio = 1.35f;
            dmGreenScreenBackground.GetComponent<AspectRatioFitter>().aspectRatio = 1.35f;
        }

        private void checkIfCameraOn()
        {
            // When the camera view is visible, the background is shown with the tavern logo on the
            // material; otherwise only the segmentation object is turned off.
            if (UIDndCameraController.instance.cameraViewRawImage.activeSelf)
            {
                showBG();
                dndBackgroundMaterial.SetTexture("_MainTex", tavernLogoTexture);
            }
            else
            {
                coloredBackground.gameObject.SetActive(false);
            }
        }

        private void showBG()
        {
            // Brings back the flat background after a clear or a 3D environment. The field of view
            // goes back to 60 degrees, from the 80 that enable3DPlayerSettings uses.
            GreenScreenPlayerController.instance.clearImagesContainer();
            backgroundQuad.SetActive(true);
            enableBackgroundSegmentation(true);
            backgroundCameraGroup.gameObject.SetActive(true);
            backgroundCamera.fieldOfView = 60f;
            
            if(DndConfig.IS_THIRD_PARTY_STREAMING == true)
            {
                // Streaming mode resets the quad to its minimum size; for a downloaded image,
                // DownloadImage rescales it afterwards.
                backgroundQuad.transform.localScale = new Vector3(minBackgroundQuadScaleX, minBackgroundQuadScaleY, 1);
            }

            // A DM with an active 2D or 3D map keeps the current camera pose and 3D environments.
            // In every other case the camera returns to its default pose and all environments are
            // hidden.
            if ( UIDndGameController.instance.isDungeonMaster && (_mapController.is2DMap || _mapController.is3DMap))  return;
            {
                resetBackgroundCameraPosAndRot();
                turnOff3DEnvironments();
            }
        }

        public void clearCurrentBG()
        {
            // Forgets the last key, so the next changeSegmentedBackground call applies even the
            // same key again.
            _currentBackground = "";
        }

        // Clear the effect of background segmentation (ColoredBackground would override the VirtualBackground's buffer)
        private void resetBG()
        {
            IntPtr error;
            // Replaces the recognizer's feature set with frx alone, dropping any others. It then
            // pauses and hides ColoredBackground, and only after that adds action_units back.
            BanubaSDKBridge.bnb_recognizer_features_id_t features =
                BanubaSDKBridge.bnb_recognizer_get_features_id();
            ulong[] features_array = {features.frx};
            
            BanubaSDKBridge.bnb_recognizer_set_features(
                BanubaSDKManager.instance.recognizer,
                features_array, (uint) features_array.Length, out error);
            
            coloredBackground.pauseBackgroundSegmentation();
            coloredBackground.gameObject.SetActive(false);
         
            BanubaSDKBridge.bnb_recognizer_insert_feature(
                BanubaSDKManager.instance.recognizer, features.action_units, out error);
        }
        
        private void disableBG()
        {
            Debug.Log("disableBG");
            // Hides only the flat quad; segmentation and the camera group stay as they are.
            backgroundQuad.SetActive(false);
        }

        private void enable3DPlayerSettings()
        {
            // Hides every environment first, so only the one the caller activates next is visible.
            // 80 degrees is wider than the 60 that showBG uses for flat backgrounds.
            turnOff3DEnvironments();
            enableBackgroundSegmentation(true);
            backgroundCameraGroup.gameObject.SetActive(true);
            backgroundCamera.fieldOfView = 80f;
        }

        private void enable3DEnvironmentSettings()
        {
            // Hides the flat quad, poses the camera for _currentBackground, and sets is3DMap on
            // this object's MapController. Miniatures are turned to face forward and the map's
            // segmentation is hidden.
            disableBG();
            setBackgroundCameraInitPos();
            _mapController.is3DMap = true;
            UIDndMapController.instance.miniatureFaceForward(true);
            UIDndMapController.instance.hideSegmentation();
        }

        private void setBackgroundCameraInitPos()
        {
            Debug.Log("setBackgroundCameraInitPos");
            
            // The forest variants and the ship have their own starting poses; crypt, inn and any
            // other key use the default pose.
            if (_currentBackground == "3d forest" || _currentBackground == "3d winter forest")
            {
                backgroundCameraGroup.transform.localPosition = new Vector3(-0.3f, 0.45f, 15f);
                backgroundCameraGroup.transform.eulerAngles = Vector3.zero;
            }
            else if(_currentBackground == "3d ship")
            {
                backgroundCameraGroup.transform.localPosition = new Vector3(4.45f, -4.95f, 17.75f);
                backgroundCameraGroup.transform.eulerAngles = Vector3.zero;
            }
            else
            {
                resetBackgroundCameraPosAndRot();
            }
        }

        public void resetBackgroundCameraPosAndRot()
        {
            // Default pose is half a unit back on z with no rotation. showBG and the 3D placement
            // both fall back to it.
            backgroundCameraGroup.transform.localPosition = new Vector3(0, 0, -0.5f);
            backgroundCameraGroup.transform.eulerAngles = Vector3.zero;
        }

        public void onTapFlipCameraView()
        {
            // Works only in 3D map mode. Each tap turns the camera group 180 degrees around y,
            // alternately adding and subtracting, so two taps restore the starting yaw.
            if (!MapController.instance.is3DMap) return;

            if (!isCameraFlipped)
            {
                var newRot = backgroundCameraGroup.transform.eulerAngles;
                backgroundCameraGroup.transform.eulerAngles = new Vector3(newRot.x, newRot.y + 180, newRot.z);
                isCameraFlipped = true;
            }
            else
            {
                var newRot = backgroundCameraGroup.transform.eulerAngles;
                backgroundCameraGroup.transform.eulerAngles = new Vector3(newRot.x, newRot.y - 180, newRot.z);
                isCameraFlipped = false;
            }
        }

        private void turnOff3DEnvironments()
        {
            UIDndMapController.instance.miniatureFaceForward(false);
            // Deactivates all five environments, whichever one is showing.
            crypt3D.SetActive(false);
            inn3D.SetActive(false);
            forest3D.SetActive(false);
            ship3D.SetActive(false);
            winterForest3D.SetActive(false);
        }

        public void setBackgroundCameraAndRotation(Vector3 newPos, Vector3 newRot)
        {
            // Ignored unless a map is active. A 2D map moves and rotates the player's token; a 3D
            // map moves the background camera.
            if (!_mapController.is2DMap && !_mapController.is3DMap) return;

            if (_mapController.is2DMap)
            {
                Debug.Log(newRot);
                UIDndMapController.instance.player2DControllerToken.transform.localPosition =
                    new Vector3(newPos.x, newPos.y, newPos.z);
                
                UIDndMapController.instance.player2DControllerToken.transform.localEulerAngles =
                    newRot;
                
                // A new pose replaces any flip, so the flag is cleared and creature rotations are
                // adjusted to the new view.
                isCameraFlipped = false;
                _mapController.adjustCreaturesRotation();
            }
            else
            {
                backgroundCameraGroup.transform.localPosition = new Vector3(newPos.x, newPos.y, newPos.z);
                // Only the y rotation is kept, so the 3D camera stays level whatever x and z
                // angles are passed in.
                backgroundCameraGroup.transform.localEulerAngles = new Vector3(0, newRot.y, 0);
                isCameraFlipped = false;
                _mapController.adjustCreaturesRotation();
            }
        }
    }
}
