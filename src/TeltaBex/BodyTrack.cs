/*
 * Each frame, places this object relative to the tracked face: 40 units below it and 20 units
 * behind it in local space. Its local angles come from the face's rotation components, with y
 * multiplied by 25.
 */
using UnityEngine;

namespace TeltaBex
{
    public class BodyTrack : MonoBehaviour
    {
        public Transform face;

        // Update is called once per frame
        void Update()
        {
            Vector3 facePos =  face.transform.localPosition;
            transform.localPosition    =  new Vector3(facePos.x, facePos.y -40f, facePos.z - 20f);
            transform.localEulerAngles =  new Vector3(face.localRotation.x, face.localRotation.y * 25f, face.localRotation.z);
        }
    }
}
