// Stand-in for the engine's player loop: it loads scenes built in code, wakes their objects (Awake, OnEnable,
// Start), runs frames in real time (Update, coroutines, Invoke, LateUpdate, end of frame, destruction),
// runs what other threads post to it, and quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Action> updaters = new List<Action>();
        static List<GameObject> loadingObjects;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static int suspendWake;
        static int nextSceneHandle = 1;
        internal static int activeSceneHandle = 1;
        internal static string activeSceneName = "";
        static string pendingScene;
        static bool pendingAdditive;

        public const float FrameSeconds = 1f / 60f;

        // The scenes the start can load, by name: each builds its objects in code.
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        public static bool QuitRequested { get; private set; }
        public static bool HasQuit { get; private set; }
        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;

        public static float RealTime => (float)clock.Elapsed.TotalSeconds;

        // Runs an action on the player loop's thread at the start of the next frame.
        public static void Post(Action action) => posted.Enqueue(action);

        // Adds a function the loop calls each frame after the coroutines (the vendors' schedulers).
        public static void AddUpdater(Action update) { if (!updaters.Contains(update)) updaters.Add(update); }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            loadingObjects?.Add(go);
        }

        internal static void RegisterComponent(Component c) => components.Add(c);

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.InScene).ToArray();

        static bool Live(GameObject go) => loadingObjects == null && suspendWake == 0 && go.InScene;

        internal static void ComponentAdded(Component c)
        {
            if (Live(c.gameObject) && c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !c.enabledCalled && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.enabledCalled = true;
                Messages.Call(c, "OnEnable", null);
            }
        }

        internal static void WakeHierarchy(GameObject root)
        {
            if (!Live(root) || !root.activeInHierarchy) return;
            foreach (GameObject go in root.SelfAndDescendants().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) Wake(c);
            }
        }

        static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Messages.Call(c, "OnDisable", null);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || !Live(go)) return;
            if (now)
            {
                WakeHierarchy(go);
                return;
            }
            foreach (GameObject g in go.SelfAndDescendants().ToArray())
            {
                foreach (Component c in g.components.ToArray())
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !Live(b.gameObject) || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else Disable(b);
        }

        internal static void SuspendWake() => suspendWake++;
        internal static void ResumeWake() => suspendWake--;

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.destroyed) return;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                // The object's own OnDestroy comes before its children's, so it still reaches them.
                bool awake = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray())
                {
                    if (awake) Disable(c);
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
                    if (c.awoken) Messages.Call(c, "OnDestroy", null);
                }
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) c.destroyed = true;
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    DestroyNow(c.gameObject);
                    return;
                }
                Disable(c);
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
                if (c.awoken) Messages.Call(c, "OnDestroy", null);
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
            obj.OnDestroyed();
        }

        // Builds a scene: its objects' serialized fields are filled, then they wake as a loaded scene does.
        public static void LoadScene(string name, bool additive = false)
        {
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.transform.parentValue == null && !go.dontDestroyOnLoad && !go.isAsset) DestroyNow(go);
                }
            }
            int handle = nextSceneHandle++;
            if (!additive) { activeSceneHandle = handle; activeSceneName = name; }
            SceneManagement.SceneManager.Register(handle, name);
            loadingObjects = new List<GameObject>();
            int previous = activeSceneHandle;
            activeSceneHandle = handle;
            try
            {
                if (Scenes.TryGetValue(name, out Action build)) build();
                else Debug.Log("Scene '" + name + "' is not in the build; it loads empty.");
            }
            finally
            {
                if (additive) activeSceneHandle = previous;
            }
            List<GameObject> loaded = loadingObjects;
            SceneFiller.Fill(loaded);
            loadingObjects = null;
            foreach (GameObject go in loaded.ToArray())
            {
                if (go.transform.parentValue == null) WakeHierarchy(go);
            }
            SceneManagement.SceneManager.Loaded(handle, additive);
        }

        // A scene load asked for during a frame happens at the end of that frame.
        internal static void RequestScene(string name, bool additive)
        {
            pendingScene = name;
            pendingAdditive = additive;
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float delta = lastFrame == 0 ? FrameSeconds : (float)Math.Min(now - lastFrame, 0.3333);
            lastFrame = now;
            Time.Advance(delta, (float)now);

            while (posted.TryDequeue(out Action action)) Messages.Guard(action);

            Component[] snapshot = components.Where(c => !c.destroyed).ToArray();
            components.RemoveAll(c => c.destroyed);
            foreach (Component c in snapshot)
            {
                if (c is Behaviour b && c.enabledCalled && !c.started && !c.destroyed && b.enabled)
                {
                    c.started = true;
                    Messages.Call(c, "Start", null);
                }
            }
            foreach (Component c in snapshot) if (Running(c)) Messages.Call(c, "FixedUpdate", null);
            MouseMessages();
            foreach (Component c in snapshot) if (Running(c)) Messages.Call(c, "Update", null);
            Coroutines.Step(false);
            Invokes.Step();
            foreach (Action update in updaters.ToArray()) Messages.Guard(update);
            foreach (Component c in snapshot) if (Running(c)) Messages.Call(c, "LateUpdate", null);
            // Each enabled camera's picture goes through the OnRenderImage of the scripts beside it: the source has the
            // camera's size, the destination is its target texture (null for the screen).
            foreach (Component c in snapshot)
            {
                if (!Running(c) || !Messages.Has(c.GetType(), "OnRenderImage", 2)) continue;
                Camera camera = c.GetComponent<Camera>();
                if (camera != null && camera.isActiveAndEnabled) Messages.Call(c, "OnRenderImage", new object[] { RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight), camera.targetTexture });
            }
            // The frame's immediate-mode GUI, which draws nothing here.
            foreach (Component c in snapshot) if (Running(c)) Messages.Call(c, "OnGUI", null);
            // The frame's destroys are done before it is drawn, so the coroutines that wait for its end no longer find them.
            DestroyDue();
            Coroutines.Step(true);
            EndOfFrame();
            Time.frameCount++;
        }

        static bool Running(Component c) => c.started && c.enabledCalled && !c.destroyed;

        static GameObject mouseOver, mousePressed;

        // The mouse's messages to the scripts of the collider under the mouse, as the first enabled camera by depth
        // that sees one through the mouse position finds it: over, exit, down, drag while the left button is held, up.
        static void MouseMessages()
        {
            GameObject over = null;
            foreach (Camera camera in Camera.allCameras.Where(c => c.targetTexture == null).OrderByDescending(c => c.depth))
            {
                if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit)) { over = hit.collider.gameObject; break; }
            }
            if (mouseOver != null && mouseOver != over) SendMouse(mouseOver, "OnMouseExit");
            mouseOver = over;
            if (over != null) SendMouse(over, "OnMouseOver");
            if (over != null && Input.GetMouseButtonDown(0)) SendMouse(mousePressed = over, "OnMouseDown");
            if (mousePressed != null && Input.GetMouseButton(0)) SendMouse(mousePressed, "OnMouseDrag");
            if (mousePressed != null && Input.GetMouseButtonUp(0)) { SendMouse(mousePressed, "OnMouseUp"); mousePressed = null; }
        }

        static void SendMouse(GameObject target, string message)
        {
            foreach (Component c in target.components.ToArray()) if (Running(c)) Messages.Call(c, message, null);
        }

        static void DestroyDue()
        {
            foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray())
            {
                if (d.Value <= Time.time)
                {
                    pendingDestroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
        }

        static void EndOfFrame()
        {
            DestroyDue();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name, pendingAdditive);
            }
        }

        // Runs frames in real time, about 60 a second, for the given time or until the app quits.
        public static void Run(float seconds) => RunUntil(() => false, seconds);

        // Runs frames until the condition holds or the time runs out; tells whether the condition held.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            double end = clock.Elapsed.TotalSeconds + timeoutSeconds;
            do
            {
                double start = clock.Elapsed.TotalSeconds;
                Frame();
                if (QuitRequested) { Shutdown(); return condition(); }
                if (condition()) return true;
                double rest = FrameSeconds - (clock.Elapsed.TotalSeconds - start);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            while (clock.Elapsed.TotalSeconds < end);
            return condition();
        }

        internal static void RequestQuit() => QuitRequested = true;

        // Ends the app as the engine does: OnApplicationQuit on every script, then Application.quitting.
        public static void Shutdown()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (Component c in components.Where(c => !c.destroyed && c.awoken).ToArray()) Messages.Call(c, "OnApplicationQuit", null);
            Application.RaiseQuitting();
        }

        // Clears every object and state, for a fresh start in the same process (tests).
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parentValue == null) DestroyNow(go);
            objects.Clear();
            components.Clear();
            pendingDestroys.Clear();
            while (posted.TryDequeue(out _)) { }
            Coroutines.Clear();
            Invokes.Clear();
            QuitRequested = false;
            HasQuit = false;
            pendingScene = null;
            mouseOver = mousePressed = null;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
