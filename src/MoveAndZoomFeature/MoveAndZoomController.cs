/*
 * Drives a map camera every frame. The scroll wheel zooms toward or away from the point under the
 * cursor, and a left-button drag pans the camera over a horizontal plane at the background scene's
 * height. Update acts only while MapController reports a 2D or 3D map and onHover/onMouseExit have
 * not flagged the pointer as over UI. Holding Left Alt on a 3D map skips panning after zoom has
 * run. setMaxZoomAndMoveLimit sets the zoom range and pan bounds for each map and arms the
 * mustReset flag that zooming out depends on.
 */
using Stopwatch = System.Diagnostics.Stopwatch;
using MEC;
using UnityEngine.EventSystems;
using TeltaBex;
using UnityEngine;

namespace MoveAndZoomFeature
{
    public class MoveAndZoomController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so other scripts that read it before this object's first frame see
        /// null.
        /// </summary>
        public static MoveAndZoomController instance;

        [Header("Zoom")]
        public float zoomSpeed = 20;
        /// <summary>
        /// Compared against the height of a point on the cursor ray, not the camera's own height.
        /// setMaxZoomAndMoveLimit overwrites both limits as offsets from the background's Y.
        /// </summary>
        public float minZoom = 5;
        public float maxZoom = 48;

        [Header("Move")]
        public bool canMoveCamera;
        public float normalSpeed = 50;
        public float fastSpeed = 70;
        public Camera currentCamera;
        public GameObject backgroundScene;
        /// <summary>
        /// Half-extent of the pan area. X clamps position.x and Y clamps position.z, each to the
        /// range [-limit, +limit].
        /// </summary>
        public Vector2 movingLimit = new Vector2(25, 25); //X-Axis and Z-Axis
        /// <summary>
        /// Turns true once the left button has been held for more than one second of summed frame
        /// time, and false again on release.
        /// </summary>
        public bool isPanning;
        /// <summary>
        /// Move sets this every frame: fastSpeed while Left Shift is held, normalSpeed otherwise.
        /// It also scales the drag lerp.
        /// </summary>
        public float movementSpeed;
        private Vector3 newPosition;
        private Vector3 dragStartPosition;
        private Vector3 dragCurrentPosition;

        [Header("Rotate")]
        public Vector3 newKeyRotation;
        private Vector3 newMouseRotation;
        private Quaternion startRotation;
        private Quaternion savedRotation;        
        private Quaternion rot;

        //--------
        public Vector3 resetValue;
        /// <summary>
        /// Gates zooming out: scroll-down moves the camera only while this is true. It is set by
        /// setMaxZoomAndMoveLimit and by every zoom-in step, and cleared once the camera's Y
        /// reaches resetValue.y. Only the Y of resetValue is ever read.
        /// </summary>
        private bool mustReset;
        private float _mouseDownTime;
        /// <summary>
        /// While this is true Update skips zoom and pan. OnDisable clears it, so the component
        /// starts with controls active when re-enabled.
        /// </summary>
        [SerializeField]
        private bool _isOverUI;	

        // Start is called before the first frame update
        void Start()
        {
            instance = this;
        }

        // Called when the object is Disabled
        void OnDisable()
        {
            _isOverUI = false;
        }

        public void setMaxZoomAndMoveLimit(string mapName, Vector3 mapCameraInitPosIn)
        {
            // Names must match exactly, case included, and any other name takes the default
            // branch. For example, a background at y = 2 with "3d inn" gives minZoom 7, maxZoom 27
            // and pan limits of ±40.
            if (mapName == "3d forest" || mapName == "3d winter forest") 
            {
                minZoom = 5 + backgroundScene.transform.position.y;
                maxZoom = 60 + backgroundScene.transform.position.y;
                movingLimit = new Vector2(80, 80);
            }
            else if(mapName == "3d inn") 
            {
                minZoom = 5 + backgroundScene.transform.position.y;
                maxZoom = 25 + backgroundScene.transform.position.y;
                movingLimit = new Vector2(40, 40);
            } 
            else 
            {
                minZoom = 5 + backgroundScene.transform.position.y;
                maxZoom = 48 + backgroundScene.transform.position.y;
                movingLimit = new Vector2(50, 50);                
            }
            // The camera keeps the given X and Z but starts at the new maxZoom height.
            resetValue = new Vector3(mapCameraInitPosIn.x, maxZoom, mapCameraInitPosIn.z);
            mustReset = true;
        }

