// Stand-in for the engine's GameObject: active state, components, tags, layers and the scene lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        // An object outside the scene (a prefab asset): it does not wake until it is instantiated.
        internal bool isAsset;
        // A blank object made for a serialized field: it makes missing components and children on demand.
        internal bool isBlank;
        internal int sceneHandle;
        Transform transformValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformValue = new RectTransform();
            Attach(transformValue);
            sceneHandle = PlayerLoop.activeSceneHandle;
            PlayerLoop.Register(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public GameObject gameObject => this;
        internal bool InScene => !destroyed && !transform.root.gameObject.isAsset;
        public Transform transform => transformValue;
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneHandle);

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformValue; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            PlayerLoop.ActiveChanged(this, was);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
            PlayerLoop.RegisterComponent(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transformValue;
            foreach (Type required in RequireComponent.Of(componentType))
            {
                if (GetComponent(required) == null) AddComponent(required);
            }
            // No DisallowMultipleComponent check is made, so a second copy is added where Unity
            // refuses it.
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            PlayerLoop.ComponentAdded(c);
            return c;
        }

        internal Component Find(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(Type type)
        {
            Component found = Find(type);
            // On a blank object, a missing concrete component is made on the spot, where Unity
            // would give null.
            if (found is null && isBlank && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                found = SceneFiller.MakeOnDemand(this, type);
            }
            return found;
        }

        public T GetComponent<T>()
        {
            object found = GetComponent(typeof(T));
            return found is null ? default : (T)found;
        }

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object found = GetComponentInChildren(typeof(T), includeInactive);
            return found is null ? default : (T)found;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in SelfAndDescendants())
            {
                if (!includeInactive && !go.activeInHierarchy && go != this) continue;
                Component c = go.Find(type);
                if (!(c is null)) return c;
            }
            return isBlank ? GetComponent(type) : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.components.Where(c => !c.destroyed).OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; t != null; t = t.parentValue)
            {
                T found = t.gameObject.components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = transformValue; t != null; t = t.parentValue)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            }
            return list.ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transformValue.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants()) yield return go;
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                // The active state is not checked, so an inactive object still gets the message.
                // Unity sends no message to an inactive object.
                if (c is MonoBehaviour mb && Messages.Call(mb, methodName, value == null ? null : new[] { value })) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (GameObject go in SelfAndDescendants().Where(g => g.activeInHierarchy).ToArray())
            {
                // Options are never passed on, so no error is logged when nobody receives. Unity
                // honors RequireReceiver for a broadcast.
                go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Finds an active object by name, or by a path of names from a root object.
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in PlayerLoop.SceneObjects().Where(g => g.transform.parentValue == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return PlayerLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
