/*
 * Drives a race-specific head model from the facial action units reported by the Banuba SDK
 * recognizer. Start adds the action-units feature to the shared recognizer, takes faceIndex from
 * the parent FaceController and subscribes onRecognitionResult. That handler acts on a frame only
 * when it has action units and a face rectangle at this index. Face 0 then goes through
 * UpdateFaceModel, while a found face at any other index deactivates this object.
 * setRaceFaceTracking picks the dragonborn, dwarf or orc branch and, for dragonborn and orc, the
 * head renderer whose blend shapes are set.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using BNB;

namespace TeltaBex {
    public class FaceMaskActionUnits : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, so it refers to whichever instance started last.
        /// </summary>
        public static FaceMaskActionUnits instance;
        /// <summary>
        /// mouthSensitivity multiplies dragonborn head shape 2, the dragonborn teeth shape and orc
        /// shape 10. divideSensitivity multiplies only the orc weights that include it.
        /// </summary>
        public float mouthSensitivity, divideSensitivity;
        public bool isDragonborn, isDwarf, isOrc;
        [Space(10)]
        public float ratio = -0.015f;
        public SkinnedMeshRenderer dragonbornSkinMeshRenderer, dragonbornTeethSkinMeshRenderer, orcSkinMeshRenderer;
        public Transform bottomOrcTeeth;
        [Header("Dwarf")]
        public Transform bottomDwarfBeard, dwarfEyebrows, dwarfMustache;
        public float mustacheRatio, eyebrowRatio;
        private int faceIndex;
        /// <summary>
        /// A buffer of 51 values that is reused and refilled from native memory on every tracked
        /// frame.
        /// </summary>
        private float[] actionunits;
        /// <summary>
        /// Stays unset for dwarves, because the dwarf branch moves Transforms instead of setting
        /// blend shapes.
        /// </summary>
        private SkinnedMeshRenderer headSkinnedMeshRenderer;

        private void Start()
        {
            instance = this;
            // Insert action units tracker plugin to recognizer
            BanubaSDKBridge.bnb_recognizer_features_id_t featureIDs = BanubaSDKBridge.bnb_recognizer_get_features_id();
            System.IntPtr error = System.IntPtr.Zero;
            // Adds action-unit tracking to the recognizer held by BanubaSDKManager.instance, which
            // must already exist when Start runs.
            BanubaSDKBridge.bnb_recognizer_insert_feature(BanubaSDKManager.instance.recognizer, featureIDs.action_units, out error);
            BNB.Utils.CheckError(error);

            actionunits = new float[51];
            FaceController fc = gameObject.GetComponentInParent<FaceController>();
            faceIndex = fc.faceIndex;
            BanubaSDKManager.instance.onRecognitionResult += onRecognitionResult;
        }

        private void onRecognitionResult(FrameData frameData)
        {
            System.IntPtr error = System.IntPtr.Zero;

            // Each native call reports problems through the out error pointer, which is passed to
            // BNB.Utils.CheckError before the result is used.
            bool hasActionUnits = BanubaSDKBridge.bnb_frame_data_has_action_units(frameData, out error);
            BNB.Utils.CheckError(error);
            if (hasActionUnits)
            {
                BanubaSDKBridge.bnb_face_data_t faceData = BanubaSDKBridge.bnb_frame_data_get_face(frameData, faceIndex, out error);
                BNB.Utils.CheckError(error);

                // hasFaceRectangle is a native integer flag, and a nonzero value means a face was
                // found at faceIndex.
                if (faceData.rectangle.hasFaceRectangle != 0)
                {
                    // Only face 0 drives the model; an object bound to any other index is
                    // deactivated once its face is found.
                    if (faceIndex == 0)
                    {
                        UpdateFaceModel(frameData);
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        public void setRaceFaceTracking(string raceIn){
            // All three flags are cleared first, so at most one branch in UpdateFaceModel can run.
            // Matching is exact and case-sensitive, and an unknown race clears every flag and
            // leaves headSkinnedMeshRenderer as it was.
            isDragonborn = false;
            isDwarf = false;
            isOrc = false;

            if(raceIn == "dragonborn"){
                isDragonborn = true;
                headSkinnedMeshRenderer = dragonbornSkinMeshRenderer;
                return;
            }
            if(raceIn == "dwarf"){
                isDwarf = true;
                return;
            }
            if(raceIn == "orc"){
                isOrc = true;
                headSkinnedMeshRenderer = orcSkinMeshRenderer;
                return;
            }
        }

        private void UpdateFaceModel(FrameData frameData)
        {
            // Skips the frame until a head renderer has been chosen, except for dwarves, which
            // need none.
            if (headSkinnedMeshRenderer == null && !isDwarf) return;
            System.IntPtr error = System.IntPtr.Zero;
            BanubaSDKBridge.bnb_action_units_t au = BanubaSDKBridge.bnb_frame_data_get_action_units(frameData, faceIndex, out error);
            BNB.Utils.CheckError(error);

            // Copies exactly 51 floats from the native units pointer, so the native array must
            // hold at least that many.
            Marshal.Copy(au.units, actionunits, 0, actionunits.Length);

            if(isDragonborn){
                // Each weight is the action unit times 100, so a unit of 0.3 sets weight 30. The
                // shape indices refer to the assigned mesh, and the pairing of each shape with its
                // unit is fixed here.
                headSkinnedMeshRenderer.SetBlendShapeWeight(1, actionunits[10]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(2, actionunits[11] * 100 * mouthSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(3, actionunits[8]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(4, actionunits[6]  * 100);//up
                headSkinnedMeshRenderer.SetBlendShapeWeight(5, actionunits[12]  * 100);//down
                headSkinnedMeshRenderer.SetBlendShapeWeight(6, actionunits[7]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(7, actionunits[3]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(8, actionunits[4]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(9, actionunits[2]  * 100);//down
                headSkinnedMeshRenderer.SetBlendShapeWeight(10, actionunits[0]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(11, actionunits[1]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(12, actionunits[13]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(13, actionunits[16]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(14, actionunits[15]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(15, actionunits[14]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(16, actionunits[17]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(17, actionunits[18]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(18, actionunits[24]  * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(19, actionunits[21]  * 100);


                //Teeth
                float teethY = actionunits[11];
                // Uses the same unit and multiplier as head shape 2, so the teeth shape and that
                // head shape always get equal weights.
                dragonbornTeethSkinMeshRenderer.SetBlendShapeWeight(0, teethY * 100 * mouthSensitivity);
            }else if(isDwarf){
                // Positions are rebuilt from fixed bases every frame, so offsets never build up.
                // With unit 11 at 0.5 and ratio -0.015, the beard's y is 1.447018 - 0.0075 =
                // 1.439518, and x and z stay fixed.
                bottomDwarfBeard.transform.localPosition = new Vector3(0, 1.447018f + actionunits[11] * ratio, 0.1578926f);
                // With a positive eyebrowRatio, a larger unit 4 lowers the eyebrows below their
                // 0.005 rest height. The mustache moves by -mustacheRatio for each unit of 11,
                // starting from 0.
                dwarfEyebrows.transform.localPosition = new Vector3(0, actionunits[4] * -eyebrowRatio + 0.005f, 0);
                dwarfMustache.transform.localPosition = new Vector3(0, actionunits[11] * -mustacheRatio, 0);
            }else if(isOrc){
                // Follows the beard's scheme: unit 11 at 0.5 with ratio -0.015 gives y = -0.0075 -
                // 0.05517807 = -0.06267807.
                bottomOrcTeeth.transform.localPosition = new Vector3(0, actionunits[11] * ratio - 0.05517807f, 0.033f);
                // All 40 orc shapes are rewritten on every tracked frame, so any weight set
                // elsewhere is overwritten.
                headSkinnedMeshRenderer.SetBlendShapeWeight(0, actionunits[1] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(1, actionunits[2] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(2, actionunits[8] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(3, actionunits[9] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(4, actionunits[35] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(5, actionunits[4] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(6, actionunits[31] * 100);

                headSkinnedMeshRenderer.SetBlendShapeWeight(7, actionunits[34] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(8, actionunits[33] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(9, actionunits[36] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(10, actionunits[11] * 100 * mouthSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(11, actionunits[12] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(12, actionunits[13] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(13, actionunits[14] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(14, actionunits[42] * 100 * divideSensitivity);

                headSkinnedMeshRenderer.SetBlendShapeWeight(15, actionunits[32] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(16, actionunits[29] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(17, actionunits[30] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(18, actionunits[40] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(19, actionunits[39] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(20, actionunits[41] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(21, actionunits[27] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(22, actionunits[28] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(23, actionunits[23] * 100);

                headSkinnedMeshRenderer.SetBlendShapeWeight(24, actionunits[22] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(25, actionunits[16] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(26, actionunits[15] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(27, actionunits[18] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(28, actionunits[17] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(29, actionunits[25] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(30, actionunits[26] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(31, actionunits[21] * 100);

                headSkinnedMeshRenderer.SetBlendShapeWeight(32, actionunits[21] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(33, actionunits[10] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(34, actionunits[5] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(35, actionunits[3] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(36, actionunits[7] * 100);
                headSkinnedMeshRenderer.SetBlendShapeWeight(37, actionunits[38] * 100 * divideSensitivity);
                headSkinnedMeshRenderer.SetBlendShapeWeight(38, actionunits[37] * 100 * divideSensitivity);

                headSkinnedMeshRenderer.SetBlendShapeWeight(39, actionunits[0] * 100);
            }
        }
    }
}