        // Called when the pointer enters the GameObject
        public void onHover()
        {
            _isOverUI = true;
        }

        // Called when the pointer stops hovering a GameObject
        public void onMouseExit()
        {
            _isOverUI = false;
        }

        // Update is called once per frame
        void Update()
        {
            // && binds tighter than ||, so this returns when neither map flag is set, or whenever
            // the pointer is over UI.
            if (!MapController.instance.is3DMap && !MapController.instance.is2DMap || _isOverUI)
            {
                return;
            }
            Zoom();            
            // Zoom has already run this frame, so Left Alt on a 3D map blocks only the pan.
            if(Input.GetKey(KeyCode.LeftAlt) && MapController.instance.is3DMap){
                return;
            }
            Move();
        }

        /// <summary>
        /// Rotates around world Y by the horizontal drag distance on the background plane, and by
        /// W/A/S/D steps taken from newKeyRotation. U and R snap the rotation to startRotation or
        /// savedRotation.
        /// </summary>
        private void Rotate()
        {
            // Read before any change this frame, so savedRotation holds the rotation from just
            // before the latest drag or key step, and R returns there.
            rot = transform.rotation;

            if (Input.GetMouseButtonDown(0))
            {
                Plane plane = new Plane(Vector3.up, backgroundScene.transform.position);
                Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
                float entry;

                if (plane.Raycast(ray, out entry))
                {
                    dragStartPosition = ray.GetPoint(entry);
                }
            }

            if (Input.GetMouseButton(0))
            {
                Plane plane = new Plane(Vector3.up, backgroundScene.transform.position);
                Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
                float entry;

                if (plane.Raycast(ray, out entry))
                {
                    dragCurrentPosition = ray.GetPoint(entry);
                    var dragDifference = (dragStartPosition - dragCurrentPosition);

                    newMouseRotation = transform.eulerAngles + new Vector3(0.0f, dragDifference.x);
                    // Eases toward the target by movementSpeed * deltaTime of the remaining gap,
                    // using whatever value Move last set.
                    transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, newMouseRotation, movementSpeed * 1 * Time.deltaTime);

                    savedRotation = rot;
                }

                _mouseDownTime += Time.deltaTime;
                if (_mouseDownTime > 1f)
                {
                    isPanning = true;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {                
                isPanning = false;
                _mouseDownTime = 0;
            }

            if (Input.GetKey(KeyCode.A))
            {
                transform.Rotate(0, -newKeyRotation.y, -newKeyRotation.z, Space.World);
                savedRotation = rot;
            }

            if (Input.GetKey(KeyCode.D))
            {
                transform.Rotate(0, newKeyRotation.y, newKeyRotation.z, Space.World);
                savedRotation = rot;
            }

            if (Input.GetKey(KeyCode.W))
            {
                transform.Rotate(-newKeyRotation.x, 0, -newKeyRotation.z, Space.World);
                savedRotation = rot;
            }

            if (Input.GetKey(KeyCode.S))
            {
                transform.Rotate(newKeyRotation.x, 0, newKeyRotation.z, Space.World);
                savedRotation = rot;
            }

            if (Input.GetKeyDown(KeyCode.U))
            {
                transform.rotation = startRotation;
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                transform.rotation = savedRotation;
            }
        }

        private void Move()
        {
            if (!canMoveCamera || MapController.instance.isMoving || MapController.instance.isScaling)
            {
                return;
            }

            if (Input.GetKey(KeyCode.LeftShift))
            {
                movementSpeed = fastSpeed;
            }
            else
            {
                movementSpeed = normalSpeed;
            }

            //limit pan to map bounds
            Vector3 pos = transform.position;
            // The current position is clamped before any input is read. This pulls the camera back
            // inside the bounds even when nothing is pressed, for example after
            // setMaxZoomAndMoveLimit shrinks movingLimit.
            pos.x = Mathf.Clamp(pos.x, -movingLimit.x, movingLimit.x);
            pos.z = Mathf.Clamp(pos.z, -movingLimit.y, movingLimit.y);
            transform.position = pos;

            //Move with mouse
            if (Input.GetMouseButtonDown(0))
            {
                // The drag anchor is where the cursor ray meets a horizontal plane at the
                // background's height. If the ray never meets the plane, the anchor keeps its
                // previous value.
                Plane plane = new Plane(Vector3.up, backgroundScene.transform.position);
                Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
                float entry;

                if (plane.Raycast(ray, out entry))
                {
                    dragStartPosition = ray.GetPoint(entry);
                }
            }

            if (Input.GetMouseButton(0))
            {
                Plane plane = new Plane(Vector3.up, backgroundScene.transform.position);
                Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
                float entry;

                if (plane.Raycast(ray, out entry))
                {
                    dragCurrentPosition = ray.GetPoint(entry);

                    // Shifts the camera by the offset from anchor to cursor hit, so the ground
                    // point grabbed stays under the cursor. For example, an anchor at x = 10 and a
                    // hit at x = 12 move the camera x by -2.
                    newPosition = transform.position + dragStartPosition - dragCurrentPosition;

                    //Limit pan to map bounds
                    newPosition.x = Mathf.Clamp(newPosition.x, -movingLimit.x, movingLimit.x);
                    newPosition.z = Mathf.Clamp(newPosition.z, -movingLimit.y, movingLimit.y);

                    // With movementSpeed 50 the lerp factor is 5000 * deltaTime, which exceeds 1
                    // for any frame longer than 0.2 ms. Lerp clamps it, so in practice the camera
                    // jumps straight to newPosition.
                    transform.position = Vector3.Lerp(transform.position, newPosition, movementSpeed * 100 * Time.deltaTime);                    
                }

                _mouseDownTime += Time.deltaTime;
                if (_mouseDownTime > 1f) 
                {
                    isPanning = true;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                isPanning = false;
                _mouseDownTime = 0;
            }
        }

        private void Zoom()
        {
            // Zoom pauses while the map is rotating or Left Control is held.
            if (MapController.instance.isRotating || Input.GetKey(KeyCode.LeftControl))
            {
                return;
            }

            // Once the camera has climbed to the reset height, zooming out stays blocked until a
            // zoom-in or a new map setup sets mustReset again.
            if (transform.position.y >= resetValue.y && mustReset)
            {
                mustReset = false;
            }

            Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            Physics.Raycast(ray, maxZoom);
            Physics.Raycast(ray, out hit);

            // A point 5 units along the cursor ray. Zoom moves the camera toward it, and its Y is
            // tested against minZoom and maxZoom.
            Vector3 pointAfterZoom = ray.GetPoint(5f);

            if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            {
                if (pointAfterZoom.y < maxZoom && mustReset) //Unzoom
                {
                    // The scroll axis is negative here, so MoveTowards gets a negative step and
                    // pushes the camera back along the ray. For example, scroll -0.1, zoomSpeed 20
                    // and deltaTime 0.02 give a step of -4 units.
                    transform.position = Vector3.MoveTowards(currentCamera.transform.position, pointAfterZoom, Input.GetAxis("Mouse ScrollWheel") * zoomSpeed * 100 * Time.deltaTime);
                    mustReset = true;
                }
            }

            // Zooming in needs the cursor ray to hit a collider; zooming out does not.
            if (hit.collider != null)
            {
                pointAfterZoom = ray.GetPoint(5f);

                if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    if (pointAfterZoom.y > minZoom) //Zoom
                    {
                        // A positive step moves the camera toward the point, by at most the 5
                        // units to it.
                        transform.position = Vector3.MoveTowards(currentCamera.transform.position, pointAfterZoom, Input.GetAxis("Mouse ScrollWheel") * zoomSpeed * 100 * Time.deltaTime);
                        mustReset = true;
                    }
                }
            }
        }
    }
}
