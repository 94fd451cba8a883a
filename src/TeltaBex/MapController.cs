/*
 * Manages the tokens on a shared tabletop map and the local input that moves them. Each LateUpdate
 * raycasts from mapCamera to select, drag, rotate or place player and creature tokens, and runs a
 * ruler that measures in feet. Local changes are sent out through DndNetworkController, and
 * creature layouts are saved with ES3. Incoming updates from other users arrive through
 * adjustPlayer, adjustCreature and deletePlayerCreature, which spawn missing tokens and animate
 * them over one second. The parallel lists, selectedToken and the mode flags are shared by all of
 * these paths. Set is2DMap or is3DMap and currentMapTokensContainer before spawning tokens;
 * onExitMap clears them again.
 */
using BestHTTP.WebSocket;
using UnityEngine;
using ScaleTool;
using MoveAndZoomFeature;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.UI;

namespace TeltaBex
{

public class MapController : MonoBehaviour
	{

		/// <summary>
		/// Assigned in Start, so any caller that runs before this component's Start sees null.
		/// </summary>
		public static MapController instance;
		/// <summary>
		/// Holds every token createToken makes; dmAdjustPlayerToken searches it by userId.
		/// </summary>
		[SerializeField]
		private List<GameObject> playerTokens = new List<GameObject>();
		/// <summary>
		/// User IDs that already have a token. playerJoinCreateMapToken and adjustPlayer check this
		/// list so they do not spawn a second token for the same user.
		/// </summary>
		[SerializeField]
		private List<string> playerUserIDs = new List<string>();
		/// <summary>
		/// Tokens that adjustPlayer animates. createToken adds a token here only when isPlayer is
		/// true, while Spawn2DPlayer and Spawn3DPlayer always add theirs.
		/// </summary>
		[SerializeField]
		private List<GameObject> playerMiniatures = new List<GameObject>();
		/// <summary>
		/// Kept in step with creatureIDs by the add, spawn and delete methods. adjustCreature reads
		/// creatureIDs to decide whether an incoming creature must be spawned first.
		/// </summary>
		[SerializeField]
		private List<GameObject> creatures = new List<GameObject>();
		private List<string> creatureIDs = new List<string>();

		public MoveAndZoomController moveAndZoomController;
		public Transform originalTokenLocationSprite;
		public CornerController cornerController;
		public GameObject backgroundCamera;
		public Transform backgroundCameraGroup;
		/// <summary>
		/// Pick the 2D or 3D branch throughout. When both are false, map input and remote creature
		/// updates are ignored. onExitMap resets both.
		/// </summary>
		public bool is2DMap, is3DMap;

		[Header("Map Tools")]
		public BoxCollider topRightCollider;
		public BoxCollider bottomRightCollider, topLeftCollider, bottomLeftCollider;
		/// <summary>
		/// Uniform scale for player tokens on 2D maps and for new URL creatures. New 3D creatures
		/// on a 2D map get half of it.
		/// </summary>
		public float tokensScale;
		public GameObject pingPrefab;
		public Transform playersSpawnPoint;
		public GameObject toolTipSpawn;

		[Header("Tokens")]
		public Transform backgroundScene;
		public GameObject playerTokenPrefab;
		public GameObject creatureTokenPrefab;
		public Camera mapCamera;
		public GameObject add2DCreatureWindow, add3DCreatureWindow;
		public bool canMoveToken;
		public Material spriteDiffuseMat;
		public Transform spriteContainer;
		public Transform currentMapTokensContainer;
		[HideInInspector]
		public Vector3 initSpawnPos;
		public Transform wayPointContainer;

		[Header("Player")]
		public GameObject playerMiniature3DArrow;
		public GameObject playerToken2DArrow;

		[Header("3D Creatures")]
		public GameObject dungeonSkeletonPrefab;
		public GameObject goblinPrefab;
		public GameObject goblinWarriorPrefab;
		public GameObject orcPrefab;
		public GameObject skeletonIdlePrefab;
		public GameObject skeletonWizardPrefab;
		public GameObject spikeDragonPrefab;


		/// <summary>
		/// The token currently dragged, rotated or placed; for a non-DM user it is the picked view
		/// object. detectCollision, detectBGCameraCollision and the add methods set it, and mouse
		/// release or placement completion clears it.
		/// </summary>
		public GameObject selectedToken;

		[Header("Ruler")]
		public GameObject markerPrefab;
		public GameObject followMouse;
		public TextMeshPro followMouseText;
		public LineRenderer followMouseLineRenderer;
		public Transform tokenRightClickCanvas;

		public bool isMoving;
		public bool isRotating;
		public bool isScaling;
		/// <summary>
		/// While true, LateUpdate sends clicks into the two-step flow: follow the mouse, then
		/// rotate toward the mouse. creatureFollowingMouse sets it.
		/// </summary>
		public bool isPlacingCreature;

		/// <summary>
		/// While true, LateUpdate moves playersSpawnPoint with the mouse. setPlayerTransforms
		/// clears it once the point is sent.
		/// </summary>
		public bool isPlacingSpawnPoint;
		/// <summary>
		/// Ensures setOriginalToken records the start pose once per drag. It is reset on mouse
		/// release.
		/// </summary>
		private bool _setOriginalTokenLocation;
		/// <summary>
		/// Last ruler waypoint. Both the live follow line and the next segment start here.
		/// </summary>
		private GameObject _currentObject;
		private Vector3 _mousePos;
		private GameObject _newpoint;
		private Vector3 _tempCurrent;
		/// <summary>
		/// Sum in feet of the placed ruler segments. _followNum is the live segment to the cursor,
		/// and _followTotalDistance is the two added together.
		/// </summary>
		private float _totalDistance;
		private GameObject creatureToken;
		private float _followNum;
		private float _followTotalDistance;
		/// <summary>
		/// Second placement phase: false means the token follows the mouse, true means it turns
		/// toward the mouse.
		/// </summary>
		private bool _isRotate;
		private const string glyphs = "abcdefghijklmnopqrstuvwxyz";
		private Vector3 mouse_pos;
		private Vector3 object_pos;
		private float angle;
		/// <summary>
		/// The ghost marker is scaled down by this ratio and its child sprite is scaled up by it.
		/// Token scale 3 and sprite scale 1 give a marker of 2 and a child of 1.5, so the product
		/// of 3 matches the token.
		/// </summary>
		private float _originalSpriteRatio = 1.5f;


		// Start is called before the first frame update

