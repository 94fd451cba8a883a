/*
 * Lets a map object be resized through four corner handles laid on its box collider.
 * repositionScaler must be called first: it binds the target, places the handles on the collider
 * bounds and sizes them, records the collider's unscaled size and centre, and draws the four
 * outline lines. Scale then turns the handles' current spread into a clamped scale for the target,
 * recentres the target between two opposite corners and redraws the lines.
 */
using UnityEngine;
using TeltaBex;

namespace ScaleTool
{
    public class CornerController : MonoBehaviour
    {

        public MapController mapController;
        public GameObject ScaleContainer;

        [Header("Corners")]
        public Corner topRightCorner;
        public Corner bottomRightCorner;
        public Corner bottomLeftCorner;
        public Corner topLeftCorner;

        [Header("Lines")]
        public LineRenderer top;
        public LineRenderer right;
        public LineRenderer down;
        public LineRenderer left;

        [Header("Scale Ratio")]
        public bool KeepAspectRatio;
        public float MinScale;
        public float MaxScale;

        /// <summary>
        /// Collider size in the target's own units, captured in repositionScaler; Scale divides the
        /// handles' spread by it to get scale factors.
        /// </summary>
        [HideInInspector] public Vector2 originalTargetSize;
        [HideInInspector] public Vector3 localColliderOffset;

        /// <summary>
        /// Assigned in Awake, so if several instances exist the last one to wake is kept.
        /// </summary>
        public static CornerController instance;
        BoxCollider boxCollider;
        public GameObject target;

        /// <summary>
        /// Collider bounds in the target's local XY plane; the collider's z extent is dropped by
        /// the Vector2 conversion.
        /// </summary>
        [SerializeField] Vector2 min, max;

        void Awake()
        {
            instance = this;
        }

        public void repositionScaler(GameObject targetObject)
        {
            target = targetObject;
            boxCollider = target.GetComponent<BoxCollider>();

            // Set corners and scale relative to target
            min = boxCollider.center - boxCollider.size * 0.5f;
            max = boxCollider.center + boxCollider.size * 0.5f;
            PositionCorners();
            if(target.GetComponent<MapCreatureToken>() != null){
                scaleCorners(target.GetComponent<MapCreatureToken>().is3DCreature);
            }
            else{
                scaleCorners(false);
            }
            localColliderOffset = new Vector3(boxCollider.center.x, boxCollider.center.y, 0);
            originalTargetSize = boxCollider.size;

            //  Draw lines between corners
            top.SetPosition(0, topLeftCorner.transform.position);
            top.SetPosition(1, topRightCorner.transform.position);

            right.SetPosition(0, topRightCorner.transform.position);
            right.SetPosition(1, bottomRightCorner.transform.position);

            down.SetPosition(0, bottomRightCorner.transform.position);
            down.SetPosition(1, bottomLeftCorner.transform.position);


            left.SetPosition(0, bottomLeftCorner.transform.position);
            left.SetPosition(1, topLeftCorner.transform.position);
        }


        /// <summary>
        /// Handles are placed in the collider's local XY plane at z 0 and converted to world space,
        /// so they follow the target's position, rotation and scale; both "top" handles share max.x
        /// and both "right" handles share min.y.
        /// </summary>
        public void PositionCorners()
        {
            // Set positions
            topRightCorner.transform.position = boxCollider.transform.TransformPoint(new Vector3(max.x, min.y, 0));
            bottomRightCorner.transform.position = boxCollider.transform.TransformPoint(new Vector3(min.x, min.y, 0));
            bottomLeftCorner.transform.position = boxCollider.transform.TransformPoint(new Vector3(min.x, max.y, 0));
            topLeftCorner.transform.position = boxCollider.transform.TransformPoint(new Vector3(max.x, max.y, 0));
        }

