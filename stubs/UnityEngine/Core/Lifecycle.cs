// Stand-in for Unity's script lifecycle (headless engine): Awake/OnEnable/Start/updates/OnDisable/OnDestroy found by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        // True while a scene is built or a clone assembled: components get no calls yet.
        internal static bool Suspended;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static readonly List<Component> registry = new List<Component>();
        static Component[] ordered;

        // The message method Unity would call: the most derived one of that name without parameters,
        // public or not, declared anywhere below Object.
        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static int Order(Type type)
        {
            if (!orders.TryGetValue(type, out int order))
            {
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                orders[type] = order = attr?.order ?? 0;
            }
            return order;
        }

        internal static void Call(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m != null) Invoke(target, m, null);
        }

        // Unity logs what a script throws and goes on with the frame.
        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Engine.Report(e.InnerException ?? e);
            }
        }

        internal static void Register(Component c)
        {
            if (c is Transform) return;
            registry.Add(c);
            ordered = null;
        }

        internal static void Clear()
        {
            registry.Clear();
            ordered = null;
        }

        static Component[] Ordered
        {
            get
            {
                if (ordered == null)
                {
                    registry.RemoveAll(c => c.destroyed);
                    ordered = registry.OrderBy(c => Order(c.GetType())).ToArray();
                }
                return ordered;
            }
        }

        static bool Enabled(Component c) { return !(c is Behaviour b) || b.enabled; }

        // Brings one component in line with its object's state: Awake once active, OnEnable/OnDisable
        // as it turns on/off, coroutines stopped when its object goes inactive.
        internal static void Sync(Component c)
        {
            if (Suspended || c.destroyed || c is Transform || c.gameObject.sceneHandle == 0) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed) return;
                active = c.gameObject.activeInHierarchy;
            }
            bool on = active && Enabled(c);
            if (on && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
            else if (!on && c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static void SyncTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Sync(c);
            foreach (var child in go.transform.children.ToArray()) SyncTree(child.gameObject);
        }

        // Scene load: every component not yet running, in execution order.
        internal static void SyncAll()
        {
            foreach (var c in Ordered) Sync(c);
        }

        internal static void Disable(Component c)
        {
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static void Teardown(Component c)
        {
            Disable(c);
            if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
            registry.Remove(c);
            ordered = null;
        }

        internal static void RunStarts()
        {
            foreach (var c in Ordered)
            {
                if (c.live && !c.started && !c.destroyed)
                {
                    c.started = true;
                    // Unlike Unity, a Start that returns IEnumerator is not run as a coroutine
                    // here; the returned routine is dropped.
                    Call(c, "Start");
                }
            }
        }

        internal static void Run(string message)
        {
            foreach (var c in Ordered)
            {
                if (!c.live || !c.started || c.destroyed) continue;
                var m = Find(c.GetType(), message);
                if (m != null) Invoke(c, m, null);
            }
        }
    }
}
