/*
 * Drives the tabletop map view: choosing built-in 2D textures, downloaded image maps or 3D
 * environments, and clearing back to the video layout. setMap is the hub. It resets shared flags
 * on the MapController component, runs load2DMapProperties or load3DMapProperties, then configures
 * the dungeon master's or a player's windows, positions the map camera from mapCameraInitPos and
 * records _currentMap. Image maps arrive through the DownloadImage coroutine, which sizes the quad
 * and then enables the scale slider. The slider, network scale messages and saved-creature loading
 * all depend on _currentMap and _currentMapVectors having been set by that path first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HighlightPlus;
using UnityEngine.UI;
using FoW;
using UnityEngine.Networking;
using MoveAndZoomFeature;

namespace TeltaBex {

    public class UIDndMapController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start rather than Awake, so it stays null until this component's Start has
        /// run.
        /// </summary>
        public static UIDndMapController instance;
        public FogOfWarTeam fogOfWarTeam;
        public MoveAndZoomController moveAndZoomController;

        /// <summary>
        /// ES3 key of the last creature load, built as "_map" plus the current map name, for
        /// example "_mapdungeon".
        /// </summary>
        public string savedMapName = "";

        public Transform mapWorldSpaceCanvas;
        public Transform mapWorldSpaceCanvasTop;

        public Material defaultSkyBoxMat;
        public Material blackSkyboxMat;

        public RawImage dmCameraSelfieRawImage;
        public RawImage dmSegmentedBGSelfieRawImage;
        public RawImage banubaCameraPlane;
        public RawImage banubaSegmentedBG;

        public Transform customMapContainer;
        public Transform customMapContainerToolbar;

        public GameObject dmMapKeyboardControlsWindow;
        public GameObject playerMapKeyboardControlsWindow;
        public GameObject inAppPlayerMapKeyboardControlsWindow;

        public Transform backgroundCameraGroup;
        public GameObject backgroundQuad;

        public GameObject waitingForDmWarning;

        //player miniatures
        public GameObject cameraViewRawImage;
        public GameObject dwarfMiniature3D;
        public GameObject humanMiniature3D;
        public GameObject orcMiniature3D;
        public GameObject warriorMiniature3D;
        public GameObject faces;
        public GameObject bodyCostumeGroup;

        public GameObject preventSelectBackgroundWarning;
        public GameObject preventToolbarSelectBackgroundWarning;
        public GameObject preventSelectMapWarning;
        public GameObject turnOffMapWarning;

        public GameObject inAppMapTools;
        public GameObject thirdPartyMapTools;
        public Slider thirdPartyMapScaleSlider;
        public Slider inAppmapScaleSlider;

        public GameObject add3DCreatureButtonInApp;
        public GameObject add3DCreatureButtonThirdParty;

        public GameObject player2DControllerToken;

        //sprites
        [Header("Creature Sprites")]
        public Sprite dungeonSkeletonSprite;
        public Sprite goblinSprite;
        public Sprite goblinWarriorSprite;
        public Sprite orcSprite;
        public Sprite skeletonSprite;
        public Sprite skeletonWizardSprite;
        public Sprite spikeDragonSprite;

        [Header("2D Map")]
        public Material unlitMapMaterial;
        public Texture dungeonMapTexture;
        public Texture parkMapTexture;
        public Texture snowMapTexture;
        public Texture villageMapTexture;
        [Header("3D Map")]
        public Transform player3DMapContainer;
        public GameObject crypt3D;
        public GameObject inn3D;
        public GameObject forest3D;
        public GameObject ship3D;
        public GameObject winterForest3D;

        public Transform map2DQuadParent;
        public GameObject map2DQuad;
        public Transform quadPlayersContainer;

        [Space(10)]
        //map properties
        public Camera mapCamera;
        public GameObject backgroundRenderTexture;
        public GameObject mapRenderTextureCamera;
        public Vector3 mapCameraInitPos;

        //player properties
        public GameObject playerToolbarSwitchToMapWindow;
        public GameObject mapPreventClickThroughBG;

        /// <summary>
        /// Sibling component on the same GameObject, fetched in Start; holds the is2DMap and
        /// is3DMap flags and the token container that setMap and its helpers rewrite on every load.
        /// </summary>
        private MapController _mapController;
        /// <summary>
        /// Name of the loaded map: a built-in key such as "dungeon" or "3d inn", a media URL for
        /// custom maps, or "" when no map is shown.
        /// </summary>
        [SerializeField] private string _currentMap;
        /// <summary>
        /// Quad scale captured right after auto-sizing a 2D map; the baseline that third-party
        /// slider and network scaling multiply.
        /// </summary>
        [SerializeField] private Vector3 _currentMapVectors;

        /// <summary>
        /// Downloaded texture dimensions divided by 1000, so a 2000-pixel-wide image gives 2 world
        /// units before maximizing.
        /// </summary>
        private float _urlWidth;
        private float _urlHeight;
        /// <summary>
        /// Last map scale sent or received; starts at 0, so the first slider release always differs
        /// from it unless the value is 0.
        /// </summary>
        private float _currentMapScaleX;

        private void Start()
        {
            instance = this;
            _mapController = GetComponent<MapController>();
        }

        /// <summary>
        /// Opening picks the toolbar window in transparent-window mode and the regular one
        /// otherwise, then reloads the list; closing hides both, whichever was open.
        /// </summary>
        public void showSelectCustomMapWindow(bool isShow)
        {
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

                getCustomMap();
                return;
            }

            UploadManager.instance.selectCustomMediaWindow.SetActive(false);
            UploadManager.instance.selectCustomMediaToolbarWindow.SetActive(false);
        }

        /// <summary>
        /// Upload goes through the shared UploadManager, so the media type must be set to "map"
        /// here to separate these uploads from other custom media.
        /// </summary>
        public void showUploadCustomMapWindow(bool isShow)
        {
            //Custom name is not required for maps.
            UploadManager.instance.customMediaTitleInputField.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaTitleInputFieldToolbar.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaNameText.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaNameTextToolbar.transform.parent.gameObject.SetActive(false);

            UploadManager.instance.showUploadCustomMediaWindow(isShow);
            UploadManager.instance.uploadCustomMediaTitleText.text = "custom map";
            UploadManager.instance.uploadCustomMediaTitleTextToolbar.text = "custom map";
            UploadManager.instance.setMediaType("map");
        }

        /// <summary>
        /// Called after an upload finishes: closes the progress and upload windows, then rebuilds
        /// the list so the new map appears.
        /// </summary>
        public void refreshSelectMapWindow()
        {
            UploadManager.instance.showUploadingInProgressWindow(false);
            UploadManager.instance.showUploadCustomMediaWindow(false);
            getCustomMap();
        }

        /// <summary>
        /// Shows the spinner matching the window mode, empties both containers, then requests the
        /// user's "map" media asynchronously; both spinners are hidden in the callback once every
        /// entry has been built.
        /// </summary>
        public void getCustomMap()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UploadManager.instance.moreWindowLoadingSelectCustomMediaToolbar.SetActive(true);
            }
            else
            {
                UploadManager.instance.moreWindowLoadingSelectCustomMedia.SetActive(true);
            }

            clearContainer();

            // The callback may run in a later frame, so panels are added only after
            // clearContainer's deferred destroys have taken effect.
            UserContentManager.getUserContent("map", (List<Media> medias) =>
            {
                foreach (Media media in medias)
                {
                    loadMapMedia(media);
                    Debug.Log("[UIDndMapController] getCustomMap: " + media.stringify());
                }

                UploadManager.instance.moreWindowLoadingSelectCustomMedia.SetActive(false);
                UploadManager.instance.moreWindowLoadingSelectCustomMediaToolbar.SetActive(false);
            });
        }

        /// <summary>
        /// Builds one selectable panel per media item in only one container, chosen by window mode;
        /// the panel's PanelSelection stores the URL in effectName and the media id, and its
        /// thumbnail is fetched from that URL.
        /// </summary>
        private void loadMapMedia(Media media)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                GameObject temMapToolbar = Instantiate(UIDungeonMasterController.instance.moreItemPrefab);
                temMapToolbar.transform.SetParent(customMapContainerToolbar, false);
                temMapToolbar.transform.GetChild(0).GetComponent<PanelSelection>().effectName = media.url;
                temMapToolbar.transform.GetChild(0).GetComponent<PanelSelection>().mediaId = media.mediaId;
                UIDungeonMasterController.instance.loadCustomPanel(temMapToolbar, "map");
                UIDungeonMasterController.instance.loadOnlineImageToThumbnail(media.url, temMapToolbar, customMapContainerToolbar);
                return;
            }

            GameObject tempMap = Instantiate(UIDungeonMasterController.instance.moreItemPrefab);
            tempMap.transform.SetParent(customMapContainer, false);
            tempMap.transform.GetChild(0).GetComponent<PanelSelection>().effectName = media.url;
            tempMap.transform.GetChild(0).GetComponent<PanelSelection>().mediaId = media.mediaId;
            UIDungeonMasterController.instance.loadCustomPanel(tempMap, "map");
            UIDungeonMasterController.instance.loadOnlineImageToThumbnail(media.url, tempMap, customMapContainer);
        }

        /// <summary>
        /// Empties both containers except the child named "addCustomPanel", which is kept so the
        /// upload entry stays in the list. Destroy is deferred to the end of the frame, so the
        /// children still count this frame.
        /// </summary>
        private void clearContainer()
        {
            Debug.Log("clearContainer");

            foreach (Transform child in customMapContainer)
            {
                if (child.name != "addCustomPanel")
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in customMapContainerToolbar)
            {
                if (child.name != "addCustomPanel")
                {
                    Destroy(child.gameObject);
                }
            }
                    
        }

        /// <summary>
        /// Third-party streaming toggles both the DM and player help windows, in-app only the
        /// in-app player one. Camera panning is switched off while the help is open and back on
        /// when it closes.
        /// </summary>
        public void showMapKeyboardControls(bool isShow)
        {
            if(DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                dmMapKeyboardControlsWindow.SetActive(isShow);
                playerMapKeyboardControlsWindow.SetActive(isShow);
            }
            else
            {
                inAppPlayerMapKeyboardControlsWindow.SetActive(isShow);
            }
            
            if(isShow)
            {
                moveAndZoomController.canMoveCamera = false;
            }
            else
            {
                moveAndZoomController.canMoveCamera = true;
            }

            

        }

        public void showPreventBackgroundWarning(bool isShow)
        {
            preventSelectBackgroundWarning.SetActive(isShow);
            preventToolbarSelectBackgroundWarning.SetActive(isShow);
        }
       

        public void showPreventMapWarning(bool isShow)
        {
            preventSelectMapWarning.SetActive(isShow);
        }      

        /// <summary>
        /// Returns the background camera to its default pose before MapController leaves the map.
        /// </summary>
        public void onExit3DMap()
        {
            UIDndBackgroundController.instance.resetBackgroundCameraPosAndRot();
            _mapController.onExitMap();
        }

        /// <summary>
        /// Players only: the dungeon master returns at once. The player camera toggle is read from
        /// the toolbar in transparent-window mode and from the regular panel otherwise, and the
        /// miniature appears only when that toggle is on.
        /// </summary>
        public void hideSegmentation()
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                return;
            }


            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                //choose whether should turn on picture in picture miniature
                if (UIDndCameraController.instance.enablePlayerCameraToggleToolbar.isOn)
                {
                    StartCoroutine(turningOn3DMapMiniature());
                }
            }
            else
            {
                if (UIDndCameraController.instance.enablePlayerCameraToggle.isOn)
                {
                    StartCoroutine(turningOn3DMapMiniature());
                }
            }
            
        }

        /// <summary>
        /// showMiniature leaves the miniatures on their normal layer. Switching them to the
        /// transparent layer is delayed to the end of the frame so it runs after the activation has
        /// been rendered once.
        /// </summary>
        IEnumerator turningOn3DMapMiniature()
        {
            Debug.Log("show transparent 3D miniature is3DMap: " + _mapController.is3DMap);
            showMiniature();

            yield return new WaitForEndOfFrame();
            switch3DMiniaturesTransparent(true);

            yield break;
        }

        /// <summary>
        /// Only works on 3D maps. Each tap flips between the live camera image with the race
        /// miniature, and the face and costume groups with every miniature hidden.
        /// </summary>
        public void onTapShowSegmentation()
        {
            if (!MapController.instance.is3DMap)
            {
                return;
            }

            if (!cameraViewRawImage.activeSelf)
            {
                bodyCostumeGroup.SetActive(false);
                faces.SetActive(false);
                cameraViewRawImage.SetActive(true);
                
                showMiniature();
            }
            else
            {
                cameraViewRawImage.SetActive(false);
                faces.SetActive(true);
                bodyCostumeGroup.SetActive(true);
                
               hideAllMiniatures();
            }

        }

        /// <summary>
        /// Undoes map mode for the main menu: map camera off, miniatures back to the default pose
        /// and layer and hidden, background camera reset, background quad shown and field of view
        /// set back to 60.
        /// </summary>
        public void resetToMainMenu()
        {
            mapCamera.gameObject.SetActive(false);
            miniatureFaceForward(false);
            hideAllMiniatures();
            UIDndBackgroundController.instance.resetBackgroundCameraPosAndRot();
            backgroundQuad.SetActive(true);
            UIDndBackgroundController.instance.backgroundCamera.fieldOfView = 60;

        }

        //players
        public void showMiniature()
        {
            hideAllMiniatures();

            switch (UIDndCharacterController.instance.race)
            {
                case "dragonborn":
                    warriorMiniature3D.SetActive(true);
                    break;
                case "dwarf":
                    dwarfMiniature3D.SetActive(true);
                    break;
                case "elf":
                    humanMiniature3D.SetActive(true);
                    break;
                case "gnome":
                    humanMiniature3D.SetActive(true);
                    break;
                case "half elf":
                    humanMiniature3D.SetActive(true);
                    break;
                case "halfling":
                    humanMiniature3D.SetActive(true);
                    break;
                case "human":
                    humanMiniature3D.SetActive(true);
                    break;
                case "orc":
                    orcMiniature3D.SetActive(true);
                    break;
                case "tiefling":
                    humanMiniature3D.SetActive(true);
                    break;
                default:
                    humanMiniature3D.SetActive(true);
                    break;
            }

            switch3DMiniaturesTransparent(false);
        }

        /// <summary>
        /// Only direct children of backgroundCameraGroup tagged "miniature" are affected; deeper
        /// descendants are left alone.
        /// </summary>
        public void hideAllMiniatures()
        {         
            foreach (Transform child in backgroundCameraGroup)
            {
                if (child.tag == "miniature")
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Forwards to each tagged child's Miniature3D component; tagged children without that
        /// component are skipped silently.
        /// </summary>
        public void switch3DMiniaturesTransparent(bool isSwitch)
        {
            Debug.Log("[UIDndMapController] switch3DMiniaturesTransparent isSwitch: " + isSwitch);

            foreach (Transform child in backgroundCameraGroup)
            {
                if (child.tag == "miniature")
                {
                    if (child.GetComponent<Miniature3D>() != null)
                    {
                        child.GetComponent<Miniature3D>().switchMiniatureToTransparentLayer(isSwitch);
                    }
                }
            }
        }

        /// <summary>
        /// Applies to direct children tagged "miniature". Facing forward resets rotation and
        /// position and scales to 2.2; otherwise the model turns 180 degrees on Y, rises 0.6 and
        /// returns to scale 1. The whole group then moves to the "3DBackground" or "Default" layer.
        /// </summary>
        public void miniatureFaceForward(bool isFaceForward)
        {
            foreach (Transform child in backgroundCameraGroup)
            {
                if (isFaceForward && child.tag == "miniature")
                {
                    child.localEulerAngles = Vector3.zero;
                    child.localPosition = Vector3.zero;                    
                    child.transform.localScale = new Vector3(2.2f, 2.2f, 2.2f);
                }
                else if (child.tag == "miniature")
                {
                    child.localEulerAngles = new Vector3(0, 180, 0);
                    child.localPosition = new Vector3(0f, 0.6f, 0);
                    child.transform.localScale = new Vector3(1f, 1f, 1f);
                }
            }

            if (isFaceForward)
            {
                SetLayerRecursively(backgroundCameraGroup.gameObject, "3DBackground");
            }
            else
            {
                SetLayerRecursively(backgroundCameraGroup.gameObject, "Default");
            }
        }

        /// <summary>
        /// Sets the layer on obj and then recurses. A child carrying a HighlightEffect is skipped
        /// along with its whole subtree, so those objects keep their current layer; the root itself
        /// is always set.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, string newLayer)
        {
            if (null == obj)
            {
                return;
            }

            obj.layer = LayerMask.NameToLayer(newLayer);

            foreach (Transform child in obj.transform)
            {
                if (null == child)
                {
                    continue;
                }

                if (child.GetComponent<HighlightEffect>() != null)
                {
                    continue;
                }

                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Starts from texture size divided by 1000. Because only one axis is checked, the quad is
        /// scaled up until the width, or else the height, reaches 30 units. Example: a 2048x1024
        /// texture gives 2.048x1.024; width is under 30, so the ratio is about 14.65 and the result
        /// is about 30x15. A texture already 30 or more in both axes keeps ratio 1.
        /// </summary>
        private void maximizeMapSize(bool isMediaUrl = false)
        {
            float texWidth;
            float texHeight;

            if(isMediaUrl)
            {
                texWidth = _urlWidth;
                texHeight = _urlHeight;
            }
            else
            {
                // Built-in maps read the texture currently assigned to the shared unlit material,
                // so the texture must be set before this call.
                texWidth = unlitMapMaterial.mainTexture.width / 1000f;
                texHeight = unlitMapMaterial.mainTexture.height / 1000f;
            }

            map2DQuad.transform.localScale = new Vector3(texWidth, texHeight, 1);

            //map maximize sizing
            float maxRatio = 1f;
            float maxXY = 30f; //currentQuad size

            if (map2DQuad.transform.localScale.x < maxXY)
            {
                maxRatio = maxXY / map2DQuad.transform.localScale.x;
            }
            else if (map2DQuad.transform.localScale.y < maxXY)
            {
                maxRatio = maxXY / map2DQuad.transform.localScale.y;
            }

            map2DQuad.transform.localScale = new Vector3(map2DQuad.transform.localScale.x * maxRatio, map2DQuad.transform.localScale.y * maxRatio, 1);


            // Sizing finishes here, so the slider baseline is captured from the final quad scale.
            enableMapScaleSlider();
        }

        /// <summary>
        /// Started from setMap before _currentMap is assigned, but the first yield suspends it, so
        /// by the time the request completes _currentMap holds this URL unless another map was
        /// chosen in the meantime.
        /// </summary>
        IEnumerator DownloadImage(string MediaUrl)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            
            yield return request.SendWebRequest();
            // A newer map selection supersedes this download; its texture is dropped so it cannot
            // overwrite the current map.
            if (_currentMap != MediaUrl)
            {
                yield break;
            }
            // On failure the material keeps the null texture set by setMap and the slider is never
            // enabled for this map.
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log("url: " + MediaUrl);
                Debug.Log(request.error);
            }
            else
            {
                //finish
                Texture tex = ((DownloadHandlerTexture) request.downloadHandler).texture;

                _urlWidth = tex.width / 1000f;
                _urlHeight = tex.height / 1000f;

                map2DQuad.transform.localScale = new Vector3(_urlWidth, _urlHeight, 1);

                // The texture is assigned to the material shared by the map quad before
                // maximizeMapSize reuses the stored dimensions.
                unlitMapMaterial.SetTexture("_MainTex", tex);
                maximizeMapSize(true);
            }
        }


        /// <summary>
        /// Deactivates all five 3D environments so at most one is active after a map switch.
        /// </summary>
        private void turnOff3DEnvironments()
        {
            crypt3D.SetActive(false);
            inn3D.SetActive(false);
            forest3D.SetActive(false);
            ship3D.SetActive(false);
            winterForest3D.SetActive(false);
        }

        /// <summary>
        /// Selecting the map already shown does nothing, unless clearCurrentMap has reset the name
        /// first; "" never matches here, so a clear request always reaches the switch.
        /// </summary>
        public void setMap(string mapName)
        {
            Debug.Log("mapName: " + mapName);

            if (_currentMap == mapName && _currentMap != "")
            {
                return;
            }

            //clear before loading
            unlitMapMaterial.SetTexture("_MainTex", null);

            _mapController.is2DMap = false;
            _mapController.is3DMap = false;
            turnOff3DEnvironments();

            //clear map creatures except for dm every new map load
            if (!UIDndGameController.instance.isDungeonMaster)
            {
                _mapController.deleteAllCreatures();
            }

            switch (mapName)
            {
                case "dungeon":
                    load2DMapProperties();
                    unlitMapMaterial.SetTexture("_MainTex", dungeonMapTexture);
                    maximizeMapSize();
                    break;
                case "park":
                    load2DMapProperties();
                    unlitMapMaterial.SetTexture("_MainTex", parkMapTexture);
                    maximizeMapSize();
                    break;
                case "snow":
                    load2DMapProperties();
                    unlitMapMaterial.SetTexture("_MainTex", snowMapTexture);
                    maximizeMapSize();
                    break;
                case "village":
                    load2DMapProperties();
                    unlitMapMaterial.SetTexture("_MainTex", villageMapTexture);
                    maximizeMapSize();
                    break;

                // Each 3D case sets its own camera start and creature spawn point before
                // load3DMapProperties; move3DBGCamera may later offset both.
                case "3d crypt":
                    crypt3D.SetActive(true);
                    mapCameraInitPos = new Vector3(-8f, 25f, -4f);
                    _mapController.initSpawnPos = new Vector3(0f, 0, -0.5f);
                    load3DMapProperties();
                    break;
                case "3d inn":
                    inn3D.SetActive(true);
                    mapCameraInitPos = new Vector3(-6f, 20f, -2f);
                    _mapController.initSpawnPos = new Vector3(0f, 0, -0.5f);
                    load3DMapProperties();
                    break;
                case "3d forest":
                    forest3D.SetActive(true);
                    mapCameraInitPos = new Vector3(-6f, 30f, 2.5f);
                    _mapController.initSpawnPos = new Vector3(-0.3f, 0.45f, 15);
                    load3DMapProperties();
                    break;
                case "3d ship":
                    ship3D.SetActive(true);
                    mapCameraInitPos = new Vector3(1.35f, 15f, 12f);
                    _mapController.initSpawnPos = new Vector3(4.45f, -4.95f, 17.75f);
                    load3DMapProperties();
                    break;
                case "3d winter forest":
                    winterForest3D.SetActive(true);
                    mapCameraInitPos = new Vector3(-7f, 30f, -3.35f);
                    _mapController.initSpawnPos = new Vector3(-0.3f, 0.45f, 15);
                    load3DMapProperties();
                    break;
                // The clear request: does nothing when no map is loaded, otherwise restores the
                // video layout (in-app only), shows the player move window, turns off the map
                // quad, cameras and render texture and forgets the map name. mapName is "" here,
                // so the block after the switch is skipped.
                case "":
                    //repeat "clear map"
                    //nothing is loaded
                    if (_currentMap == "")
                    {
                        return;
                    }

                    //default
                    if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        loadVideoLayoutProperties();
                    }

                    Debug.Log("clear map");
                    waitingForDmWarning.SetActive(false);
                    UIDndLayoutController.instance.showPlayerMoveWindow(true);
                    onExit3DMap();
                    _mapController.onExitMap();
                    _mapController.canMoveToken = false;

                    map2DQuad.SetActive(false);
                    mapCamera.gameObject.SetActive(false);
                    mapRenderTextureCamera.SetActive(false);
                    backgroundRenderTexture.SetActive(false);
                    _currentMap = "";

                    showDMSelfieDMPreview(false);
                    miniatureFaceForward(false);
                    break;
                // Any other name is taken as an image URL. The 2D setup runs now, while texture,
                // sizing and slider wait for the download.
                default:
                    load2DMapProperties();
                    //download file
                    StartCoroutine(DownloadImage(mapName)); //mediaUrl is in effectName
                    break;

            }
            
            //clearing map = false
            if (mapName != "")
            {
                // Dungeon master setup: videos move into the map container in-app, while
                // third-party mode switches to windowed mode and shows the DM selfie preview.
                // Player map windows are hidden, the DM map canvas is shown, weather is turned
                // off, tokens become movable and saved creatures for this map are reloaded.
                if (UIDndGameController.instance.isDungeonMaster)
                {
                    //transfer to map canvas
                    if(!DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        UIDndVideoConferenceController.instance.transferVideosToMapContainer();
                    }
                    else
                    {
                        //disable segmentations
                        UIDndLayoutController.instance.changeToWindowedMode(true, false);
                        showDMSelfieDMPreview(true);
                        backgroundRenderTexture.SetActive(true);
                    }
                    
                    UIDndLayoutController.instance.inAppPlayerMapWindow.SetActive(false);
                    UIDndLayoutController.instance.thirdPartyPlayerMapWindow.SetActive(false);
                    UIDndLayoutController.instance.dmMapCanvas.SetActive(true);
                    UIDndWeatherController.instance.turnOffAllWeather();

                    _mapController.canMoveToken = true;
                    // Runs after _mapController flags are set by the switch above, since
                    // generatePlayerTokens may depend on which kind of map is active.
                    _mapController.generatePlayerTokens(false);

                    //load saved DM map creatures
                    loadSavedCreatures();

                    if (DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        thirdPartyMapTools.SetActive(true);
                    }
                    else
                    {
                        inAppMapTools.SetActive(true);
                    }
                }
                else
                {
                    //transfer to map canvas
                    if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        UIDndVideoConferenceController.instance.transferVideosToMapContainer();
                    }

                    //special window mode for transparent window
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        playerToolbarSwitchToMapWindow.SetActive(true);
                        mapPreventClickThroughBG.SetActive(true);                        
                        UIDndPlayerController.instance.setMapModeWindowClickthroughSize();                        
                        UIDndLayoutController.instance.playerGameCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                        moveAndZoomController.canMoveCamera = false;

                    }

                    //not DM, generate tokens and sprites
                    _mapController.generatePlayerTokens(true);

                    UIDndCameraController.instance.enablePlayerMiniatureToggleInteractable(false); //prevent miniature from showing on player's side
                    
                    //not DM
                    UIDndLayoutController.instance.dmMapCanvas.SetActive(false);
                    if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                    {
                        UIDndLayoutController.instance.inAppPlayerMapWindow.SetActive(true);
                    }
                    else
                    {
                        UIDndLayoutController.instance.thirdPartyPlayerMapWindow.SetActive(true);
                    }
                    
                }

                // Must run after the switch has set mapCameraInitPos and the 3D flag, and before
                // the camera is placed from that position.
                move3DBGCamera();

                mapCamera.gameObject.SetActive(true);
                Debug.Log("set map true");
                mapCamera.transform.localPosition = mapCameraInitPos;
                mapRenderTextureCamera.SetActive(true);

                //For resetting to main menu
                _currentMap = mapName;

                moveAndZoomController.setMaxZoomAndMoveLimit(_currentMap, mapCameraInitPos);

                // The 3D environments were already turned off before the switch; this second pass
                // ensures none stays active for 2D and URL maps.
                if(!_mapController.is3DMap)
                {
                    turnOff3DEnvironments();
                }
            }
            
        }

        /// <summary>
        /// In-app 3D maps place the camera and spawn point 12 units further along X than
        /// third-party mode. Example: the crypt camera start (-8, 25, -4) becomes (4, 25, -4).
        /// </summary>
        private void move3DBGCamera()
        {
            if (!DndConfig.IS_THIRD_PARTY_STREAMING && _mapController.is3DMap)
            {
                mapCameraInitPos = new Vector3(mapCameraInitPos.x + 12f, mapCameraInitPos.y, mapCameraInitPos.z);
                _mapController.initSpawnPos = new Vector3(_mapController.initSpawnPos.x + 12f, _mapController.initSpawnPos.y, _mapController.initSpawnPos.z);
            }
        }

        /// <summary>
        /// Confirms the transparent-window prompt from setMap: hides the move window, the prompt
        /// and the click-blocking background, and lets the camera pan again.
        /// </summary>
        public void onTapSwitchToMapMode()
        {
            UIDndLayoutController.instance.showPlayerMoveWindow(false);
            playerToolbarSwitchToMapWindow.SetActive(false);
            mapPreventClickThroughBG.SetActive(false);
            moveAndZoomController.canMoveCamera = true;
        }

        /// <summary>
        /// Shared setup for built-in and URL 2D maps. It resets fog of war and the green-screen
        /// costumes, sets the 2D flag, points token placement at the quad's container, shows the
        /// map canvases and hides the green-screen backgrounds.
        /// </summary>
        private void load2DMapProperties()
        {
            Debug.Log("load2DMapProperties");

            //fog reset to prevent lagging
            fogOfWarTeam.Reinitialize();

            //clear body costumes made from virtual green screen
            GreenScreenPlayerController.instance.clearImagesContainer();

            add3DCreatureButtonInApp.SetActive(false);
            add3DCreatureButtonThirdParty.SetActive(false);
            _mapController.is2DMap = true;
            mapWorldSpaceCanvas.gameObject.SetActive(true);
            mapWorldSpaceCanvasTop.gameObject.SetActive(true);
            turnOffMapWarning.SetActive(true);
            MapController.instance.showToolTipSpawn(true);

            // In-app mode resets the quad parent to scale 1, which also discards any earlier
            // in-app slider scaling, and uses a camera start of (4.5, 20, -2); third-party mode
            // uses (-15, 30, 7).
            if (!DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                map2DQuadParent.transform.localScale = new Vector3(1f, 1f, 1f);
                mapCameraInitPos = new Vector3(4.5f, 20f, -2f);
                VirtualConferenceCall.instance.transferVideoLayoutsToMapWorldCanvas();
            }
            else
            {
                mapCameraInitPos = new Vector3(-15f, 30f, 7f);
            }
            
            _mapController.currentMapTokensContainer = quadPlayersContainer;

            //change quad
            map2DQuad.SetActive(true);

            //default
            UIDndBackgroundController.instance.greenScreenBlackBG.SetActive(false);
            UIDndBackgroundController.instance.dmGreenScreenBackgroundParent.SetActive(false);
            UIDndBackgroundController.instance.playerGreenScreenBackgroundParent.SetActive(false);

            // Players see a waiting notice until the dungeon master acts; the clear branch of
            // setMap hides it again.
            if (!UIDndGameController.instance.isDungeonMaster)
            {
                waitingForDmWarning.SetActive(true);
            }
        }

        /// <summary>
        /// Forgets the loaded map name without unloading anything, so the next setMap with the same
        /// name runs in full instead of returning early.
        /// </summary>
        public void clearCurrentMap()
        {
            _currentMap = "";
        }

        /// <summary>
        /// Reverse of the 2D map setup: hides the map camera, quad, tools and canvases, and shows
        /// the black green-screen background with the role's background parent. Videos move back to
        /// the normal layout only once the game has started.
        /// </summary>
        private void loadVideoLayoutProperties()
        {
            mapCamera.gameObject.SetActive(false);
            map2DQuad.SetActive(false);
            inAppMapTools.SetActive(false);

            turnOffMapWarning.SetActive(false);
            _mapController.is2DMap = false;
            mapWorldSpaceCanvas.gameObject.SetActive(false);
            mapWorldSpaceCanvasTop.gameObject.SetActive(false);

            
            UIDndBackgroundController.instance.greenScreenBlackBG.SetActive(true);

            if (UIDndGameController.instance.isDungeonMaster)
            {
                UIDndBackgroundController.instance.dmGreenScreenBackgroundParent.SetActive(true);
            }
            else
            {
                UIDndBackgroundController.instance.playerGreenScreenBackgroundParent.SetActive(true);
            }

            if(UIDndGameController.instance.isGameStart)
            {
                VirtualConferenceCall.instance.transferVideoLayoutsToVideoLayout();
            }            
        }

        /// <summary>
        /// Shared setup for the five 3D environments. It hides the 2D quad and both scale sliders,
        /// sets the 3D flag and token container, restores the default skybox, turns the miniatures
        /// to face forward and shows the add-3D-creature buttons.
        /// </summary>
        private void load3DMapProperties()
        {
            map2DQuad.SetActive(false);
            _mapController.is3DMap = true;
            _mapController.currentMapTokensContainer = player3DMapContainer;

            inAppmapScaleSlider.gameObject.SetActive(false);
            thirdPartyMapScaleSlider.gameObject.SetActive(false);

            RenderSettings.skybox = defaultSkyBoxMat;
            miniatureFaceForward(true);
            player2DControllerToken.SetActive(false);
            add3DCreatureButtonInApp.SetActive(true);
            add3DCreatureButtonThirdParty.SetActive(true);
        }

        //turns of according to race
        private void loadPlayer2DControllerToken()
        {
            player2DControllerToken.SetActive(true);
            player2DControllerToken.transform.localPosition = new Vector3(-5f, 1f, 16f);
            player2DControllerToken.transform.localEulerAngles = new Vector3(90, 0, 0);
            player2DControllerToken.GetComponent<MapPlayerToken>().setPlayerTokenImage(UIDndCharacterController.instance.race);
        }

        /// <summary>
        /// Loading is deferred through a coroutine so it runs a frame later, after setMap has
        /// finished and stored the new map name.
        /// </summary>
        public void loadSavedCreatures()
        {
            StartCoroutine(loadingSavedCreatures());
        }

        /// <summary>
        /// Shows or hides the two DM preview images. When shown, the camera image copies
        /// banubaCameraPlane's texture; on 3D maps the segmented image turns black and the
        /// background material loses its texture, on 2D maps it shows banubaSegmentedBG in white.
        /// </summary>
        private void showDMSelfieDMPreview(bool isShow)
        {
            dmCameraSelfieRawImage.gameObject.SetActive(isShow);
            dmSegmentedBGSelfieRawImage.gameObject.SetActive(isShow);

            if (isShow)
            {
                dmCameraSelfieRawImage.texture = banubaCameraPlane.texture;

                //different magnifying assignment
                if (MapController.instance.is3DMap)
                {
                    UIDndBackgroundController.instance.dndBackgroundMaterial.SetTexture("_MainTex", null);
                    dmSegmentedBGSelfieRawImage.texture = null;
                    dmSegmentedBGSelfieRawImage.color = Color.black;
                }
                else
                {
                    dmSegmentedBGSelfieRawImage.color = Color.white;
                    dmSegmentedBGSelfieRawImage.texture = banubaSegmentedBG.texture;
                }
            }
        }

        //wait for the main camera to load the default map filters doensn't load
        IEnumerator loadingSavedCreatures()
        {
            yield return new WaitForEndOfFrame();

            // The key is built from the current map name, so each built-in map or URL keeps its
            // own saved creature set.
            savedMapName = "_map" + _currentMap;
            if (ES3.KeyExists(savedMapName))
            {
                SavedCreature.Creature savedCreatures = ES3.Load<SavedCreature.Creature>(savedMapName);
                // The saved lists are parallel and indexed by the ID count, so every list must
                // have at least as many entries as CreatureIDs. An empty URL marks a built-in 3D
                // creature created by name; otherwise the creature is loaded from its URL.
                for (int i = 0; i < savedCreatures.CreatureIDs.Count; i++)
                {
                    //3d creature

                    if (savedCreatures.CreatureURLs[i] == "")
                    {
                        _mapController.add3DCreature(savedCreatures.CreatureNames[i], true, savedCreatures.CreaturePositions[i], savedCreatures.CreatureRotations[i], savedCreatures.CreatureScales[i], savedCreatures.CreatureIDs[i]);
                    }
                    //url creature
                    else
                    {
                        _mapController.addURLCreature(savedCreatures.CreatureURLs[i], true, savedCreatures.CreaturePositions[i], savedCreatures.CreatureRotations[i], savedCreatures.CreatureScales[i], savedCreatures.CreatureIDs[i]);
                    }

                    // Each restored creature is also sent to connected players;
                    // sendSavedCreaturesToPlayers skips this when nobody is connected.
                    sendSavedCreaturesToPlayers(savedCreatures.CreatureIDs[i], savedCreatures.CreatureURLs[i], savedCreatures.CreatureNames[i], savedCreatures.CreaturePositions[i], savedCreatures.CreatureRotations[i], savedCreatures.CreatureScales[i]);

                }

                // Runs once after every saved creature has been added, and only when a save exists
                // for this map.
                _mapController.adjustCreaturesRotation();
            }
           
        }

        /// <summary>
        /// Only the Y rotation and the X scale are sent, so a creature saved with rotation (10, 45,
        /// 0) and scale (2, 3, 2) reaches players as rotation (0, 45, 0) and scale 2.
        /// </summary>
        private void sendSavedCreaturesToPlayers(string creatureIDIn, string creatureURLIn, string creatureNameIn, Vector3 posIn, Vector3 rotIn, Vector3 scaleIn)
        {
            if (DndNetworkController.instance.dndUsers.Count == 0)
            {
                return;
            }

            float y = rotIn.y;
            Vector3 newPos = posIn;
            Vector3 newRot = new Vector3(0f, y, 0f);
            float newScale = scaleIn.x;
            DndNetworkController.instance.sendMapCreature(creatureIDIn, creatureURLIn, creatureNameIn, newPos, newRot, newScale);
        }

        /// <summary>
        /// On 2D maps shows the slider for the current mode and captures the quad scale as the
        /// scaling baseline; otherwise hides both. The sliders are then reset to their neutral
        /// values: 1 for the in-app parent scale, and 0.5 for third-party, which doubles to a
        /// factor of 1.
        /// </summary>
        private void enableMapScaleSlider()
        {
            //map creatures sizing

            if (_mapController.is2DMap)
            {
                if (!DndConfig.IS_THIRD_PARTY_STREAMING)
                {
                    inAppmapScaleSlider.gameObject.SetActive(true);
                }
                else
                {
                    thirdPartyMapScaleSlider.gameObject.SetActive(true);
                }
                
                _currentMapVectors = map2DQuad.transform.localScale;
            }
            else
            {
                inAppmapScaleSlider.gameObject.SetActive(false);
                thirdPartyMapScaleSlider.gameObject.SetActive(false);
            }

            if (!DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                inAppmapScaleSlider.value = 1f;
            }
            else
            {
                thirdPartyMapScaleSlider.value = 0.5f;
            }

            // Sizing is done, so camera panning is enabled again; this also re-enables it in the
            // transparent-window player case where setMap had turned it off.
            moveAndZoomController.canMoveCamera = true;


        }

        /// <summary>
        /// Releasing the slider ends the drag, so camera panning is restored before the value is
        /// compared and sent.
        /// </summary>
        public void onExitMapScaleSlider()
        {
            moveAndZoomController.canMoveCamera = true;
            float mapScale = DndConfig.IS_THIRD_PARTY_STREAMING ? thirdPartyMapScaleSlider.value : inAppmapScaleSlider.value;

            // Only sends the scale when the slider of this mode changed since the last send or
            // received value, so releasing the slider without moving it causes no network traffic.
            if (_currentMapScaleX != mapScale)
            {
                DndNetworkController.instance.sendMap2DScale(mapScale);
            }

            _currentMapScaleX = mapScale;
        }

        //from received data
        public void setMap2DScaling(float mapScale)
        {
            // Applied as this mode's slider applies it locally: the parent in-app, the quad in
            // third-party mode.
            if (!DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                map2DQuadParent.transform.localScale = new Vector3(mapScale, mapScale, mapScale);
            }
            else
            {
                // The received value is doubled against the baseline: 0.75 on a 30x15x1 quad gives
                // 45x22.5x1.5.
                map2DQuad.transform.localScale = new Vector3(_currentMapVectors.x * (mapScale * 2f), _currentMapVectors.y * (mapScale * 2f), _currentMapVectors.z * (mapScale * 2f));
            }
            _currentMapScaleX = mapScale;
        }

        /// <summary>
        /// Panning is blocked while dragging so the drag does not also move the camera;
        /// onExitMapScaleSlider turns it back on. In-app the value scales the quad's parent
        /// uniformly, and in third-party mode it is doubled against _currentMapVectors, so the
        /// default 0.5 keeps the maximized size.
        /// </summary>
        public void onMapScaleSliderValueChange()
        {
            moveAndZoomController.canMoveCamera = false;

            //local map scaling
            if (!DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                map2DQuadParent.transform.localScale = new Vector3(inAppmapScaleSlider.value, inAppmapScaleSlider.value, inAppmapScaleSlider.value);

                return;
            }

            //third party quad scaling
            map2DQuad.transform.localScale = new Vector3(_currentMapVectors.x * (thirdPartyMapScaleSlider.value * 2f), _currentMapVectors.y * (thirdPartyMapScaleSlider.value * 2f), _currentMapVectors.z * (thirdPartyMapScaleSlider.value * 2f));
        }
       
    }

}
