/*
 * Streams each rendered camera frame to a virtual capture device through a native plugin.
 * initUnityCapture applies the vsync, frame rate and run-in-background settings, waits for the end
 * of the frame, and then creates an Interface that owns the native capture instance. Once that
 * Interface exists and the IS_THIRD_PARTY_STREAMING flag is on, OnRenderImage copies the frame to
 * the screen, sends the source texture and logs any warning or error result. The instance is
 * released by Close on destroy or quit, or by the Interface finalizer.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;


[RequireComponent(typeof(Camera))]
public class UnityCapture : MonoBehaviour
{
    /// <summary>
    /// Passed to Interface; when it is not null, SendTexture2D shows the copied frame on this
    /// renderer's material.
    /// </summary>
    public MeshRenderer testMeshRenderer;

    /// <summary>
    /// The zero-based index is cast to int and given to the native plugin to choose which capture
    /// device to create.
    /// </summary>
    public enum ECaptureDevice
    {
        CaptureDevice1 = 0,
        CaptureDevice2,
        CaptureDevice3,
        CaptureDevice4,
        CaptureDevice5,
        CaptureDevice6,
        CaptureDevice7,
        CaptureDevice8,
        CaptureDevice9,
        CaptureDevice10,
    };


    public enum EResizeMode
    {
        Disabled = 0,
        LinearResize,
    };

    public enum EMirrorMode
    {
        Disabled = 0,
        MirrorHorizontally,
    };

    /// <summary>
    /// The native send call returns these values, so the numbers must match it. SendTexture also
    /// returns ERROR_INVALIDCAPTUREINSTANCEPTR itself when there is no instance.
    /// </summary>
    public enum ECaptureSendResult
    {
        SUCCESS = 0,
        WARNING_FRAMESKIP,
        WARNING_CAPTUREINACTIVE,
        ERROR_UNSUPPORTEDGRAPHICSDEVICE = 100, // Unsupported graphics device (only D3D11 supported)
        ERROR_PARAMETER,                       // Input parameter error
        ERROR_TOOLARGERESOLUTION,              // Render resolution is too large to send to capture device
        ERROR_TEXTUREFORMAT,                   // Render texture format is unsupported (only basic non-HDR (ARGB32) and HDR (FP16/ARGB Half) formats are supported) 
        ERROR_READTEXTURE,                     // Error while reading texture image data
        ERROR_INVALIDCAPTUREINSTANCEPTR = 200, // Capture instance pointer is 0, most likely initialization of capture failed
    };

    public delegate void Callback(string message);

    [SerializeField, Tooltip("Capture device index")]
    public ECaptureDevice CaptureDevice = ECaptureDevice.CaptureDevice1;

    [SerializeField, Tooltip("How many milliseconds to wait for a new frame until sending is considered to be stopped")]
    public int Timeout = 1000;

    [SerializeField, Tooltip("Scale image if Unity and capture resolution don't match (can introduce frame dropping, not recommended)")]
    public EResizeMode ResizeMode = EResizeMode.Disabled;

    [SerializeField, Tooltip("Mirror captured output image")]
    public EMirrorMode MirrorMode = EMirrorMode.Disabled;

    [SerializeField]
    [Tooltip("Set the desired render target frame rate")]
    public int TargetFrameRate = 24;

    [SerializeField]
    [Tooltip("Introduce a frame of latency in favor of frame rate")]
    public bool DoubleBuffering = false;

    [SerializeField]
    [Tooltip("Check to enable VSync during capturing")]
    public bool EnableVSync = true;

    [SerializeField]
    [Tooltip("Check to disable output of warnings")]
    public bool HideWarnings = false;


    /// <summary>
    /// Null until the initialization coroutine finishes; OnRenderImage and the cleanup methods
    /// check for null.
    /// </summary>
    private Interface CaptureInterface;

    void Awake()
    {
    }

    void Start()
    {
    }

    /// <summary>
    /// The capture interface is made at the end of the frame; OnRenderImage sends nothing until then.
    /// </summary>
    public void initUnityCapture()
    {
        StartCoroutine(initingUnityCapture());
    }

    IEnumerator initingUnityCapture()
    {
        // vSyncCount 1 syncs to every screen refresh, and 0 turns vsync off so that
        // Application.targetFrameRate paces rendering.
        QualitySettings.vSyncCount = this.EnableVSync ? 1 : 0;
        Application.targetFrameRate = this.TargetFrameRate;

        if (!Application.runInBackground)
        {
            Debug.LogWarning("Application.runInBackground switched to enabled for capture streaming");
            // Rendering must go on when the window loses focus, or no frames reach the device.
            Application.runInBackground = true;
        }

        yield return new WaitForEndOfFrame();

        CaptureInterface = new Interface(CaptureDevice, testMeshRenderer);
    }

    void OnDestroy()
    {
        // OnDestroy and OnApplicationQuit may both run. Close zeroes the pointer, so the second
        // call deletes nothing.
        if (CaptureInterface != null)
            CaptureInterface.Close();
    }

    void OnApplicationQuit()
    {
        if (CaptureInterface != null)
            CaptureInterface.Close();
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Blit comes before sending so the displayed frame never depends on the capture result.
        // Pass through image unchanged
        Graphics.Blit(source, destination);
        // Frames are still shown when streaming is off or before initialization; only the send is
        // skipped.
        if (!TeltaBex.DndConfig.IS_THIRD_PARTY_STREAMING || CaptureInterface == null)
            return;

        // Send image to capture device
        switch (CaptureInterface.SendTexture(
            source, Timeout, DoubleBuffering, ResizeMode, MirrorMode))
        {
            // Frame skips and an inactive device are warnings that HideWarnings can silence. Every
            // error code below is always logged.
            case ECaptureSendResult.WARNING_FRAMESKIP:
                if (!HideWarnings)
                    Debug.LogWarning("[UnityCapture] Capture device did skip a frame read, capture frame rate will not match render frame rate.");
                break;
            case ECaptureSendResult.WARNING_CAPTUREINACTIVE:
                if (!HideWarnings)
                    Debug.LogWarning("[UnityCapture] Capture device is inactive");
                break;
            case ECaptureSendResult.ERROR_UNSUPPORTEDGRAPHICSDEVICE:
                Debug.LogError("[UnityCapture] Unsupported graphics device (only D3D11 supported)");
                break;
            case ECaptureSendResult.ERROR_PARAMETER:
                Debug.LogError("[UnityCapture] Input parameter error");
                break;
            case ECaptureSendResult.ERROR_TOOLARGERESOLUTION:
                Debug.LogError("[UnityCapture] Render resolution is too large to send to capture device");
                break;
            case ECaptureSendResult.ERROR_TEXTUREFORMAT:
                Debug.LogError("[UnityCapture] Render texture format is unsupported (only basic non-HDR (ARGB32) and HDR (FP16/ARGB Half) formats are supported)");
                break;
            case ECaptureSendResult.ERROR_READTEXTURE:
                Debug.LogError("[UnityCapture] Error while reading texture image data");
                break;
            case ECaptureSendResult.ERROR_INVALIDCAPTUREINSTANCEPTR:
                Debug.LogError("[UnityCapture] Invalid Capture Instance Pointer");
                break;
            // SUCCESS and any value not listed pass without logging.
            default:
                break;
        }
    }


    /// <summary>
    /// Owns one native capture instance handle, which the constructor creates and Close clears. The
    /// send methods pass textures to it.
    /// </summary>
    public class Interface
    {
        private IntPtr CaptureInstance;

        /// <summary>
        /// Entry points of the native plugin. The pointer from CaptureCreateInstance is passed to
        /// the other two calls and is freed once through CaptureDeleteInstance.
        /// </summary>
        [DllImport("UnityCapturePlugin")]
        static extern IntPtr CaptureCreateInstance(int CapNum);

        [DllImport("UnityCapturePlugin")]
        static extern void CaptureDeleteInstance(IntPtr instance);

        [DllImport("UnityCapturePlugin")]
        static extern ECaptureSendResult CaptureSendTexture(
            IntPtr instance, IntPtr nativetexture, int Timeout,
            bool UseDoubleBuffering, EResizeMode ResizeMode, EMirrorMode MirrorMode,
            bool IsLinearColorSpace);

        private MeshRenderer _testMeshRenderer;
        /// <summary>
        /// A CPU-readable copy target for SendTexture2D. It is created on first use, sized from
        /// that first render texture, and reused afterwards.
        /// </summary>
        private Texture2D _texture2D;
        private IntPtr _texture2DPointer;
        private ECaptureSendResult _result;

        private int _Timeout;
        private bool _DoubleBuffering;
        private EResizeMode _ResizeMode;
        private EMirrorMode _MirrorMode;

        public Interface(ECaptureDevice CaptureDevice, MeshRenderer testMeshRenderer)
        {
            // If this handle is zero, SendTexture returns ERROR_INVALIDCAPTUREINSTANCEPTR without
            // calling the plugin.
            CaptureInstance = CaptureCreateInstance((int)CaptureDevice);

            this._testMeshRenderer = testMeshRenderer;
        }

        /// <summary>
        /// Releases the native instance if Close was never called; after Close, the zero pointer
        /// makes this do nothing.
        /// </summary>
        ~Interface()
        {
            Close();
        }

        public void Close()
        {
            if (CaptureInstance != System.IntPtr.Zero)
            {
                CaptureDeleteInstance(CaptureInstance);
            }
            CaptureInstance = System.IntPtr.Zero;
        }


        public ECaptureSendResult SendTexture(
            Texture Source,
            int Timeout = 1000,
            bool DoubleBuffering = false,
            EResizeMode ResizeMode = EResizeMode.Disabled,
            EMirrorMode MirrorMode = EMirrorMode.Disabled)
        {
            if (CaptureInstance == System.IntPtr.Zero)
            {
                return ECaptureSendResult.ERROR_INVALIDCAPTUREINSTANCEPTR;
            }

            // Hands the GPU texture's native pointer straight to the plugin with no CPU copy, and
            // reports whether the project renders in linear color space.
            _result = CaptureSendTexture(
                CaptureInstance,
                Source.GetNativeTexturePtr(),
                Timeout,
                DoubleBuffering,
                ResizeMode,
                MirrorMode,
                QualitySettings.activeColorSpace == ColorSpace.Linear
                ) ;

            return _result;
        }

        public ECaptureSendResult SendTexture2D(
            RenderTexture renderTexture,
            int Timeout = 1000,
            bool DoubleBuffering = false,
            EResizeMode ResizeMode = EResizeMode.Disabled,
            EMirrorMode MirrorMode = EMirrorMode.Disabled)
        {
            // Only the first call allocates, so the copy keeps the first render texture's
            // dimensions.
            if (_texture2D == null)
            {
                _texture2D = new Texture2D(renderTexture.width, renderTexture.height,
                    TextureFormat.ARGB32, false);
                _texture2DPointer = _texture2D.GetNativeTexturePtr();
            }

            // ReadPixels reads from RenderTexture.active, so the source is made active for the
            // copy. The previous active target is then restored so other rendering is unaffected.
            RenderTexture currentActiveRT = RenderTexture.active;
            RenderTexture.active = renderTexture;
            _texture2D.ReadPixels(new Rect(0, 0,
                renderTexture.width, renderTexture.height), 0, 0);
            // Apply uploads the CPU-side pixels to the GPU, so the native pointer passed below
            // sees the new frame.
            _texture2D.Apply();
            RenderTexture.active = currentActiveRT;

            if (_testMeshRenderer != null)
            {
                _testMeshRenderer.material.mainTexture = _texture2D;
            }

            _result = CaptureSendTexture(
                   CaptureInstance,
                   _texture2D.GetNativeTexturePtr(),
                   Timeout,
                   DoubleBuffering,
                   ResizeMode,
                   MirrorMode,
                   QualitySettings.activeColorSpace == ColorSpace.Linear
                   );

            return _result;
        }

        public ECaptureSendResult SendTexture2DAsync(
            RenderTexture renderTexture,
            int Timeout = 1000,
            bool DoubleBuffering = false,
            EResizeMode ResizeMode = EResizeMode.Disabled,
            EMirrorMode MirrorMode = EMirrorMode.Disabled)
        {
            _Timeout = Timeout;
            _DoubleBuffering = DoubleBuffering;
            _ResizeMode = ResizeMode;
            _MirrorMode = MirrorMode;

            // The readback runs asynchronously, so SUCCESS is returned before any result is known,
            // and OnCompleteReadback is called later.
            AsyncGPUReadback.Request(renderTexture, 0, TextureFormat.RGBA32, OnCompleteReadback);
            RenderTexture.ReleaseTemporary(renderTexture);
            Debug.Log("[UnityCapture] SendTexture2DAsync");
            return ECaptureSendResult.SUCCESS;
        }
        private void OnCompleteReadback(AsyncGPUReadbackRequest request)
        {
            // The streaming flag is checked again on completion, because it may have changed while
            // the readback was pending.
            if (!TeltaBex.DndConfig.IS_THIRD_PARTY_STREAMING)
                return;

            if (request.hasError)
            {
                return;
            }

            // The texture is sized from the screen, so LoadRawTextureData needs data matching a
            // Screen.width by Screen.height RGBA32 image.
            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);

            tex.LoadRawTextureData(request.GetData<uint>(0));
            tex.Apply();
        }


        private void OnUnityCallback(string message)
        {
            Debug.Log("[UnityCapture] OnUnityCallback message: " + message);
        }
    }


}
