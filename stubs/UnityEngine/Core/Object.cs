// Stand-in for Unity's UnityEngine.Object (headless engine): destroyed-equals-null, Instantiate, Destroy, Find, DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using UnityStub;

namespace UnityEngine
{
    /// <summary>
    /// Only None and HideInHierarchy exist in this stub; Unity's HideFlags also has
    /// HideInInspector, DontSaveInEditor, NotEditable, DontSaveInBuild, DontUnloadUnusedAsset,
    /// DontSave and HideAndDontSave.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public class Object
    {
        static int nextId;
        /// <summary>
        /// The id stays private in this stub, which has no GetInstanceID; Unity's Object exposes it
        /// through GetInstanceID.
        /// </summary>
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return this is Component c && !(c.gameObject is null) ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c && !(c.gameObject is null)) c.gameObject.name = value;
                else objectName = value ?? "";
            }
        }

        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return o is null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Instantiate: a GameObject or Component clones its whole hierarchy (references inside it point to
        // the clones); any other object (ScriptableObject...) is copied field by field.
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Serialized.Clone(original, null, false, false, default, default);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Serialized.Clone(original, parent, false, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Serialized.Clone(original, null, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Serialized.Clone(original, parent, false, true, position, rotation);
        }

        // Destroyed at the end of the frame in which t seconds (scaled time) have passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Destroyer.Queue(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Destroyer.Now(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (!(go.transform.parent is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.sceneHandle != 0) go.SetSceneHandle(LoadedScenes.DontDestroyHandle);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in LoadedScenes.FindAll(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in LoadedScenes.FindAll(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
    }

    // Pending Destroy calls and the teardown itself (OnDisable, then OnDestroy for what was awoken).
    internal static class Destroyer
    {
        static readonly List<(Object obj, float at)> pending = new List<(Object, float)>();

        internal static void Queue(Object obj, float at) { pending.Add((obj, at)); }

        internal static void Flush()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pending.FindAll(p => p.at <= Time.time + 1e-5f);
                if (due.Count == 0) return;
                pending.RemoveAll(p => p.at <= Time.time + 1e-5f);
                foreach (var p in due) if (!p.obj.destroyed) Now(p.obj);
            }
        }

        internal static void Now(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Lifecycle.Teardown(c);
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    Lifecycle.Call(obj, "OnDisable");
                    Lifecycle.Call(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    Lifecycle.Disable(c);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    Lifecycle.Teardown(c);
            go.transform.Detach();
            foreach (var g in all)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, into);
        }

        // Engine.Reset: objects go without callbacks.
        internal static void Wipe()
        {
            pending.Clear();
            foreach (var root in Transform.roots.ToArray())
            {
                var all = new List<GameObject>();
                Collect(root.gameObject, all);
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                }
            }
            Transform.roots.Clear();
        }
    }
}
