using Byn.Awrtc;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Sits on the main camera and is the conference call's video source: the video device
    /// DEVICE_NAME, at the size the camera renders (its target texture, else the screen), one frame
    /// every 1/frameRate seconds. The frames are handed over blank; the picture is not read back.
    /// The device goes away while the component is disabled, so the call then sends no video.
    /// SwitchCameraController destroys and re-adds this component after a resize; the new one
    /// takes the device over at the new size.
    /// </summary>
    public class ConferenceVirtualCamera : MonoBehaviour
    {
        public const string DEVICE_NAME = "ConferenceVirtualCamera";

        public int frameRate = 30;

        // The component that feeds the device. A destroyed one may disable after its replacement
        // was added, and must not remove the device then.
        static ConferenceVirtualCamera _feeding;

        Camera _camera;
        byte[] _frame;
        int _width;
        int _height;
        float _nextFrameTime;

        void OnEnable()
        {
            _camera = GetComponent<Camera>();
            _feeding = this;
            _width = 0;
            _height = 0;
            _nextFrameTime = 0;
        }

        void OnDisable()
        {
            if (_feeding != this) return;

            _feeding = null;
            VideoInput.RemoveDevice(DEVICE_NAME);
        }

        void Update()
        {
            if (_feeding != this || Time.unscaledTime < _nextFrameTime) return;
            _nextFrameTime = Time.unscaledTime + 1f / Mathf.Max(1, frameRate);

            int width = _camera.pixelWidth;
            int height = _camera.pixelHeight;
            if (width <= 0 || height <= 0) return;

            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;
                _frame = new byte[_width * _height * 4];
                VideoInput.AddDevice(DEVICE_NAME, _width, _height, frameRate);
            }

            VideoInput.UpdateFrame(DEVICE_NAME, _frame, _width, _height);
        }
    }
}
