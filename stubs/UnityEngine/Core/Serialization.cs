// Stand-in for Unity's serialized data (headless engine): Instantiate's field copy with in-clone references remapped, and scene data (UnityStub.SceneData).
#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are Unity's serialization markers
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEngine
{
    internal static class Serialized
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> engineBases = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(ScriptableObject), typeof(Transform), typeof(RectTransform)
        };

        internal static bool IsStub(Type t) { return t.Assembly == stubs; }

        // Fields of type and its bases below the engine's own base classes (their state is copied apart).
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }

        // Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return CanSerialize(f.FieldType);
        }

        internal static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Any non-generic struct counts as serializable here, and CloneValue then copies it
            // whole, non-serialized fields included. Unity serializes a custom struct only when it
            // carries [Serializable], and then only its serialized fields.
            if (t.IsValueType) return !t.IsGenericType;
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && CanSerialize(element);
            return IsSerializableClass(t);
        }

        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            // Engine value classes (UnityEvent, AnimationCurve...) serialize whether or not their stand-in says so.
            return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.GetConstructor(Type.EmptyTypes) != null);
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Copies src's fields into dst: every field of engine stand-in types (their state is native in Unity),
        // the serialized ones of script types.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                if (!IsStub(f.DeclaringType) && !IsSerialized(f)) continue;
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsValueType || t == typeof(string)) return v;
            var element = ElementType(t);
            if (element != null)
            {
                if (typeof(Delegate).IsAssignableFrom(element)) return Activator.CreateInstance(t, 0);
                var items = new List<object>();
                foreach (var item in (IEnumerable)v) items.Add(CloneValue(item, map, depth));
                if (t.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (IsSerializableClass(t) && depth < 10)
            {
                var copy = New(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool posed, Vector3 position, Quaternion rotation)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo is null)
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Lifecycle.Call(copy, "Awake");
                    Lifecycle.Call(copy, "OnEnable");
                }
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool suspended = Lifecycle.Suspended;
            Lifecycle.Suspended = true;
            GameObject clone;
            try
            {
                int handle = parent is null ? LoadedScenes.CurrentHandle : parent.gameObject.sceneHandle;
                clone = CloneTree(sourceGo, handle, map);
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                clone.name = sourceGo.name + "(Clone)";
                if (!(parent is null)) clone.transform.SetParent(parent, worldPositionStays);
                if (posed)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                }
            }
            finally
            {
                Lifecycle.Suspended = suspended;
            }
            Lifecycle.SyncTree(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, int handle, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, handle) { tag = src.tag, layer = src.layer };
            map[src] = go;
            if (src.transform is RectTransform srcRect) go.UseRectTransform().CopyRect(srcRect);
            go.transform.CopyPose(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledRaw(b.enabled);
                map[c] = copy;
            }
            if (!src.activeSelf) go.SetActive(false);
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, handle, map).transform.SetParent(go.transform, false);
            return go;
        }
    }
}

namespace UnityStub
{
    // Scene data: what a saved scene would hold in fields the builder leaves unassigned.
    public static class SceneData
    {
        static readonly HashSet<Type> filling = new HashSet<Type>();

        public static void Fill(Component component)
        {
            if (!filling.Add(component.GetType())) return;
            try
            {
                FillFields(component, component.gameObject, 0);
            }
            finally
            {
                filling.Remove(component.GetType());
            }
        }

        static void FillFields(object target, GameObject owner, int depth)
        {
            foreach (var f in Serialized.Fields(target.GetType()))
            {
                if (Serialized.IsStub(f.DeclaringType) || !Serialized.IsSerialized(f)) continue;
                if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                var current = f.GetValue(target);
                bool assigned = current is UnityEngine.Object o ? (bool)o : current != null;
                if (assigned) continue;
                var value = Make(f, owner, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object Make(FieldInfo f, GameObject owner, int depth)
        {
            var t = f.FieldType;
            if (t == typeof(string)) return "";
            if (Serialized.ElementType(t) != null) return t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                if (t.IsAbstract || f.GetCustomAttribute<HideInInspector>() != null) return null;
                var so = ScriptableObject.CreateInstance(t);
                so.name = f.Name;
                FillFields(so, null, depth + 1);
                return so;
            }
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                // An abstract field type (a TMP_Text, a Renderer) gets the first concrete kind of it, as a scene would.
                if (t.IsAbstract) t = t.Assembly.GetTypes().FirstOrDefault(c => !c.IsAbstract && t.IsAssignableFrom(c)) ?? t;
                if (owner is null || t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
                if (f.GetCustomAttribute<HideInInspector>() != null || filling.Contains(t) || depth > 8) return null;
                var child = new GameObject(f.Name);
                if (owner.transform is RectTransform) child.UseRectTransform();
                child.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return child;
                if (t == typeof(Transform)) return child.transform;
                var component = child.AddComponent(t);
                if (!SceneRegistry.IsBuilding) Fill(component);
                return component;
            }
            if (Serialized.IsSerializableClass(t) && depth < 8)
            {
                var instance = Serialized.New(t);
                FillFields(instance, owner, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
