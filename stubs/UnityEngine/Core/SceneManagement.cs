// Stand-in for Unity's UnityEngine.SceneManagement (headless engine): scenes built by the builders UnityStub.SceneRegistry holds.
using System;
using System.Collections.Generic;
using UnityStub;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This stub's Scene has only name, buildIndex and GetRootGameObjects; Unity's Scene also
    /// offers IsValid, isLoaded, path and rootCount.
    /// </summary>
    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle, string name, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in Transform.roots)
                if (root.gameObject.sceneHandle == handle && handle != 0) list.Add(root.gameObject);
            return list.ToArray();
        }
    }

    /// <summary>
    /// Only single-mode LoadScene and GetActiveScene exist here; Unity's SceneManager also has
    /// additive loading through LoadSceneMode, LoadSceneAsync, SetActiveScene and the sceneLoaded
    /// event.
    /// </summary>
    public static class SceneManager
    {
        // Single-mode loads: at the end of the current frame, or at once outside a frame.
        public static void LoadScene(string sceneName) { LoadedScenes.Request(SceneRegistry.Lookup(sceneName)); }

        public static void LoadScene(int sceneBuildIndex) { LoadedScenes.Request(SceneRegistry.Lookup(sceneBuildIndex)); }

        public static Scene GetActiveScene() { return LoadedScenes.Active; }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    // Scene bookkeeping: handles (0 = out of every scene, i.e. prefabs; -1 = DontDestroyOnLoad; 1.. = loaded scenes).
    internal static class LoadedScenes
    {
        internal const int DontDestroyHandle = -1;
        static int lastHandle = 1;
        static SceneRegistry.Entry pending;
        static bool loading;

        internal static Scene Active { get; private set; } = new Scene(1, "Untitled", -1);

        internal static int CurrentHandle { get { return Active.handle; } }

        internal static Scene ForHandle(int handle)
        {
            if (handle == DontDestroyHandle) return new Scene(handle, "DontDestroyOnLoad", -1);
            return handle == Active.handle ? Active : default;
        }

        // Live objects (not prefabs) of the type, in hierarchy order; inactive ones only when asked.
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var root in Transform.roots.ToArray())
            {
                if (root.gameObject.sceneHandle == 0) continue;
                foreach (var o in Walk(root.gameObject, type, includeInactive)) yield return o;
            }
        }

        static IEnumerable<Object> Walk(GameObject go, Type type, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelf)) yield break;
            if (type.IsInstanceOfType(go)) yield return go;
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var child in go.transform.children.ToArray())
                foreach (var o in Walk(child.gameObject, type, includeInactive)) yield return o;
        }

        internal static void Request(SceneRegistry.Entry entry)
        {
            if (entry == null) return;
            pending = entry;
            if (!Engine.InFrame && !loading) LoadPending();
        }

        internal static void LoadPending()
        {
            while (pending != null)
            {
                var entry = pending;
                pending = null;
                Load(entry);
            }
        }

        static void Load(SceneRegistry.Entry entry)
        {
            loading = true;
            try
            {
                foreach (var root in Transform.roots.ToArray())
                    if (root.gameObject.sceneHandle > 0) Object.DestroyImmediate(root.gameObject);
                var scene = new Scene(++lastHandle, entry.name, entry.buildIndex);
                Active = scene;
                Time.levelLoadTime = Time.time;
                Lifecycle.Suspended = true;
                SceneRegistry.IsBuilding = true;
                try
                {
                    entry.builder?.Invoke(scene);
                }
                finally
                {
                    SceneRegistry.IsBuilding = false;
                    Lifecycle.Suspended = false;
                }
                SceneRegistry.RaiseBuilt(scene);
                Lifecycle.SyncAll();
            }
            finally
            {
                loading = false;
            }
        }

        internal static void Reset()
        {
            pending = null;
            loading = false;
            Active = new Scene(++lastHandle, "Untitled", -1);
        }
    }
}
