// Stub-only control API (no Unity counterpart): the frame loop, scene builders, prefabs and scene data the player and tests drive.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStub
{
    public static class Engine
    {
        /// <summary>
        /// Each Step advances Time.time by this fixed 1/30 s times Time.timeScale, whereas Unity's
        /// frame delta follows the real time that has elapsed.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly string defaultDataPath = Path.Combine(Path.GetTempPath(), "PizzaChef-" + Environment.ProcessId);

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static string PersistentDataPath { get; set; } = defaultDataPath;
        public static bool QuitRequested { get; private set; }
        public static bool InFrame { get; private set; }

        // What scripts threw inside lifecycle calls and coroutines (Unity logs them and goes on).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static event Action BeforeFrame;
        public static event Action OnReset;
        public static event Action OnQuit;

        // One frame: input, FixedUpdate steps, Update, coroutines, LateUpdate, end of frame, destroys, scene loads.
        public static void Step()
        {
            if (InFrame) throw new InvalidOperationException("Engine.Step called inside a frame.");
            InFrame = true;
            try
            {
                Time.frameCount++;
                float delta = FrameTime * Time.timeScale;
                Time.time += delta;
                BeforeFrame?.Invoke();
                Lifecycle.RunStarts();
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Lifecycle.Run("FixedUpdate");
                }
                Time.deltaTime = delta;
                Lifecycle.RunStarts();
                Lifecycle.Run("Update");
                Coroutines.Resume(false);
                Lifecycle.Run("LateUpdate");
                Coroutines.Resume(true);
                Destroyer.Flush();
            }
            finally
            {
                InFrame = false;
            }
            LoadedScenes.LoadPending();
        }

        public static void RunFor(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // Back to a fresh start: every object gone (no callbacks), queues empty, time 0, default platform.
        public static void Reset()
        {
            Destroyer.Wipe();
            Lifecycle.Clear();
            Coroutines.Clear();
            LoadedScenes.Reset();
            Time.Reset();
            PlayerPrefs.Forget();
            Platform = RuntimePlatform.Android;
            QuitRequested = false;
            Exceptions.Clear();
            OnReset?.Invoke();
        }

        internal static void RequestQuit()
        {
            QuitRequested = true;
            OnQuit?.Invoke();
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }
    }

    public static class SceneRegistry
    {
        internal sealed class Entry
        {
            internal int buildIndex;
            internal string name;
            internal Action<Scene> builder;
        }

        static readonly List<Entry> entries = new List<Entry>();

        public static bool IsBuilding { get; internal set; }

        // Raised after the builder, before any Awake of the new scene.
        public static event Action<Scene> SceneBuilt;

        public static void Register(int buildIndex, string name, Action<Scene> builder)
        {
            entries.RemoveAll(e => e.buildIndex == buildIndex || e.name == name);
            entries.Add(new Entry { buildIndex = buildIndex, name = name, builder = builder });
        }

        internal static Entry Lookup(string name)
        {
            var e = entries.Find(x => x.name == name);
            if (e == null) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return e;
        }

        internal static Entry Lookup(int buildIndex)
        {
            var e = entries.Find(x => x.buildIndex == buildIndex);
            if (e == null) Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return e;
        }

        internal static void RaiseBuilt(Scene scene) { SceneBuilt?.Invoke(scene); }
    }

    public static class Prefab
    {
        // A blank object kept out of every scene: no lifecycle, never found, survives scene loads.
        public static GameObject Create(string name) { return new GameObject(name, 0); }
    }
}
