// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (headless engine): owner object, enabled state, coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        // Lifecycle bookkeeping (see Lifecycle): Awake done, OnEnable in effect, Start done.
        internal bool awoken, live, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Lifecycle.Sync(this);
            }
        }

        internal void SetEnabledRaw(bool value) { isEnabled = value; }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield now; Unity refuses on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy || gameObject.sceneHandle == 0)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) Coroutines.Stop(routine);
        }

        // Stops the routine started with this very enumerator; a fresh enumerator matches nothing.
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Coroutines.Of(this))
                if (ReferenceEquals(co.stack[0], routine)) Coroutines.Stop(co);
        }

        // Unity stops by name only routines started by name (StartCoroutine(string)), which nothing
        // here starts, so no routine matches.
        public void StopCoroutine(string methodName) { }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }
    }
}
