// Stand-in for the Banuba face-tracking SDK's scene components (BanubaSDKManager, CameraDevice, CameraController,
// FaceController, SurfaceController, ColoredBackground): they keep their settings, draw nothing and track no face.
using System;
using UnityEngine;

namespace BNB
{
    public class BanubaSDKManager : MonoBehaviour
    {
        static BanubaSDKManager current;

        // The scene's manager; one is made when the scene has none, as the SDK's prefab would bring it.
        public static BanubaSDKManager instance
        {
            get
            {
                if (current == null) current = FindObjectOfType<BanubaSDKManager>();
                if (current == null) current = new GameObject("BanubaSDKManager").AddComponent<BanubaSDKManager>();
                return current;
            }
        }

        public IntPtr recognizer { get; } = new IntPtr(1);

        // Raised for each recognized camera frame; the stand-in has no camera frames, so it is never raised.
        public event Action<FrameData> onRecognitionResult;

        void Awake() => current = this;
    }

    // The webcam the face tracker reads. switchToCamera opens the named webcam and remembers it in the
    // PlayerPrefs key "SavedCamera".
    public class CameraDevice : MonoBehaviour
    {
        public WebCamTexture webCamTexture { get; private set; }

        public void switchToCamera(string name)
        {
            if (webCamTexture != null) webCamTexture.Stop();
            webCamTexture = new WebCamTexture(name ?? "");
            webCamTexture.Play();
            PlayerPrefs.SetString("SavedCamera", name ?? "");
            PlayerPrefs.Save();
        }
    }

    public class CameraController : MonoBehaviour
    {
    }

    public class FaceController : MonoBehaviour
    {
        public int faceIndex;
    }

    public class SurfaceController : MonoBehaviour
    {
    }

    public class ColoredBackground : MonoBehaviour
    {
        public void pauseBackgroundSegmentation() { }
    }
}
