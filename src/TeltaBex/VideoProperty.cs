/*
 * Controls one participant's video tile in two modes. Map mode uses a tiny scale with the map
 * selfie shown. Layout mode uses a larger scale with the layout selfie shown. On a 2D map, mouse
 * down sets _canMove, and while it stays set in map mode, Update raycasts from the map camera
 * every frame and moves the tile onto floor hits. Mouse up sends the map positions. The drag
 * methods move the tile with the game camera cursor, keep it inside the green screen group, and
 * send positions when a drag on a non-local video ends.
 */
using MoveAndZoomFeature;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class VideoProperty : MonoBehaviour
    {
        public float zPos = 20;
        [Header("Cursor")]
        public Texture2D hoverMouseTexture;
        public Vector2 hotSpot = Vector2.zero;
        public CursorMode cursorMode = CursorMode.Auto;

        public bool isLocalVideo;
        public bool isSelf;
        public bool isDM;

        public string videoUserId;
        public string videoConnectionId;
        public string characterName;
        public string characterProfileURL;
        public string characterRace;
        public int currentHp;
        public int maxHp;

        public Transform playerDiceContainer;

        public Transform videoPrefab;
        public RawImage moveVideoLayoutSelfie;
        public RawImage moveMapSelfie;
        public Transform personRawImage;
        public TextMeshProUGUI characterNameText;
        public GameObject characterProfileGroup;
        public RawImage characterProfileImage;
        public TextMeshProUGUI characterHpText;


        public RectTransform tar;
        /// <summary>
        /// Gap between the cursor and the tile at drag start, so the grabbed point stays under the
        /// cursor.
        /// </summary>
        Vector2 dragOffset;
        Vector2 clampSize;
        bool _isClamp = true;
        bool _isMap;
        /// <summary>
        /// Set and cleared only by OnMouseDown and OnMouseUp, and only when the map is 2D.
        /// </summary>
        bool _canMove;

        private void Update()
        {
            if (_isMap && _canMove)
            {
                RaycastHit hit;
                Ray ray = UIDndMapController.instance.mapCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit))
                {
                    // Only hits on colliders tagged "floor" move the tile. Any other hit leaves it
                    // where it is.
                    if (hit.collider.tag == "floor")
                    {
                        // Places the tile 0.25 units above the hit point on y.
                        transform.position = new Vector3(hit.point.x, hit.point.y + 0.25f, hit.point.z);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches use font size 17. A DM's name gets "(dm)" appended, and the
        /// case-insensitive Contains check stops the suffix from repeating across calls, so "Rogue"
        /// becomes "Rogue(dm)" only once.
        /// </summary>
        public void setVideoCharacterProperties()
        {
            characterNameText.text = characterName;
            if (!isDM)
                characterNameText.fontSize = 17;
            else
            {
                characterNameText.fontSize = 17;
                if (!characterNameText.text.ToLower().Contains("(dm)"))
                {
                    characterNameText.text += "(dm)";
                }
            }
        }

        public void setMapProperties()
        {
            _isMap = true;
            moveVideoLayoutSelfie.gameObject.SetActive(false);
            moveMapSelfie.gameObject.SetActive(true);

            // Zeroes the x rotation and keeps y and z.
            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, transform.localEulerAngles.z);
            transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
        }

        public void setVideoLayoutProperties()
        {
            _isMap = false;
            moveMapSelfie.gameObject.SetActive(false);
            moveVideoLayoutSelfie.gameObject.SetActive(true);

            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, transform.localEulerAngles.z);
            // Layout scale is 1.5 on x and y and 1 on z, against 0.02 on every axis in map mode.
            transform.localScale = new Vector3(1.5f, 1.5f, 1);
        }

        /// <summary>
        /// The parameters shadow the fields of the same names, so only the label changes. For
        /// example, 7 and 10 show "HP: 7/10".
        /// </summary>
        public void updateCharacterHP(int currentHp, int maxHp)
        {
            characterHpText.text = "HP: " + currentHp + "/" + maxHp;
        }

        public void OnMouseDown()
        {
            if (!MapController.instance.is2DMap) return;

            // Turns off token moving and camera panning while this tile is held, so one drag moves
            // only the tile. OnMouseUp turns both back on.
            MapController.instance.canMoveToken = false;
            MoveAndZoomController.instance.canMoveCamera = false;
            _canMove = true;
        }

        public void OnMouseUp()
        {
            if (!MapController.instance.is2DMap) return;

            _canMove = false;
            MapController.instance.canMoveToken = true;
            MoveAndZoomController.instance.canMoveCamera = true;
            GreenScreenPlayerController.instance.sendGreenScreenPlayerMapComponents();
        }

        public void OnBeginDrag()
        {
            // OnDrag uses the tar and dragOffset values set here, so a drag has to start through
            // this method.
            tar = GetComponent<RectTransform>();
            Vector3 view = Input.mousePosition;
            // z is the distance from the camera for ScreenToWorldPoint. OnDrag uses the same
            // value, so the offset stays consistent.
            view.z = 100;
            Vector2 pos = (Vector2)UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(view);

            dragOffset = new Vector2(pos.x - tar.position.x, pos.y - tar.position.y);
            // Makes this tile the last sibling, so it draws above the other tiles.
            transform.SetAsLastSibling();
        }
        public void OnDrag()
        {
            Vector3 view = Input.mousePosition;
            view.z = 100;
            Vector2 pos = (Vector2)UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(view);

            tar.position = (Vector3)new Vector2(pos.x - dragOffset.x, pos.y - dragOffset.y);
            // Forces local z to 0, keeping the tile in its parent's plane.
            tar.localPosition = new Vector3(tar.localPosition.x, tar.localPosition.y, 0);

            if (_isClamp)
            {

                Vector3 clampedPosition = tar.localPosition;

                RectTransform greenScreenRect =
                GreenScreenPlayerController.instance.greenScreenGroup.GetComponent<RectTransform>();
                RectTransform personRect = personRawImage.GetComponent<RectTransform>();

                // Bounds are the group's half-size minus part of the person image's size. With
                // group width 1000 and image width 275, clampX is 100 and x is held within -400 to
                // 400. With height 800 and image height 250, y is held within -230 to 300 because
                // of the +70 offset.
                float clampX = personRect.sizeDelta.x / 2.75f;
                float clampY = personRect.sizeDelta.y / 2.5f;
                clampSize.x = (greenScreenRect.rect.width / 2) - clampX;
                clampSize.y = (greenScreenRect.rect.height / 2) - clampY;

                clampedPosition.x = Mathf.Clamp(clampedPosition.x, -clampSize.x, clampSize.x);
                clampedPosition.y = Mathf.Clamp(clampedPosition.y, -clampSize.y + 70, clampSize.y);

                tar.localPosition = clampedPosition;
            }
        }
        public void OnEndDrag()
        {
            // Camera panning comes back after a drag on a 2D map.
            if (MapController.instance.is2DMap)
                MoveAndZoomController.instance.canMoveCamera = true;
            // Only non-local videos send their green screen positions when a drag ends.
            if (!isLocalVideo)
            {
                GreenScreenPlayerController.instance.sendGreenScreenPlayerComponents();
                return;
            }
        }
    }
}
