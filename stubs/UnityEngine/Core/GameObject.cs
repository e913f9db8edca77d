// Stand-in for Unity's UnityEngine.GameObject (headless engine): components, active state, scene membership, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityStub;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        bool active = true;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, LoadedScenes.CurrentHandle) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, int sceneHandle)
        {
            this.name = name;
            this.sceneHandle = sceneHandle;
            transform = new Transform();
            Attach(transform);
            Transform.roots.Add(transform);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public Scene scene { get { return LoadedScenes.ForHandle(sceneHandle); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.SyncTree(this);
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined gives false with no
        /// message, unlike Unity, which logs an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return UseRectTransform();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.types)
                    if (t != null && GetComponent(t) is null) AddComponent(t);
            var c = AddRaw(type);
            if (SceneRegistry.IsBuilding) SceneData.Fill(c);
            Lifecycle.Sync(c);
            return c;
        }

        // A component without fill or lifecycle (clones, required components get theirs from the caller).
        internal Component AddRaw(Type type)
        {
            if (type == typeof(RectTransform)) return UseRectTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Lifecycle.Register(c);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        // Swaps the plain Transform for a RectTransform, keeping place, children and local pose.
        internal RectTransform UseRectTransform()
        {
            if (transform is RectTransform existing) return existing;
            var old = transform;
            var rt = new RectTransform();
            rt.gameObject = this;
            rt.TakeOver(old);
            components[components.IndexOf(old)] = rt;
            transform = rt;
            old.destroyed = true;
            return rt;
        }

        internal void SetSceneHandle(int handle)
        {
            sceneHandle = handle;
            foreach (var child in transform.children) child.gameObject.SetSceneHandle(handle);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.transform.children) CollectInChildren(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; !(t is null); t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components)
                    if (!c.destroyed && c is T found) return found;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared with each object's name, so a name containing '/' is not
            // walked as a hierarchy path as it is in Unity.
            foreach (var o in LoadedScenes.FindAll(typeof(GameObject), false))
                if (o.name == name) return (GameObject)o;
            return null;
        }

        // Calls methodName (no parameter, or one taking value) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value = null)
        {
            // This stub has no SendMessageOptions overload. A message with no receiver is always
            // logged as an error, as Unity does only under its default RequireReceiver option.
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (var cand in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (cand.Name != methodName) continue;
                        var ps = cand.GetParameters();
                        if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                        {
                            m = cand;
                            break;
                        }
                    }
                    if (m == null) continue;
                    received = true;
                    Lifecycle.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                    break;
                }
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
