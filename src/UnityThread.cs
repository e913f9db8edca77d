using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in the next Update of one object
/// that survives scene loads.
/// </summary>
public class UnityThread : MonoBehaviour
{
    private static UnityThread instance = null;
    private static readonly List<Action> queue = new List<Action>();
    private readonly List<Action> running = new List<Action>();

    /// <summary>
    /// Creates the dispatcher once; later calls keep the existing one. visible only matters for
    /// the editor's hierarchy window.
    /// </summary>
    public static void initUnityThread(bool visible = false)
    {
        if (instance != null)
        {
            return;
        }

        var go = new GameObject("UnityThread");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<UnityThread>();
    }

    public static void executeInUpdate(Action action)
    {
        lock (queue)
        {
            queue.Add(action);
        }
    }

    void Update()
    {
        lock (queue)
        {
            running.AddRange(queue);
            queue.Clear();
        }

        foreach (var action in running)
        {
            action();
        }
        running.Clear();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