        public void Scale()
        {
            mapController.isScaling = true;
            // Get total width and height
            float height = topLeftCorner.transform.localPosition.y - topRightCorner.transform.localPosition.y;
            // Spread is read from the handles' local positions: topLeft to bottomLeft along x, and
            // topLeft to topRight along y.
            float width = topLeftCorner.transform.localPosition.x - bottomLeftCorner.transform.localPosition.x;

            // Calculate uniform scale or use independent scale based on property KeepAspectRatio
            Vector3 diff;
            if (KeepAspectRatio)
            {
                // Uniform mode takes the larger ratio: with original size (2, 1), width 4 and
                // height 3, the ratios are 2 and 3, so both axes get 3.
                if (width / originalTargetSize.x > height / originalTargetSize.y)
                    diff = new Vector3(width / originalTargetSize.x, width / originalTargetSize.x, target.transform.localScale.z);
                else
                    diff = new Vector3(height / originalTargetSize.y, height / originalTargetSize.y, target.transform.localScale.z);

                // Handles are placed back on the collider bounds with the target transform as it
                // is before the new scale is assigned below.
                PositionCorners();
                if(target.GetComponent<MapCreatureToken>() != null){
                    scaleCorners(target.GetComponent<MapCreatureToken>().is3DCreature);
                }
                else{
                    scaleCorners(false);
                }
            }
            else
            {
                diff = new Vector3(width / originalTargetSize.x, height / originalTargetSize.y, target.transform.localScale.z);
            }

            // Limit scale between Min, Max
            diff.x = Mathf.Clamp(diff.x, MinScale, MaxScale);
            diff.y = Mathf.Clamp(diff.y, MinScale, MaxScale);
            // z copies the clamped x, so depth follows width; with MinScale 0.5 and MaxScale 4, a
            // ratio of 5 gives 4 on x and z.
            diff.z = diff.x;

            // Assign scale to target 
            target.transform.localScale = diff;

            // Update target position considering box collider center
            Vector3 offset = target.transform.localToWorldMatrix * localColliderOffset;
            // The Vector3 becomes a Vector4 with w 0, so the matrix applies only rotation and
            // scale to the collider centre; subtracting it puts that centre midway between topLeft
            // and bottomRight on x and z, while y is kept.
            Vector3 pos = new Vector3((topLeftCorner.transform.position.x + bottomRightCorner.transform.position.x) / 2 - offset.x, target.transform.position.y, (topLeftCorner.transform.position.z + bottomRightCorner.transform.position.z) / 2 - offset.z);
            target.transform.position = pos;

            // L I N E  S
            updateLines();
        }

       

        /// <summary>
        /// Handle size follows the target's x scale: a target at scale 3 gets handles of 1 if it is
        /// a 3D creature, and 2 otherwise.
        /// </summary>
        void scaleCorners(bool is3DCreature){
            float scale;
            if(is3DCreature == true){
                scale = this.target.transform.localScale.x/3;
            }
            else{
                scale = this.target.transform.localScale.x/1.5f;
            }
            
            Vector3 scaleVec = new Vector3(scale, scale, scale);
            this.topRightCorner.transform.localScale = scaleVec;
            this.bottomRightCorner.transform.localScale = scaleVec;
            this.topLeftCorner.transform.localScale = scaleVec;
            this.bottomLeftCorner.transform.localScale = scaleVec;
          
            
        }

        /// <summary>
        /// LineRenderer keeps copies of the positions, so this must run again after any handle
        /// moves.
        /// </summary>
        public void updateLines(){
            //  Draw lines between corners
            top.SetPosition(0, topLeftCorner.transform.position);
            top.SetPosition(1, topRightCorner.transform.position);

            right.SetPosition(0, topRightCorner.transform.position);
            right.SetPosition(1, bottomRightCorner.transform.position);

            down.SetPosition(0, bottomRightCorner.transform.position);
            down.SetPosition(1, bottomLeftCorner.transform.position);


            left.SetPosition(0, bottomLeftCorner.transform.position);
            left.SetPosition(1, topLeftCorner.transform.position);
        }

        public void ToggleScaleTool(){
            if(this.ScaleContainer.gameObject.activeSelf){
                this.ScaleContainer.SetActive(false);
            }
            else{
                this.ScaleContainer.SetActive(true);
            }
        }
        

    }
}