		private void Start() {
			instance = this;
		}
		/// <summary>
		/// Turns camera panning off while the 3D creature window is open, so drags over the window
		/// do not move the map.
		/// </summary>
		public void showAdd3DCreaturesWindow(bool isShow) {
			add3DCreatureWindow.SetActive(isShow);
			if (isShow) {
				moveAndZoomController.canMoveCamera = false;
			} else {
				moveAndZoomController.canMoveCamera = true;
			}
		}
		/// <summary>
		/// Destroys every tracked player token, miniature and creature and empties all five lists.
		/// It then creates a token for each connected user except the local one, passing isPlayer
		/// through to createToken.
		/// </summary>
		public void generatePlayerTokens(bool isPlayer) {
			for (int i = 0; i < playerTokens.Count; i++) {
				Destroy(playerTokens[i]);
			}
			for (int i = 0; i < creatures.Count; i++) {
				Destroy(creatures[i]);
			}
			for (int i = 0; i < playerMiniatures.Count; i++) {
				Destroy(playerMiniatures[i]);
			}
			playerTokens.Clear();
			playerUserIDs.Clear();
			playerMiniatures.Clear();
			creatures.Clear();
			creatureIDs.Clear();
			for (int i = 0; i < DndNetworkController.instance.dndUsers.Count; i++) {
				Debug.Log("userId: "+DndNetworkController.instance.dndUsers[i].userId);
				if (DndNetworkController.instance.dndUsers[i].userId != Globals.user.userId) {
					createToken(isPlayer, DndNetworkController.instance.dndUsers[i]);
				}
			}
		}
		/// <summary>
		/// Adds a token for a joining user only while a map is open, never for the DM's user ID,
		/// and only if the user has none yet. It always passes isPlayer as true.
		/// </summary>
		public void playerJoinCreateMapToken(DndUser dndUserIn) {
			if (is2DMap || is3DMap) {
				if (dndUserIn.userId != DndNetworkController.instance.dmUserId) {
					if (!playerUserIDs.Contains(dndUserIn.userId)) {
						createToken(true, dndUserIn);
					}
				}
			}
		}
		/// <summary>
		/// Returns without creating anything when DndConfig.IS_THIRD_PARTY_STREAMING is false. On
		/// 2D maps the token gets tokensScale and a fixed local spot; otherwise it starts at
		/// initSpawnPos.
		/// </summary>
		private void createToken(bool isPlayer, DndUser dndUserIn) {
			if (!DndConfig.IS_THIRD_PARTY_STREAMING) return;

			GameObject playerToken = Instantiate(playerTokenPrefab);
			playerToken.transform.SetParent(currentMapTokensContainer, false);
			if (is2DMap) {
				playerToken.transform.localScale = new Vector3(tokensScale, tokensScale, tokensScale);
				if (DndConfig.IS_THIRD_PARTY_STREAMING) {
					playerToken.transform.localPosition = new Vector3(-5f, 1f, 16f);
				} else {
					playerToken.transform.localPosition = new Vector3(1000f, 1000f, 0);
				}
			} else {
				playerToken.transform.localPosition = initSpawnPos;
			}
			playerToken.GetComponent<MapPlayerToken>().userId = dndUserIn.userId;
			playerToken.GetComponent<MapPlayerToken>().playerName = dndUserIn.playerName;
			playerToken.GetComponent<MapPlayerToken>().characterRace = dndUserIn.characterRace;
			playerToken.GetComponent<MapPlayerToken>().characterProfileTexture = dndUserIn.profileTexture;
			// Recording the ID here is what stops later join or adjust calls from spawning a
			// duplicate for this user.
			if (!playerUserIDs.Contains(dndUserIn.userId)) {
				playerUserIDs.Add(dndUserIn.userId);
			}

			// load images
			if (is2DMap) {
				playerToken.GetComponent<MapPlayerToken>().setTokenImage();
			} else if (is3DMap) {
				playerToken.GetComponent<MapPlayerToken>().setPlayerMiniature();
			}

			// Player tokens go into playerMiniatures so adjustPlayer animates them. Their collider
			// is disabled so detectCollision's raycast never selects them for dragging.
			if (isPlayer) {
				if (!playerMiniatures.Contains(playerToken)) {
					playerMiniatures.Add(playerToken);
				}
				playerToken.GetComponent<BoxCollider>().enabled = false;
			}

			if (!playerTokens.Contains(playerToken)) {
				playerTokens.Add(playerToken);
			}
		}
		/// <summary>
		/// UI entry for a brand-new creature: it is not a saved one, so it gets a random ID and
		/// enters placement mode.
		/// </summary>
		public void onTapAdd3DCreature(string creatureNameIn) {
			add3DCreature(creatureNameIn, false);
		}
		/// <summary>
		/// Saved creatures restore their ID, local position, world euler angles and local scale
		/// from the arguments. New ones on a 2D map get half tokensScale and store the name as
		/// creatureURL, so saves list it by a name that is3DToken recognises.
		/// </summary>
		public void add3DCreature(string creatureNameIn, bool isSavedCreature, Vector3 posIn = new Vector3(), Vector3 rotationIn = new Vector3(), Vector3 scaleIn = new Vector3(), string creatureIdIn = "") {
			creatureToken = Instantiate(creatureTokenPrefab);

			creatureToken.GetComponent<MapCreatureToken>().load3DCreature(creatureNameIn);
			creatureToken.GetComponent<MapCreatureToken>().creatureName = creatureNameIn;
			creatureToken.transform.SetParent(currentMapTokensContainer, false);
			// The collider is resized after parenting, keyed by the same name used to load the
			// model.
			adjust3DCreaturesBoxCollider(creatureNameIn, creatureToken);

			if (isSavedCreature) {
				creatureToken.GetComponent<MapCreatureToken>().creatureID = creatureIdIn;
				creatureToken.transform.localPosition = posIn;
				creatureToken.transform.eulerAngles = rotationIn;
				creatureToken.transform.localScale = scaleIn;
			} else {
				if (is2DMap) {
					creatureToken.transform.localScale = new Vector3(tokensScale / 2, tokensScale / 2, tokensScale / 2);
					creatureToken.GetComponent<MapCreatureToken>().creatureURL = creatureNameIn;
				}
				creatureToken.GetComponent<MapCreatureToken>().creatureID = generateCreatureID();
				selectedToken = creatureToken;
				StartCoroutine(creatureFollowingMouse());
			}

			// Both creature lists receive the token on the saved and the new path, keeping them
			// the same length.
			creatureIDs.Add(creatureToken.GetComponent<MapCreatureToken>().creatureID);
			creatureToken.GetComponent<MapCreatureToken>().is3DCreature = true;
			creatures.Add(creatureToken);
		}
		/// <summary>
		/// Only "spikeDragon" gets a larger 6×6×1 collider; every other name keeps the prefab's
		/// collider. A null name is skipped.
		/// </summary>
		private void adjust3DCreaturesBoxCollider(string creatureNameIn, GameObject creatureTokenIn) {
			if (creatureNameIn != null) {
				switch (creatureNameIn) {
					case "spikeDragon":
						creatureTokenIn.GetComponent<BoxCollider>().size = new Vector3(6, 6, 1);
						break;
				}
			}
		}
		/// <summary>
		/// UI entry for an image creature given by URL; it is treated as new, not saved.
		/// </summary>
		public void addCreatureURLToken(string url) {
			addURLCreature(url, false);
		}
		/// <summary>
		/// Saved tokens whose URL is a built-in model name get a 5.5×5.5×2 collider and a 2.1
		/// sprite scale; other images get 4×4×2. New tokens start at a fixed local spot with
		/// tokensScale and enter placement. Both paths then load the image from the URL.
		/// </summary>
		public void addURLCreature(string creatureURLIn, bool isSavedCreature, Vector3 posIn = new Vector3(), Vector3 rotationIn = new Vector3(), Vector3 scaleIn = new Vector3(), string creatureIdIn = "") {
			// This local variable hides the field of the same name, so the field still refers to
			// the last token made by add3DCreature.
			GameObject creatureToken = Instantiate(creatureTokenPrefab);
			creatureToken.transform.SetParent(currentMapTokensContainer, false);
			if (isSavedCreature) {
				creatureToken.GetComponent<MapCreatureToken>().creatureID = creatureIdIn;
				creatureToken.transform.localPosition = posIn;
				creatureToken.transform.eulerAngles = rotationIn;
				creatureToken.transform.localScale = scaleIn;

				if (is3DToken(creatureURLIn)) {
					creatureToken.GetComponent<BoxCollider>().size = new Vector3(5.5f, 5.5f, 2);
					creatureToken.GetComponent<MapCreatureToken>().creatureSprite.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
				} else {
					creatureToken.GetComponent<BoxCollider>().size = new Vector3(4f, 4, 2);
				}
			} else {
				creatureToken.GetComponent<BoxCollider>().size = new Vector3(4f, 4, 2);
				creatureToken.GetComponent<MapCreatureToken>().creatureID = generateCreatureID();
				creatureToken.transform.localPosition = new Vector3(-5f, 0.25f, 16.5f);
				creatureToken.transform.localScale = new Vector3(tokensScale, tokensScale, tokensScale);
				selectedToken = creatureToken;
				StartCoroutine(creatureFollowingMouse());
			}

			creatureIDs.Add(creatureToken.GetComponent<MapCreatureToken>().creatureID);
			creatureToken.GetComponent<MapCreatureToken>().creatureSpriteToken.SetActive(true);
			creatureToken.GetComponent<MapCreatureToken>().loadCreatureImage(creatureURLIn);
			creatureToken.GetComponent<MapCreatureToken>().creatureURL = creatureURLIn;

			creatures.Add(creatureToken);
		}
		/// <summary>
		/// Waits for two end-of-frame points: the first before closing both creature windows, the
		/// second before setting isPlacingCreature. This keeps the click that pressed the add
		/// button from also counting as the placement click in LateUpdate.
		/// </summary>
		private IEnumerator creatureFollowingMouse() {
			yield return new WaitForEndOfFrame();
			UIDnd2DCreaturesController.instance.showAdd2DCreatureWindow(false);
			showAdd3DCreaturesWindow(false);
			_isRotate = false;
			yield return new WaitForEndOfFrame();
			isPlacingCreature = true;
		}
		/// <summary>
		/// Builds six random lowercase letters, giving 26^6 = 308,915,776 possible IDs.
		/// </summary>
		private string generateCreatureID() {
			string var = "";
			for (int i = 0; i < 6; i++) {
				var += glyphs[UnityEngine.Random.Range(0, glyphs.Length)];
			}
			return var;
		}
		
