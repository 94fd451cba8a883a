// Stand-in for the engine's Instantiate and its saved-scene loading: cloning a hierarchy with its components'
// serialized values and the references inside the clone remapped, and filling a built scene's serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Serialized
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static bool IsEngineType(Type t) => t.Assembly == engine;

        // The fields the engine saves: public or [SerializeField], neither static nor [NonSerialized].
        internal static IEnumerable<FieldInfo> Fields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
            }
        }

        internal static IEnumerable<FieldInfo> AllFields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly) yield return f;
                }
            }
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray && !IsList(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null;
    }

    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            PlayerLoop.SuspendWake();
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                }
                copy.name = source.name + "(Clone)";
                copy.isAsset = false;
                Transform t = copy.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else
                {
                    t.SetParent(parent, worldSpace);
                }
            }
            finally
            {
                PlayerLoop.ResumeWake();
            }
            PlayerLoop.WakeHierarchy(copy);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.activeSelfValue = source.activeSelfValue;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.isBlank = source.isBlank;
            CopyTransform(source.transform, copy.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObjectValue = copy;
                copy.components.Add(nc);
                PlayerLoop.RegisterComponent(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyHierarchy(child.gameObject, map);
                cc.transform.parentValue = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.anchorMin = a.anchorMin;
                b.anchorMax = a.anchorMax;
                b.pivot = a.pivot;
                b.sizeDelta = a.sizeDelta;
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool engine = Serialized.IsEngineType(t);
                foreach (FieldInfo f in engine ? Serialized.AllFields(t, t.BaseType) : Serialized.Fields(t, t.BaseType))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engine, 0));
                }
            }
            if (from is Behaviour bf && to is Behaviour bt) bt.enabled = bf.enabled;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool engine, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                // A delegate in a user script's public or [SerializeField] field goes to the clone
                // as the same instance. Unity does not serialize delegates, so there the clone's
                // field keeps the value its own construction gave it.
                case Delegate _:
                    return engine ? null : value;
                case Array array:
                    {
                        var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                        for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, engine, depth + 1), i);
                        return copy;
                    }
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (Serialized.IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, engine, depth + 1));
                return list;
            }
            // A UnityEvent field gets a new, empty event, so the clone has none of the original's
            // listeners that were set in the Inspector. Unity copies an event's persistent
            // listeners along with the rest of the serialized data.
            if (type.Namespace == "UnityEngine.Events" || (depth < 8 && Serialized.IsSerializableClass(type) && !engine))
            {
                object copy = Activator.CreateInstance(type, true);
                if (type.Namespace != "UnityEngine.Events")
                {
                    foreach (FieldInfo f in Serialized.Fields(type, typeof(object))) f.SetValue(copy, CopyValue(f.GetValue(value), map, engine, depth + 1));
                }
                return copy;
            }
            // Other references that Unity does not serialize, such as a public dictionary field,
            // end up shared: the clone's field points at the original's object. In Unity the
            // clone's field keeps the value its own construction gave it.
            return value;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // An asset is copied field by field, and that includes private and non-serialized
            // fields. Lists, arrays and other references are shared between the original and the
            // copy. Unity's Instantiate of an asset copies only its serialized data, and lists and
            // arrays get fresh copies.
            foreach (FieldInfo f in Serialized.AllFields(original.GetType(), typeof(Object))) f.SetValue(copy, f.GetValue(original));
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    // Fills the serialized fields of a scene's scripts as a saved scene would hold them (DESIGN.md).
    static class SceneFiller
    {
        internal static void Fill(List<GameObject> loaded)
        {
            var scene = loaded.ToList();
            foreach (GameObject go in scene.ToArray())
            {
                foreach (Component c in go.components.ToArray()) FillComponent(c, scene, 0);
            }
        }

        static void FillComponent(Component c, List<GameObject> scene, int depth)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (Serialized.IsEngineType(t)) continue;
                foreach (FieldInfo f in Serialized.Fields(t, t.BaseType))
                {
                    object value = f.GetValue(c);
                    object filled = FillValue(c, f.Name, f.FieldType, value, scene, depth);
                    if (!ReferenceEquals(value, filled)) f.SetValue(c, filled);
                }
            }
        }

        /// <summary>
        /// Unity leaves a reference that the saved scene does not assign as null. This stub makes
        /// one up and names it after the field. If the field's name contains "prefab", the field
        /// gets a blank asset. Otherwise it gets a blank child of the owner, a matching component
        /// found among the active loaded objects, a new component on a made-up holder, or a new
        /// instance of an asset type. Past depth 3, and for abstract types, the field is left as it
        /// is.
        /// </summary>
        static object FillValue(Component owner, string fieldName, Type type, object value, List<GameObject> scene, int depth)
        {
            if (value is Object o && !(o is null)) return value;
            if (!typeof(Object).IsAssignableFrom(type)) return FillPlain(owner, type, value, scene, depth);
            if (depth > 3 || type.IsAbstract && type != typeof(Object)) return value;
            bool prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
            {
                GameObject go = prefab ? MakeAsset(fieldName) : MakeChild(owner.gameObject, fieldName, null, scene, depth);
                return type == typeof(GameObject) ? (object)go : go.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (!prefab)
                {
                    // A window the scene holds closed belongs to the field it was given to, not to every field of its type.
                    foreach (GameObject go in scene.Where(g => g.activeSelf))
                    {
                        Component found = go.Find(type);
                        if (!(found is null)) return found;
                    }
                }
                GameObject holder = prefab ? MakeAsset(fieldName) : MakeChild(owner.gameObject, fieldName, null, scene, depth);
                return AddFilled(holder, type, scene, depth + 1);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = fieldName;
                return asset;
            }
            return value;
        }

        // Strings, arrays, lists and events that are null become empty; a [Serializable] class becomes a new
        // instance, and its own fields are filled the same way.
        static object FillPlain(Component owner, Type type, object value, List<GameObject> scene, int depth)
        {
            if (type == typeof(string)) return value ?? "";
            if (value != null && !Serialized.IsSerializableClass(value.GetType())) return value;
            if (value == null && type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (value == null && Serialized.IsList(type)) return Activator.CreateInstance(type);
            if (value == null && type.Namespace == "UnityEngine.Events" && !type.IsAbstract) return Activator.CreateInstance(type);
            if (depth < 4 && (value != null || Serialized.IsSerializableClass(type)))
            {
                if (value == null) value = Activator.CreateInstance(type);
                foreach (FieldInfo f in Serialized.Fields(value.GetType(), typeof(object)))
                {
                    object inner = f.GetValue(value);
                    object filled = FillValue(owner, f.Name, f.FieldType, inner, scene, depth + 1);
                    if (!ReferenceEquals(inner, filled)) f.SetValue(value, filled);
                }
            }
            return value;
        }

        static GameObject MakeAsset(string name)
        {
            var go = new GameObject(name) { isAsset = true, isBlank = true };
            return go;
        }

        static GameObject MakeChild(GameObject parent, string name, Type type, List<GameObject> scene, int depth)
        {
            var go = new GameObject(name) { isBlank = true, isAsset = parent.isAsset };
            go.transform.parentValue = parent.transform;
            parent.transform.children.Add(go.transform);
            return go;
        }

        static Component AddFilled(GameObject holder, Type type, List<GameObject> scene, int depth)
        {
            PlayerLoop.SuspendWake();
            Component c;
            try
            {
                c = holder.AddComponent(type);
                FillComponent(c, scene, depth);
            }
            finally
            {
                PlayerLoop.ResumeWake();
            }
            return c;
        }

        // A blank object asked for a child it lacks makes one.
        internal static GameObject MakeChild(GameObject parent, string name, Type type)
        {
            PlayerLoop.SuspendWake();
            GameObject go;
            try
            {
                go = MakeChild(parent, name, type, new List<GameObject>(), 1);
            }
            finally
            {
                PlayerLoop.ResumeWake();
            }
            PlayerLoop.WakeHierarchy(go);
            return go;
        }

        // A blank object asked for a component it lacks makes one, filled the same way.
        internal static Component MakeOnDemand(GameObject go, Type type)
        {
            Component c = AddFilled(go, type, new List<GameObject>(), 1);
            foreach (Transform child in go.transform.children) PlayerLoop.WakeHierarchy(child.gameObject);
            PlayerLoop.ComponentAdded(c);
            return c;
        }
    }
}
