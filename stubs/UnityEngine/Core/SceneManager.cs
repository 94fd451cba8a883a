// Stand-in for the engine's UnityEngine.SceneManagement: scenes come from the start's scene list (an unknown
// one loads empty, with a log line); a load asked for during a frame happens at the end of that frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        readonly int handleValue;

        internal Scene(int handle) { handleValue = handle; }

        public int handle => handleValue;
        public string name => SceneManager.NameOf(handleValue);
        public bool IsValid() => handleValue != 0;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (go.transform.parentValue == null && go.sceneHandle == handleValue) roots.Add(go);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object obj) => obj is Scene s && s.handleValue == handleValue;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly HashSet<int> loaded = new HashSet<int>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Register(int handle, string name) => names[handle] = name;
        internal static string NameOf(int handle) => names.TryGetValue(handle, out string n) ? n : "";

        internal static void Loaded(int handle, bool additive)
        {
            if (!additive)
            {
                foreach (int h in loaded) sceneUnloaded?.Invoke(new Scene(h));
                loaded.Clear();
            }
            loaded.Add(handle);
            sceneLoaded?.Invoke(new Scene(handle), additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (int h in loaded) if (names[h] == name) return new Scene(h);
            return new Scene(0);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => PlayerLoop.RequestScene(sceneName, mode == LoadSceneMode.Additive);
        /// <summary>
        /// The build index is a position in the key order of PlayerLoop.Scenes, and one out of
        /// range throws from the list, unlike Unity, which logs an error.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(new List<string>(PlayerLoop.Scenes.Keys)[sceneBuildIndex]);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            PlayerLoop.Post(() =>
            {
                PlayerLoop.LoadScene(sceneName, mode == LoadSceneMode.Additive);
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            PlayerLoop.Post(() =>
            {
                foreach (GameObject root in scene.GetRootGameObjects()) PlayerLoop.DestroyNow(root);
                if (loaded.Remove(scene.handle)) sceneUnloaded?.Invoke(scene);
                op.Complete();
            });
            return op;
        }
    }
}
