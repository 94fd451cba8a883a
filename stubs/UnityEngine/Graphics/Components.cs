// Stand-in for the engine's rendering, camera, light, animation and webcam components: plain, they keep the
// values they are given and draw nothing; a camera maps screen points to the world with its projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] materialsValue = { new Material((Shader)null) };

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Reads and replaces the shared first material, so a change through it reaches every other
        /// holder of that Material. Unity makes a copy for this renderer when material is read.
        /// </summary>
        public Material material { get => materialsValue.Length > 0 ? materialsValue[0] : null; set => materialsValue = new[] { value }; }
        public Material[] materials { get => materialsValue; set => materialsValue = value ?? new Material[0]; }
        /// <summary>
        /// A box centred on the transform with the lossy scale as its size, not the world bounds of
        /// the drawn mesh as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        /// <summary>
        /// True whenever the renderer is enabled and active. In Unity it is true only while some
        /// camera renders the object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; } = new Mesh();
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class LineRenderer : Renderer
    {
        // A new line has the engine's two points.
        Vector3[] positions = { Vector3.zero, Vector3.forward };
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren) => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public Camera() { cameras.Add(this); }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                foreach (Camera c in cameras) if (c.gameObject != null && c.gameObject.InScene && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Always gives main. Unity gives the camera that is rendering right now, or null.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => cameras.FindAll(c => !c.destroyed && c.isActiveAndEnabled).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Ignores rect, and aspect set below is dropped. Unity uses the camera's viewport size and
        /// keeps a set aspect until it is reset.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => (float)pixelWidth / Math.Max(1, pixelHeight); set { } }

        public void Render() { }

        float HalfHeight(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 v = new Vector2(p.x / pixelWidth * 2 - 1, p.y / pixelHeight * 2 - 1);
            float h = HalfHeight(p.z);
            return transform.TransformPoint(new Vector3(v.x * h * aspect, v.y * h, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z);
            if (Math.Abs(h) < 1e-6f) h = 1e-6f;
            return new Vector3((local.x / (h * aspect) + 1) * 0.5f * pixelWidth, (local.y / h + 1) * 0.5f * pixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, farClipPlane));
            return new Ray(near, far - near);
        }
    }

    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
    }

    public enum LightShadows { None, Hard, Soft }

    public class ReflectionProbe : Behaviour
    {
        public int resolution { get; set; } = 128;
        public Texture texture { get; set; }
        public int RenderProbe() => 0;
        public int RenderProbe(RenderTexture target) => 0;
    }

    public class Skybox : Behaviour { public Material material { get; set; } }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed to Gamma and to three level names whatever the project's settings, unlike Unity.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Gamma;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static string[] names => new[] { "Low", "Medium", "High" };
        static int level = 2;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }

        // Scales a texture into another: the stand-in keeps no image, so only the sizes matter.
        public static bool ConvertTexture(Texture src, Texture dst) => src != null && dst != null;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    // Immediate-mode drawing: nothing is drawn.
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public bool IsName(string name) => state == name;
    }

    public class RuntimeAnimatorController : Object { }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state = "";

        public float speed { get; set; } = 1f;
        public Avatar avatar { get; set; }

        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void Play(string stateName) => state = stateName;
        public void Play(string stateName, int layer) => state = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
        /// <summary>
        /// Every state reads as finished: normalizedTime is always 1 and only the last name passed
        /// to Play counts, with layer and start time ignored. Unity reports the progress of the
        /// state on the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state, normalizedTime = 1f };
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public AnimationClip clip { get; set; }
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() => isPlaying = false;
    }

    public class AnimationClip : Object { public float length { get; set; } = 1f; }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public Resolution[] availableResolutions { get; internal set; }
    }

    // A webcam: the machine has none, so the device list is empty and a texture gives blank frames.
    public class WebCamTexture : Texture
    {
        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            width = 16;
            height = 16;
        }

        public static WebCamDevice[] devices => new WebCamDevice[0];
        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// True on every frame while playing. Unity is true only on frames that brought a new
        /// camera image.
        /// </summary>
        public bool didUpdateThisFrame => isPlaying;

        public void Play() { isPlaying = true; width = Math.Max(16, requestedWidth); height = Math.Max(16, requestedHeight); }
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
        public Color32[] GetPixels32() => new Color32[width * height];
        /// <summary>
        /// Gives back a passed array untouched. Unity fills it with the current frame.
        /// </summary>
        public Color32[] GetPixels32(Color32[] colors) => colors ?? new Color32[width * height];
        public Color[] GetPixels() => new Color[width * height];
    }
}

namespace UnityEngine.Rendering
{
}