		/// <summary>
		/// Defers showing the spawn marker to the end of the frame and hides the tooltip straight
		/// away.
		/// </summary>
		public void onTapSpawnPointButton() {
			
			StartCoroutine(enablingSpawnPoint());
			showToolTipSpawn(false);
		}
		
		/// <summary>
		/// Once this runs, LateUpdate's spawn-point branch moves the marker with the mouse, and the
		/// next mouse release sends its position.
		/// </summary>
		private IEnumerator enablingSpawnPoint() {
			yield return new WaitForEndOfFrame();
			playersSpawnPoint.gameObject.SetActive(true);
			isPlacingSpawnPoint = true;
		}
		public void showToolTipSpawn(bool isShow) {
			toolTipSpawn.SetActive(isShow);
		}
		/// <summary>
		/// A left click with Left Alt held spawns a ping 0.75 above the surface hit. It has no
		/// parent, so its local position equals its world position.
		/// </summary>
		private void mapPing() {
			if (is2DMap || is3DMap) {

				RaycastHit hit;
				if (Input.GetKey(KeyCode.LeftAlt)) {
					if (Input.GetMouseButtonDown(0)) {

						if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
							GameObject currentPing = Instantiate(pingPrefab) as GameObject;
							currentPing.transform.localPosition = new Vector3(hit.point.x, (hit.point.y + 0.75f), hit.point.z);
							Debug.Log("Spawn Ping");
						}
					}
				}

			}
		}
		/// <summary>
		/// The ruler: Q drops a waypoint at the cursor and Escape clears it. While followMouse is
		/// active, each frame tracks the cursor and measures from the last waypoint. A gap of 2
		/// units gives 2 × 3.28084 = 6.56, floored to 6; with 10 already summed, the text reads
		/// "6ft (16ft)".
		/// </summary>
		private void measure() {
			if (is2DMap || is3DMap) {
				if (Input.GetKeyDown("q")) {
					showWayPointContainer(true);
					spawnWayPoint();
				}
				if (Input.GetKeyDown(KeyCode.Escape)) {
					deleteWayPoints();
					followMouse.SetActive(false);
				}
				if (followMouse.activeSelf) {
					_mousePos = new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f);
					RaycastHit hit;
					if (Physics.Raycast(mapCamera.ScreenPointToRay(_mousePos), out hit, 1000)) {
						// Leaves measure entirely, before moving the marker, if no waypoint has
						// been placed yet.
						if (_currentObject == null) { return; }
						// Subtracting backgroundScene's world height turns the hit height into a
						// height relative to that scene.
						followMouse.transform.localPosition = new Vector3(hit.point.x, hit.point.y - backgroundScene.position.y , hit.point.z);
						// 3.28084 is the metres-to-feet factor, and the result is floored to whole
						// feet.
						_followNum = Mathf.Floor(Vector3.Distance(_currentObject.transform.position, followMouse.transform.position) * 3.28084f);
						_followTotalDistance = _followNum + _totalDistance;
						followMouseLineRenderer.SetPosition(0, _currentObject.transform.position);
						followMouseLineRenderer.SetPosition(1, followMouse.transform.position);
						followMouseText.text = _followNum.ToString() + "ft (" + _followTotalDistance.ToString() + "ft)";
					}
				}
			}
		}
		/// <summary>
		/// Raycasts up to 1000 units and, on a hit, adds a marker at the cursor. Parenting with
		/// worldPositionStays false makes pos a local offset. The first marker becomes the anchor:
		/// its arrow is hidden, its circle is shown, and the follow line is turned on.
		/// </summary>
		private void spawnWayPoint() {
			_mousePos = new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f);
			Vector3 pos;
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(_mousePos), out hit, 1000)) {
				pos = new Vector3(hit.point.x, hit.point.y - backgroundScene.position.y, hit.point.z);
				_newpoint = Instantiate(markerPrefab, pos, Quaternion.identity);
				_newpoint.transform.SetParent(wayPointContainer.transform, false);

				showWayPointContainer(false);
				if (_currentObject == null) {
					_currentObject = _newpoint;
					_currentObject.transform.Find("Canvas").transform.Find("arrow").localScale = Vector3.zero;
					_currentObject.transform.Find("Canvas").transform.Find("circle").gameObject.SetActive(true);
					followMouse.SetActive(true);
				}
				// For the first marker this distance is zero, because _currentObject was just set
				// to the same object.
				float feetDist = (Mathf.Floor(Vector3.Distance(_currentObject.transform.position, _newpoint.transform.position) * 3.28084f));
				_totalDistance += feetDist;

				// The label copies the live readout from the last measure pass, which is the
				// distance shown when the point was dropped.
				_newpoint.GetComponentInChildren<TextMeshProUGUI>().text = _followNum.ToString() + "ft (" + _followTotalDistance.ToString() + "ft)";

				LineRenderer _line = _newpoint.GetComponentInChildren<LineRenderer>();
				_line.SetPosition(0, _currentObject.transform.position);
				_line.SetPosition(1, _newpoint.transform.position);

				// If the previous point is higher, its height is dropped to the new point's
				// height. From (0,2,0) to (3,0,4) the direction becomes (0.6,0,0.8), with no
				// downward tilt.
				if (_currentObject.transform.position.y > _newpoint.transform.position.y) {
					_tempCurrent = new Vector3(_currentObject.transform.position.x, _newpoint.transform.position.y, _currentObject.transform.position.z);
				} else {
					_tempCurrent = _currentObject.transform.position;
				}
				Vector3 dir = (_newpoint.transform.position - _tempCurrent).normalized;

				Image _img = _newpoint.GetComponentInChildren<Image>();
				// The image is first turned from up toward the direction, then its x angle is
				// forced to 90 to lay it flat on the map.
				_img.transform.rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), dir);
				_img.transform.eulerAngles = new Vector3(90f, _img.transform.eulerAngles.y, _img.transform.eulerAngles.z);

				// The new marker becomes the start of both the next segment and the live follow
				// line.
				_currentObject = _newpoint;

			} else {
				pos = mapCamera.ScreenToWorldPoint(_mousePos);
			}
		}
		/// <summary>
		/// Makes the container visible and the follow line opaque orange when forced or when it
		/// already holds more than one marker. deleteWayPoints later sets the alpha back to 0.
		/// </summary>
		private void showWayPointContainer(bool isAutoShow = false) {
			if (wayPointContainer.childCount > 1 | isAutoShow) {
				wayPointContainer.gameObject.SetActive(true);
				followMouse.GetComponent<LineRenderer>().startColor = new Color32(255, 161, 000, 255);
				followMouse.GetComponent<LineRenderer>().endColor = new Color32(255, 161, 000, 255);
				followMouse.transform.GetChild(0).gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The per-frame input dispatcher. After the ruler, a non-DM user only moves their own view
		/// object and returns. The DM side handles spawn-point placement, then creature placement,
		/// then general editing, and each earlier mode returns so only one mode reads input per
		/// frame.
		/// </summary>
		private void LateUpdate() {
			if (is2DMap || is3DMap) {
				measure();
			}
			// set player 
			if (!UIDndGameController.instance.isDungeonMaster) {
				if (Input.GetMouseButtonUp(0)) {
					if (isMoving) {
						sendPlayerVectors();
					}
					isMoving = false;
					isScaling = false;
					isRotating = false;	
					selectedToken = null;
					if (is3DMap) {
						backgroundCameraGroup.GetComponent<BoxCollider>().enabled = true;

					} else {
						UIDndMapController.instance.player2DControllerToken.GetComponent<BoxCollider>().enabled = true;
					}
				}
				// A press only picks the object and returns, so dragging starts on the following
				// frames.
				if (Input.GetMouseButtonDown(0)) {
					detectBGCameraCollision();
					return;
				} else if (Input.GetMouseButton(0)) {
					moveBGCamera();
				}
				// Holding Left Control turns the view with the scroll wheel. Releasing it hides
				// both arrows and sends the final pose.
				if (Input.GetKey(KeyCode.LeftControl)) {
					rotatePlayerMouseWheel();
				} else if (Input.GetKeyUp(KeyCode.LeftControl)) {
					isRotating = false;
					playerMiniature3DArrow.SetActive(false);
					playerToken2DArrow.SetActive(false);
					sendPlayerVectors();
				}
				return;
			}
			// set creatures
			if (isPlacingSpawnPoint) {
				if (Input.GetMouseButtonUp(0) && add2DCreatureWindow.activeSelf == false && add3DCreatureWindow.activeSelf == false) {
					playersSpawnPoint.gameObject.SetActive(false);
					setPlayerTransforms();
				}
				spawnPointFollowMouse();
				return;
			}
			// The first click switches from following to rotating. The second click hides the
			// arrow, sends and saves the creature, re-enables its collider and ends placement.
			if (isPlacingCreature) {
				if (Input.GetMouseButtonDown(0)) {
					if (_isRotate) {
						if (selectedToken == null) { return; }
						selectedToken.transform.Find("token").Find("arrow").gameObject.SetActive(false);
						sendCoordinates();
						selectedToken.GetComponent<BoxCollider>().enabled = true;
						selectedToken = null;
						isPlacingCreature = false;
					} else {
						_isRotate = true;
					}
				}
				if (_isRotate) {
					tokenRotateToMouse();
				} else {
					tokenFollowMouse();
				}
				return;
			}

			// Release handling for editing. A drag is sent only if the token ends more than 0.5
			// units from the ghost marker's start position, or if it was scaled. A 0.3-unit move
			// stays local and is not sent. All colliders, corner handles and the ruler are then
			// reset.
			if (canMoveToken) {
				if (Input.GetMouseButtonUp(0) &&
				add2DCreatureWindow.activeSelf == false && add3DCreatureWindow.activeSelf == false) {
					if (selectedToken != null) {
						_setOriginalTokenLocation = false;
						originalTokenLocationSprite.gameObject.SetActive(false);
						if ((isMoving && Vector3.Distance(selectedToken.transform.localPosition, originalTokenLocationSprite.localPosition) > 0.5f) || isScaling) {
							sendCoordinates();
						}
					}
					isMoving = false;
					isScaling = false;
					isRotating = false;
					enableBoxColliders();
					enableCornerColliders(true);
					deleteWayPoints();
					followMouse.SetActive(false);
					tokenRightClickCanvas.gameObject.SetActive(false);
				}
				// A press picks a token through detectCollision and returns; holding the button
				// then drags it with moveToken.
				if (Input.GetMouseButtonDown(0) &&
				add2DCreatureWindow.activeSelf == false && add3DCreatureWindow.activeSelf == false) {
					detectCollision();
					return;
				} else if (Input.GetMouseButton(0)) {
					moveToken();
				}
				// Left Control plus scroll rotates the selection. Releasing Control sends the
				// result; sendCoordinates does nothing when no token is selected.
				if (Input.GetKey(KeyCode.LeftControl)) {
					rotateMouseWheel();
				} else if (Input.GetKeyUp(KeyCode.LeftControl)) {
					isRotating = false;
					if (selectedToken != null) {
						selectedToken.transform.Find("token").Find("arrow").gameObject.SetActive(false);
					}
					sendCoordinates();
				}
			}
		}
		/// <summary>
		/// Re-enables the collider on each direct child of the container, undoing the one
		/// detectCollision disabled on the picked token.
		/// </summary>
		private void enableBoxColliders() {
			foreach (Transform child in currentMapTokensContainer) {
				if (child.GetComponent<BoxCollider>() != null) {
					child.GetComponent<BoxCollider>().enabled = true;
				}
			}
		}
		/// <summary>
		/// Moves the spawn marker only on 2D maps, setting its world position 0.25 above the hit.
		/// </summary>
		private void spawnPointFollowMouse() {
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (is2DMap) {
					playersSpawnPoint.position = new Vector3(hit.point.x, (hit.point.y + 0.25f), hit.point.z);
				}
			}
		}
		/// <summary>
		/// Keeps the token 0.05 above the surface on 2D maps and 0.25 above it otherwise, measured
		/// relative to backgroundScene's height.
		/// </summary>
		private void tokenFollowMouse() {
			if (selectedToken == null) { return; }
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (is2DMap) {
					selectedToken.transform.localPosition = new Vector3(hit.point.x, (hit.point.y - backgroundScene.position.y) + 0.05f, hit.point.z);
				} else {
					selectedToken.transform.localPosition = new Vector3(hit.point.x, (hit.point.y - backgroundScene.position.y) + 0.25f, hit.point.z);
				}

			}
		}
		/// <summary>
		/// Sends the selected token's transform and then saves all creatures; it does nothing with
		/// no selection.
		/// </summary>
		private void sendCoordinates() {
			if (selectedToken != null) {
				setPlayerTransforms();
				saveMapCreatures();
			}
		}
		/// <summary>
		/// Sends the local user's own pose, with rotation reduced to yaw. On 3D maps this is
		/// backgroundCameraGroup, after which 2D creatures are turned to face the camera again. On
		/// 2D maps it is player2DControllerToken.
		/// </summary>
		private void sendPlayerVectors() {
			if (is3DMap) {
				float yRot = backgroundCameraGroup.transform.eulerAngles.y;
				Vector3 userPos = new Vector3(backgroundCameraGroup.transform.localPosition.x, backgroundCameraGroup.transform.localPosition.y, backgroundCameraGroup.transform.localPosition.z);
				Vector3 userRot = new Vector3(0, yRot, 0);
				DndNetworkController.instance.sendUserBGVectors(Globals.user.userId, UIDndCharacterController.instance.race, userPos, userRot);

				adjustCreaturesRotation();
			} else if (is2DMap) {
				float yRot = UIDndMapController.instance.player2DControllerToken.transform.eulerAngles.y;
				Vector3 userPos = UIDndMapController.instance.player2DControllerToken.transform.localPosition;
				Vector3 userRot = new Vector3(0, yRot, 0);
				DndNetworkController.instance.sendUserBGVectors(Globals.user.userId, UIDndCharacterController.instance.race, userPos, userRot);
				Debug.Log("sendPlayerVectors 2D map");
			}
		}
		/// <summary>
		/// Picks a token by its tag and disables its collider, so later drag raycasts hit the
		/// surface under the token instead of the token itself. The selection frame and corner
		/// handles are aligned to it, and the ruler starts if empty. A "corner" hit keeps the
		/// current selection; any other hit clears it.
		/// </summary>
		private void detectCollision() {
			if (add2DCreatureWindow.activeSelf || add3DCreatureWindow.activeSelf) { return; }
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (hit.collider.tag == "creatureToken" || hit.collider.tag == "playerToken") {
					selectedToken = hit.collider.gameObject;
					selectedToken.GetComponent<BoxCollider>().enabled = false;
					spriteContainer.gameObject.SetActive(true);
					spriteContainer.transform.localPosition = selectedToken.transform.localPosition;
					spriteContainer.localEulerAngles = selectedToken.transform.localEulerAngles;
					cornerController.repositionScaler(selectedToken.gameObject);
					cornerController.updateLines();
					if (wayPointContainer.childCount < 1) {
						spawnWayPoint();
					}
				} else if (hit.collider.tag != "corner") {
					spriteContainer.gameObject.SetActive(false);
					selectedToken = null;
				}
			} 
		}
		/// <summary>
		/// Picks the local user's view object by the "backgroundCamera" tag and disables its
		/// collider for the same drag reason as detectCollision.
		/// </summary>
		private void detectBGCameraCollision() {
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (hit.collider.tag == "backgroundCamera") {
					selectedToken = hit.collider.gameObject;
					selectedToken.GetComponent<BoxCollider>().enabled = false;
				}
			}
		}
		/// <summary>
		/// Skips corner-handle scaling, where isScaling is set but isMoving is not. The first frame
		/// records the start pose for the ghost marker. Corner colliders stay off during the drag
		/// and are restored on release.
		/// </summary>
		private void moveToken() {
			if (selectedToken == null) { return; }
			if (isScaling && !isMoving) { return; }
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (selectedToken != null) {
					if (!_setOriginalTokenLocation) {
						setOriginalToken();
						_setOriginalTokenLocation = true;
					}

					selectedToken.transform.localPosition = new Vector3(hit.point.x, hit.point.y - backgroundScene.position.y + 0.25f, hit.point.z);
					spriteContainer.transform.localPosition = selectedToken.transform.localPosition;
					cornerController.updateLines();
					enableCornerColliders(false);
					isMoving = true;
				}
			}
		}
		/// <summary>
		/// Like moveToken but with no height offset, no ghost marker and no selection frame.
		/// </summary>
		private void moveBGCamera() {
			if (selectedToken == null) { return; }
			if (isScaling && !isMoving) { return; }
			RaycastHit hit;
			if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit)) {
				if (selectedToken != null) {

					selectedToken.transform.localPosition = new Vector3(hit.point.x, hit.point.y - backgroundScene.position.y, hit.point.z);

					isMoving = true;
				}
			}
		}
		private void enableCornerColliders(bool isEnable) {
			topRightCollider.enabled = isEnable;
			bottomRightCollider.enabled = isEnable;
			topLeftCollider.enabled = isEnable;
			bottomLeftCollider.enabled = isEnable;
		}
		/// <summary>
		/// Places the ghost marker at the token's start pose, at 1/_originalSpriteRatio of the
		/// token's scale. SetActive(true) is called only on 2D maps. It copies the creature or flat
		/// player sprite, and hides the marker for 3D miniatures.
		/// </summary>
		private void setOriginalToken() {
			if (originalTokenLocationSprite.gameObject == null) { return; }
			if (is2DMap) {
				originalTokenLocationSprite.gameObject.SetActive(true);
			}
			originalTokenLocationSprite.localScale = new Vector3(selectedToken.transform.localScale.x / _originalSpriteRatio,selectedToken.transform.localScale.y / _originalSpriteRatio,selectedToken.transform.localScale.z / _originalSpriteRatio);
			originalTokenLocationSprite.localPosition = selectedToken.transform.localPosition;
			originalTokenLocationSprite.localEulerAngles = selectedToken.transform.localEulerAngles;

			if (selectedToken.GetComponent<MapCreatureToken>() != null) {
				Vector3 creatureSpriteScale = selectedToken.GetComponent<MapCreatureToken>().creatureSprite.transform.localScale;
				originalTokenLocationSprite.GetChild(0).GetComponent<SpriteRenderer>().sprite = selectedToken.GetComponent<MapCreatureToken>().creatureSprite.sprite;
				originalTokenLocationSprite.GetChild(0).localScale = new Vector3(creatureSpriteScale.x * _originalSpriteRatio, creatureSpriteScale.y * _originalSpriteRatio, 1);
				originalTokenLocationSprite.GetChild(0).GetComponent<SpriteRenderer>().size = new Vector2(2.5f,2.5f);
			}
			if(selectedToken.GetComponent<MapPlayerToken>() != null) {
				if(selectedToken.GetComponent<MapPlayerToken>().is3DMiniature){
					originalTokenLocationSprite.gameObject.SetActive(false);
				} else {
					Vector3 creatureSpriteScale = selectedToken.GetComponent<MapPlayerToken>().tokenSpriteRenderer.transform.localScale;
					originalTokenLocationSprite.GetChild(0).GetComponent<SpriteRenderer>().sprite = selectedToken.GetComponent<MapPlayerToken>().tokenSpriteRenderer.sprite;
					originalTokenLocationSprite.GetChild(0).localScale = new Vector3(creatureSpriteScale.x * _originalSpriteRatio, creatureSpriteScale.y * _originalSpriteRatio, 1);
					originalTokenLocationSprite.GetChild(0).GetComponent<SpriteRenderer>().size = new Vector2(2.5f,2.5f);
				}
			}
		}
		/// <summary>
		/// Measures the screen-space angle from the token to the cursor with Atan2 and sets yaw to
		/// 90 − angle. A cursor straight above the token gives 90° and yaw 0; a cursor to the right
		/// gives 0° and yaw 90.
		/// </summary>
		private void tokenRotateToMouse() {
			if (selectedToken == null) { return; }
			selectedToken.transform.Find("token").Find("arrow").gameObject.SetActive(true);
			mouse_pos = Input.mousePosition;
			mouse_pos.z = 48f;
			object_pos = mapCamera.WorldToScreenPoint(selectedToken.transform.position);
			mouse_pos.x = mouse_pos.x - object_pos.x;
			mouse_pos.y = mouse_pos.y - object_pos.y;
			angle = Mathf.Atan2(mouse_pos.y, mouse_pos.x) * Mathf.Rad2Deg;
			selectedToken.transform.rotation = Quaternion.Euler(new Vector3(90, -angle+90, 0));
		}
		/// <summary>
		/// Spins the token about its z axis by 40° per scroll unit, so a scroll of 0.1 turns it 4°.
		/// The selection frame then copies the new angles.
		/// </summary>
		private void rotateMouseWheel() {
			if (selectedToken == null) { return; }
			selectedToken.transform.Find("token").Find("arrow").gameObject.SetActive(true);
			tokenRightClickCanvas.gameObject.SetActive(false);
			selectedToken.transform.Rotate(new Vector3(transform.rotation.x, transform.rotation.y, 40 * Input.GetAxis("Mouse ScrollWheel")));
			spriteContainer.localEulerAngles = selectedToken.transform.localEulerAngles;
			cornerController.updateLines();
			isRotating = true;
		}
		/// <summary>
		/// Runs only when third-party streaming is on. It turns the 3D camera group about y, or the
		/// 2D controller token about z, by 40 times the scroll value.
		/// </summary>
		private void rotatePlayerMouseWheel() {
			if (!DndConfig.IS_THIRD_PARTY_STREAMING) return;
			float scrollWheelRot = 40 * Input.GetAxis("Mouse ScrollWheel");
			if (is3DMap) {
				playerMiniature3DArrow.SetActive(true);
				backgroundCameraGroup.transform.Rotate(new Vector3(backgroundCameraGroup.rotation.x, scrollWheelRot, backgroundCameraGroup.rotation.z));
			} else if (is2DMap) {
				playerToken2DArrow.SetActive(true);
				UIDndMapController.instance.player2DControllerToken.transform.Rotate(new Vector3(transform.rotation.x, transform.rotation.y, 40 * Input.GetAxis("Mouse ScrollWheel")));
			}
			isRotating = true;
		}
		/// <summary>
		/// In spawn-point mode this sends the point to "all" with an empty race, drops a ping
		/// there, ends the mode and returns; selectedToken may be null on this path. Otherwise it
		/// sends a player's pose (full angles on 2D maps, yaw only elsewhere) or a creature's ID,
		/// URL, name, position, world angles and x scale.
		/// </summary>
		private void setPlayerTransforms() {
			if (isPlacingSpawnPoint) {
				DndNetworkController.instance.sendUserBGVectors("all", "", playersSpawnPoint.position, Vector3.zero);
				GameObject currentPing = Instantiate(pingPrefab) as GameObject;
				currentPing.transform.SetParent(playersSpawnPoint.parent, false);
				currentPing.transform.position = playersSpawnPoint.position;
				isPlacingSpawnPoint = false;
				return;
			}
			if (selectedToken.GetComponent<MapPlayerToken>() != null) {
				if (is2DMap) {
					Debug.Log("token rotation: "+selectedToken.transform.eulerAngles.ToString());
					Vector3 userPos = new Vector3(selectedToken.transform.localPosition.x, selectedToken.transform.localPosition.y, selectedToken.transform.localPosition.z);
					DndNetworkController.instance.sendUserBGVectors(selectedToken.GetComponent<MapPlayerToken>().userId, selectedToken.GetComponent<MapPlayerToken>().characterRace, userPos, selectedToken.transform.eulerAngles);
				} else {
					float yRot = selectedToken.transform.eulerAngles.y;
					Vector3 userPos = new Vector3(selectedToken.transform.localPosition.x, selectedToken.transform.localPosition.y, selectedToken.transform.localPosition.z);
					Vector3 userRot = new Vector3(0, yRot, 0);
					DndNetworkController.instance.sendUserBGVectors(selectedToken.GetComponent<MapPlayerToken>().userId, selectedToken.GetComponent<MapPlayerToken>().characterRace, userPos, userRot);
				}
			}
			if (selectedToken.GetComponent<MapCreatureToken>() != null) {
				Vector3 creaturePos = new Vector3(selectedToken.transform.localPosition.x, selectedToken.transform.localPosition.y, selectedToken.transform.localPosition.z);
				Vector3 creatureRot = selectedToken.transform.eulerAngles;
				float creatureScale = selectedToken.transform.localScale.x;
				DndNetworkController.instance.sendMapCreature(selectedToken.GetComponent<MapCreatureToken>().creatureID, selectedToken.GetComponent<MapCreatureToken>().creatureURL, selectedToken.GetComponent<MapCreatureToken>().creatureName, creaturePos, creatureRot, creatureScale);
			}
		}
		/// <summary>
		/// Runs the save at the end of the frame instead of straight away.
		/// </summary>
		private void saveMapCreatures() {
			StartCoroutine(savingMapCreatures());
		}
		/// <summary>
		/// Scratch lists reused by each save; items at the same index describe the same creature.
		/// </summary>
		List<string> _savedCreatureNames = new List<string>();
		List<string> _savedCreatureIDs = new List<string>();
		List<Vector3> _savedCreaturePositions = new List<Vector3>();
		List<Vector3> _savedCreatureRotations = new List<Vector3>();
		List<Vector3> _savedCreatureScales = new List<Vector3>();
		List<string> _savedCreatureURLs = new List<string>();
		/// <summary>
		/// Rebuilds the lists from every child of the container that has a MapCreatureToken and
		/// stores them under savedMapName, replacing the earlier save for that map. Position and
		/// scale are local and rotation is world euler, matching how the add methods restore them.
		/// </summary>
		private IEnumerator savingMapCreatures() {
			yield return new WaitForEndOfFrame();
			_savedCreatureIDs.Clear();
			_savedCreatureNames.Clear();
			_savedCreatureIDs.Clear();
			_savedCreaturePositions.Clear();
			_savedCreatureRotations.Clear();
			_savedCreatureScales.Clear();
			_savedCreatureURLs.Clear();
			foreach (Transform child in currentMapTokensContainer) {
				if (child.GetComponent<MapCreatureToken>() != null) {
					_savedCreatureNames.Add(child.GetComponent<MapCreatureToken>().creatureName);
					_savedCreatureIDs.Add(child.GetComponent<MapCreatureToken>().creatureID);
					_savedCreaturePositions.Add(child.localPosition);
					_savedCreatureRotations.Add(child.eulerAngles);
					_savedCreatureScales.Add(child.localScale);
					_savedCreatureURLs.Add(child.GetComponent<MapCreatureToken>().creatureURL);
				}
			}
			SavedCreature.Creature savedCreature = new SavedCreature.Creature(_savedCreatureNames,
			_savedCreatureIDs, _savedCreaturePositions, _savedCreatureRotations, _savedCreatureScales, _savedCreatureURLs);
			ES3.Save(UIDndMapController.instance.savedMapName, savedCreature);
		}
		/// <summary>
		/// Applies a remote creature update only while a map is open. An unknown ID with an empty
		/// URL spawns a 3D model; an unknown ID with a URL spawns a 2D image. In both cases the
		/// coroutine then animates it to the sent transform.
		/// </summary>
		public void adjustCreature(string creatureID, string creatureURL, string creatureNameIn, Vector3 creaturePos,
			Vector3 creatureRot, float creatureScale) {
			if (!is2DMap && !is3DMap) return;

			bool isSpawn = false;
			if (creatureURL == "" && !creatureIDs.Contains(creatureID)) {
				Spawn3DCreature(creatureNameIn, creatureID);
				isSpawn = true;
			} else if (!creatureIDs.Contains(creatureID)) {
				Spawn2DCreature(creatureID, creatureURL, creatureScale);
				isSpawn = true;
			}

			StartCoroutine(AdjustingCreature(isSpawn, creatureID, creatureURL, creatureNameIn, creaturePos, creatureRot, creatureScale));
		}
		/// <summary>
		/// Waits one second after a spawn before animating. Models and built-in names use the sent
		/// scale. Images of 1000 px or more on either side use scale/0.3/10, so 0.6 becomes 0.2;
		/// everything is then multiplied by 1.55, giving 0.31. Only yaw is kept, with x set to 90
		/// on 2D maps.
		/// </summary>
		private IEnumerator AdjustingCreature(bool isSpawn, string creatureID, string creatureURL, string creatureNameIn,
			 Vector3 creaturePos, Vector3 creatureRot, float creatureScale) {
			if (isSpawn) {
				yield return new WaitForSeconds(1f);
			}
			foreach (GameObject creature in creatures) {
				if (creature.GetComponent<MapCreatureToken>().creatureID == creatureID) {
					float localScaleVal = 0;
					if (creature.GetComponent<MapCreatureToken>().creatureURL == "") {
						localScaleVal = creatureScale;
					} else if (is3DToken(creatureURL)) {
						localScaleVal = creatureScale;
					} else if (creature.GetComponent<MapCreatureToken>().width >= 1000 || creature.GetComponent<MapCreatureToken>().height >= 1000) {
						localScaleVal = adjustedCreatureScaling(creatureScale) / 10;
					} else {
						localScaleVal = creatureScale;
					}
					localScaleVal *= 1.55f;
					Vector3 creatureEulerAngles;
					Vector3 localScaleVect = new Vector3(localScaleVal, localScaleVal, localScaleVal);
					if (is2DMap) {
						creatureEulerAngles = new Vector3(90, creatureRot.y, 0);
					} else {
						creatureEulerAngles = new Vector3(0, creatureRot.y, 0);
					}
					StartCoroutine(lerpingCreatureToken(creature.transform, creature.transform.localPosition, creaturePos, creature.transform.localEulerAngles, creatureEulerAngles, creature.transform.localScale, localScaleVect));
				}
			}
		}
		/// <summary>
		/// True only for the seven built-in creature names that are used as URLs.
		/// </summary>
		private bool is3DToken(string url) {
			if(url=="dungeonSkeleton" || url=="goblin" || url=="goblinWarrior" || url=="orcCreature" || url=="skeleton" || url=="skeletonWizard" || url== "spikeDragon") {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Spawns a token for an unknown, non-empty user ID on the current map type. It then
		/// animates every miniature with that ID to the sent position and yaw over one second,
		/// without changing scale.
		/// </summary>
		public void adjustPlayer(string userID, string userRace, Vector3 userPos, Vector3 userRot) {
			if (userID != "" && !playerUserIDs.Contains(userID)) {
				if (is3DMap) {
					Spawn3DPlayer(userID, userRace, userPos, userRot);
				} else if (is2DMap) {
					Spawn2DPlayer(userID, userRace, userPos, userRot);
				}
			}
			foreach (GameObject player in playerMiniatures) {
				if (player.GetComponent<MapPlayerToken>().userId == userID) {
					Vector3 playerEulerAngles = new Vector3(90, userRot.y, 0);
					StartCoroutine(lerpingPlayerToken(player.transform, player.transform.localPosition, userPos, player.transform.localEulerAngles, playerEulerAngles, player.transform.localScale, player.transform.localScale));
				}
			}
		}
		/// <summary>
		/// Moves the DM's copy of a player token at once, with no animation, 0.01 above the sent
		/// height, then hides the selection frame.
		/// </summary>
		public void dmAdjustPlayerToken(string userIdIn, Vector3 userPos, Vector3 userRot) {
			foreach (GameObject player in playerTokens) {
				if (player.GetComponent<MapPlayerToken>().userId == userIdIn) {
					player.transform.localPosition = new Vector3(userPos.x, userPos.y + 0.01f, userPos.z);
					player.transform.localEulerAngles = new Vector3(90, userRot.y, 0);
				}
			}
			spriteContainer.gameObject.SetActive(false);
		}
		/// <summary>
		/// On 3D maps, turns every image creature spawned from remote data to face the camera.
		/// </summary>
		public void adjustCreaturesRotation() {
			if (!is3DMap) return;
			foreach (GameObject creature in creatures) {
				if (creature.GetComponent<MapCreatureToken>().is2DPlayerCreature) {
					creature.GetComponent<MapCreatureToken>().creature2DLookAtCamera();
					Debug.Log("adjust creature rotation");
				}
			}
		}
		/// <summary>
		/// Divides by 0.3, so 0.6 becomes 2; AdjustingCreature divides the result by 10 again.
		/// </summary>
		private float adjustedCreatureScaling(float creatureScaleIn) {
			float mapDivisor = 0.3f;
			return creatureScaleIn / mapDivisor;
		}
		/// <summary>
		/// Interpolates linearly over one second driven by Time.deltaTime, then snaps position and
		/// scale to their targets. Rotation keeps its last interpolated step.
		/// </summary>
		private IEnumerator lerpingPlayerToken(Transform tokenIn, Vector3 originalPos, Vector3 targetPos, Vector3 originalRot, Vector3 targetRot, Vector3 originalScale, Vector3 targetScale) {
			yield return new WaitForEndOfFrame();
			float timeElapsed = 0;
			float lerpDuration = 1f;
			while (timeElapsed < lerpDuration) {
				tokenIn.localPosition = Vector3.Lerp(originalPos, targetPos, timeElapsed / lerpDuration);
				tokenIn.localScale = Vector3.Lerp(originalScale, targetScale, timeElapsed / lerpDuration);
				tokenIn.localEulerAngles = Vector3.Lerp(originalRot, targetRot, timeElapsed / lerpDuration);
				timeElapsed += Time.deltaTime;
				yield return null;
			}
			tokenIn.localPosition = targetPos;
			tokenIn.localScale = targetScale;
		}
		/// <summary>
		/// Stops quietly if the token is destroyed mid-animation. On 3D maps, image creatures are
		/// turned toward the camera each frame instead of having their angles interpolated.
		/// </summary>
		private IEnumerator lerpingCreatureToken(Transform tokenIn, Vector3 originalPos, Vector3 targetPos, Vector3 originalRot, Vector3 targetRot, Vector3 originalScale, Vector3 targetScale) {
			yield return new WaitForEndOfFrame();
			float timeElapsed = 0;
			float lerpDuration = 1f;
			while (timeElapsed < lerpDuration && tokenIn != null) {
				tokenIn.localPosition = Vector3.Lerp(originalPos, targetPos, timeElapsed / lerpDuration);
				tokenIn.localScale = Vector3.Lerp(originalScale, targetScale, timeElapsed / lerpDuration);
				if(tokenIn.GetComponent<MapCreatureToken>().is2DPlayerCreature && is3DMap) {
					tokenIn.GetComponent<MapCreatureToken>().creature2DLookAtCamera();
				} else {
					tokenIn.localEulerAngles = Vector3.Lerp(originalRot, targetRot, timeElapsed / lerpDuration);
				}
				timeElapsed += Time.deltaTime;
				yield return null;
			}
			if (tokenIn == null) yield break;
			tokenIn.localPosition = targetPos;
			tokenIn.localScale = targetScale;
		}
		/// <summary>
		/// Runs only on 3D maps. It picks the prefab by name, adds a MapCreatureToken at runtime
		/// and places the model at initSpawnPos before registering it in both lists.
		/// </summary>
		private void Spawn3DCreature(string creatureNameIn, string creatureIDIn) {
			if (!is3DMap) return;
			GameObject creatureToken = null;

			if (creatureNameIn == "dungeonSkeleton") {
				creatureToken = Instantiate(dungeonSkeletonPrefab);
			} else if (creatureNameIn == "goblin") {
				creatureToken = Instantiate(goblinPrefab);
			} else if (creatureNameIn == "goblinWarrior") {
				creatureToken = Instantiate(goblinWarriorPrefab);
			} else if (creatureNameIn == "orcCreature") {
				creatureToken = Instantiate(orcPrefab);
			} else if (creatureNameIn == "skeleton") {
				creatureToken = Instantiate(skeletonIdlePrefab);
			} else if (creatureNameIn == "skeletonWizard") {
				creatureToken = Instantiate(skeletonWizardPrefab);
			} else if (creatureNameIn == "spikeDragon") {
				creatureToken = Instantiate(spikeDragonPrefab);
			}
			creatureToken.AddComponent<MapCreatureToken>();
			creatureToken.GetComponent<MapCreatureToken>().creatureID = creatureIDIn;
			creatureToken.GetComponent<MapCreatureToken>().is3DCreature = true;
			creatureToken.transform.SetParent(currentMapTokensContainer, false);
			creatureToken.transform.localPosition = new Vector3(initSpawnPos.x, initSpawnPos.y, initSpawnPos.z);
			creatureIDs.Add(creatureIDIn);
			creatures.Add(creatureToken);
		}
		/// <summary>
		/// Creates a flat token with its name box hidden, laid flat with x at 90 and turned by
		/// rotIn.z. It is added to playerMiniatures so later adjustPlayer calls animate it.
		/// </summary>
		private void Spawn2DPlayer(string userId, string raceIn, Vector3 posIn, Vector3 rotIn) {
			GameObject playerToken = Instantiate(playerTokenPrefab);
			playerToken.transform.SetParent(currentMapTokensContainer, false);

			playerToken.GetComponent<MapPlayerToken>().userId = userId;
			playerToken.GetComponent<MapPlayerToken>().characterRace = raceIn;
			playerToken.GetComponent<MapPlayerToken>().setTokenImage();
			playerToken.GetComponent<MapPlayerToken>().nameBox.SetActive(false);
			playerToken.transform.localPosition = posIn;
			playerToken.transform.localEulerAngles = new Vector3(90, 0, rotIn.z);
			playerUserIDs.Add(userId);
			playerMiniatures.Add(playerToken);
			Debug.Log("Spawn2DPlayer");
		}
		/// <summary>
		/// Creates a miniature with its name box hidden, turned by rotIn.y, and added to
		/// playerMiniatures for later animation.
		/// </summary>
		private void Spawn3DPlayer(string userId, string raceIn, Vector3 posIn, Vector3 rotIn) {
			GameObject playerToken = Instantiate(playerTokenPrefab);
			playerToken.transform.SetParent(currentMapTokensContainer, false);

			playerToken.GetComponent<MapPlayerToken>().userId = userId;
			playerToken.GetComponent<MapPlayerToken>().characterRace = raceIn;
			playerToken.GetComponent<MapPlayerToken>().setPlayerMiniature();
			playerToken.GetComponent<MapPlayerToken>().nameBox.SetActive(false);
			playerToken.transform.localPosition = posIn;
			playerToken.transform.localEulerAngles = new Vector3(90, rotIn.y, 0);
			playerUserIDs.Add(userId);
			playerMiniatures.Add(playerToken);
			Debug.Log("spawn3DPlayer");
		}
		/// <summary>
		/// Builds the creature from scratch with a SpriteRenderer and a MapCreatureToken, on the
		/// "2DMap" layer with the creatureToken tag. Built-in names load through Load2DToken and
		/// other URLs are downloaded; on 3D maps it is then turned to face the camera.
		/// </summary>
		private void Spawn2DCreature(string creatureIDIn, string creatureURLIn, float creatureScale) {
			// 2D map : Spawn player creature
			GameObject creatureToken = new GameObject();
			float yPos = initSpawnPos.y - 5;
			// Parenting below with worldPositionStays false keeps this value as the local offset,
			// 5 under initSpawnPos.
			creatureToken.transform.localPosition = new Vector3(initSpawnPos.x, yPos, initSpawnPos.z);
			creatureToken.AddComponent<SpriteRenderer>();
			creatureToken.AddComponent<MapCreatureToken>();
			creatureToken.GetComponent<MapCreatureToken>().creatureID = creatureIDIn;
			creatureToken.GetComponent<MapCreatureToken>().creatureURL = creatureURLIn;
			creatureToken.GetComponent<MapCreatureToken>().is2DPlayerCreature = true;
			creatureToken.layer = LayerMask.NameToLayer("2DMap");
			creatureToken.tag = "creatureToken";
			creatureToken.transform.SetParent(currentMapTokensContainer, false);
			creatureIDs.Add(creatureIDIn);
			creatures.Add(creatureToken);
			Debug.Log("Spawn2DCreature");
			if (creatureURLIn == "dungeonSkeleton" || creatureURLIn == "goblin" || creatureURLIn == "goblinWarrior" || creatureURLIn == "orcCreature" || creatureURLIn == "skeleton" || creatureURLIn == "skeletonWizard" || creatureURLIn == "spikeDragon") {
				creatureToken.GetComponent<MapCreatureToken>().creatureSprite = creatureToken.GetComponent<SpriteRenderer>();
				creatureToken.GetComponent<MapCreatureToken>().Load2DToken(creatureURLIn);
			} else {
				StartCoroutine(LoadCreatureSprite(creatureURLIn, creatureToken.GetComponent<SpriteRenderer>(), creatureScale));
			}
			if (is3DMap) {
				creatureToken.GetComponent<MapCreatureToken>().creature2DLookAtCamera();
			}
		}
		/// <summary>
		/// Downloads the image. The pivot is the centre on 2D maps and the bottom centre otherwise.
		/// The pixel size is stored for AdjustingCreature's 1000-pixel rule, and the scale uses the
		/// same 1.55 factor. The sliced draw size is fixed at 2.5×2.5.
		/// </summary>
		private IEnumerator LoadCreatureSprite(string creatureURL, SpriteRenderer spriteRendererIn, float creatureScale) {
			WWW www = new WWW(creatureURL);
			yield return www;
			if (is2DMap) {
				spriteRendererIn.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
			} else {
				spriteRendererIn.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.0f));
			}
			spriteRendererIn.GetComponent<MapCreatureToken>().width = www.texture.width;
			spriteRendererIn.GetComponent<MapCreatureToken>().height = www.texture.height;
			spriteRendererIn.transform.localScale = new Vector3(creatureScale * 1.55f, creatureScale * 1.55f, creatureScale * 1.55f);
			spriteRendererIn.drawMode = SpriteDrawMode.Sliced;
			spriteRendererIn.size = new Vector2(2.5f, 2.5f);
		}
		/// <summary>
		/// Opens the token menu 95 pixels right of the cursor and remembers the token so
		/// onTapDeleteCreature can act on it.
		/// </summary>
		public void positionRightClickTokenMenu(Transform token) {
			tokenRightClickCanvas.gameObject.SetActive(true);
			tokenRightClickCanvas.GetComponent<TokenRightClickCanvas>().currentSelectedToken = token.gameObject;
			tokenRightClickCanvas.position = new Vector3(UnityEngine.Input.mousePosition.x + 95f, UnityEngine.Input.mousePosition.y, UnityEngine.Input.mousePosition.z);
		}
		/// <summary>
		/// Destroys every ruler marker and zeroes all three distances. The follow line is hidden by
		/// setting its alpha to 0 instead of disabling followMouse.
		/// </summary>
		private void deleteWayPoints() {
			foreach (Transform child in wayPointContainer) {
				Destroy(child.gameObject);
			}
			_totalDistance = 0;
			_followTotalDistance = 0;
			_followNum = 0;
			wayPointContainer.gameObject.SetActive(false);
			followMouse.GetComponent<LineRenderer>().startColor = new Color32(255, 161, 000, 000);
			followMouse.GetComponent<LineRenderer>().endColor = new Color32(255, 161, 000, 000);
			followMouse.transform.GetChild(0).gameObject.SetActive(false);
		}
		/// <summary>
		/// Destroys every container child except the four named helper objects and any player
		/// token, then empties both creature lists. Unity delays Destroy until after the frame's
		/// updates, so removing children while looping over them is allowed.
		/// </summary>
		public void deleteAllCreatures() {
			Debug.Log("deleteAllCreatures");
			if (currentMapTokensContainer != null) {
				Debug.Log("currentContainerName: " + currentMapTokensContainer.name);
			}
			if (currentMapTokensContainer != null) {
				foreach (Transform child in currentMapTokensContainer) {
					Debug.Log("[MapController] child name: " + child.name);
					if (child.name != "originalTokenLocationSprite" && child.name != "spriteContainer"
					&& child.name != "tokenRightClickCanvas" && child.name != "player2DControllerToken"
					&& child.GetComponent<MapPlayerToken>() == null) {
						Destroy(child.gameObject);
						Debug.Log("child name: "+child.name);
					}
				}
			}
			creatures.Clear();
			creatureIDs.Clear();
		}
		/// <summary>
		/// Resets every map flag, hides the map windows, empties all lists and destroys every
		/// container child except the four helpers, player tokens included. Nulling the container
		/// means a later map must assign a new one before any token is spawned.
		/// </summary>
		public void onExitMap() {
			Debug.Log("onExitMap");
			is2DMap = false;
			is3DMap = false;
			canMoveToken = false;
			isPlacingCreature = false;
			_isRotate = false;
			UIDndLayoutController.instance.dmMapCanvas.SetActive(false);
			UIDndLayoutController.instance.inAppPlayerMapWindow.SetActive(false);
			UIDndLayoutController.instance.thirdPartyPlayerMapWindow.SetActive(false);
			playerTokens.Clear();
			playerUserIDs.Clear();
			playerMiniatures.Clear();
			creatures.Clear();
			creatureIDs.Clear();
			deleteWayPoints();
			if (currentMapTokensContainer != null) {
				foreach (Transform child in currentMapTokensContainer) {
					if (child.name != "originalTokenLocationSprite" && child.name != "spriteContainer"
					&& child.name != "tokenRightClickCanvas" && child.name != "player2DControllerToken") {
						Destroy(child.gameObject);
					}
				}
			}
			currentMapTokensContainer = null;
			initSpawnPos = new Vector3();
			UIDndCameraController.instance.enablePlayerMiniatureToggleInteractable(true);
		}
		/// <summary>
		/// Sends the deletion, removes the token from both lists, destroys it and closes the
		/// related UI. The save runs at the end of the frame, after the Destroy has taken effect,
		/// so the deleted creature is not written.
		/// </summary>
		public void onTapDeleteCreature() {
			GameObject token = tokenRightClickCanvas.GetComponent<TokenRightClickCanvas>().currentSelectedToken;
			DndNetworkController.instance.deleteMapCreature(token.GetComponent<MapCreatureToken>().creatureID);

			creatureIDs.Remove(token.GetComponent<MapCreatureToken>().creatureID);
			creatures.Remove(token);
			removingCreatureProperties(token);
			deleteWayPoints();
			tokenRightClickCanvas.gameObject.SetActive(false);
			spriteContainer.gameObject.SetActive(false);
			originalTokenLocationSprite.gameObject.SetActive(false);
			saveMapCreatures();
		}
		private void removingCreatureProperties(GameObject token) {
			Destroy(token);
			isPlacingCreature = false;
			_isRotate = false;
		}
		/// <summary>
		/// Handles a remote deletion by removing the ID and destroying each creature-tagged child
		/// with that ID.
		/// </summary>
		public void deletePlayerCreature(string creatureIDIn) {
			creatureIDs.Remove(creatureIDIn);
			foreach (Transform child in currentMapTokensContainer) {
				if (child.tag == "creatureToken" && child.GetComponent<MapCreatureToken>().creatureID == creatureIDIn) {
					creatures.Remove(child.gameObject);
					Destroy(child.gameObject);
				}
			}
		}
	}
}
