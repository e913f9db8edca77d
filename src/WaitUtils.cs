/*
 * Coroutine helpers. ToppingReference pairs a game object with its pizza component. Three
 * CustomYieldInstructions keep a coroutine waiting until an async chain finishes, a pizza
 * component is found locally or loaded, or a promise completes. Each finishes only through the
 * callback it registers. WaitUtils adds timed and conditional waits as extension methods on any
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belremex;
using Promises;
using UnityEngine;

public class ToppingReference
{
    public GameObject gameObject;
    public PizzaComponent component;
    
    public ToppingReference()
    {
    }
}

public class WaitForAsync : CustomYieldInstruction
{
    /// <summary>
    /// Set only by the Done callback; if the operation never completes, the coroutine waits
    /// forever.
    /// </summary>
    private bool done = false;

    override public bool keepWaiting
    {
        get { return !done; }
    }

    public WaitForAsync(IAsyncChain asyncOperation)
    {
        asyncOperation.Done(() => done = true);
    }
}

public class WaitForPizzaComponent : CustomYieldInstruction
{
    public PizzaComponent component { get; private set; }
    private bool done = false;

    override public bool keepWaiting
    {
        get { return !done; }
    }

    public WaitForPizzaComponent(List<ToppingReference> toppingRefs, AssetService assetService, string componentCode)
    {
        // Takes the first reference whose code matches ignoring case. A cached component finishes
        // the wait at once without calling the asset service.
        var toppingRef = toppingRefs.Find(t => t.component.ComponentCode.Equals(componentCode, StringComparison.OrdinalIgnoreCase));
        // Stays null until the asset service's callback supplies the component, so read it only
        // after the wait ends.
        component = toppingRef != null ? toppingRef.component : null;

        if (component == null)
        {
            assetService
                .GetPizzaComponentAsync(componentCode)
                .Done((p) =>
                                            {
                                                component = p;
                                                done = true;
                                            });
        }
        else
        {
            done = true;
        }
    }
}

public class WaitForPromise: CustomYieldInstruction
{
    private bool done = false;

    override public bool keepWaiting
    {
        get { return !done; }
    }

    public WaitForPromise(IPromise promise)
    {
        promise.Done(() => done = true);

    }
}

/// <summary>
/// Waits and coroutines for any object: a MonoBehaviour runs them itself, so they stop with it;
/// anything else runs them on one hidden object that survives scene loads.
/// </summary>
public static class WaitUtils
{
    /// <summary>
    /// Created on the first call from a non-MonoBehaviour owner and reused afterwards; it is
    /// recreated if it was destroyed, since Unity's null check then reports it as null.
    /// </summary>
    private static WaitUtilsRunner runner = null;

    public static Coroutine WaitFor(this object owner, float seconds, Action action)
    {
        // WaitForSeconds uses scaled time, so a zero time scale delays the action indefinitely.
        return owner.StartRoutine(WaitForRoutine(seconds, action));
    }

    /// <summary>
    /// The condition is checked at once and then once a frame; the action runs once, when it holds.
    /// </summary>
    public static Coroutine WaitUntil(this object owner, Func<bool> condition, Action action)
    {
        return owner.StartRoutine(WaitUntilRoutine(condition, action));
    }

    public static Coroutine StartRoutine(this object owner, IEnumerator routine)
    {
        var behaviour = owner as MonoBehaviour;
        // Unity's overloaded null check treats a destroyed MonoBehaviour as null, so its routines
        // go to the shared runner instead.
        if (behaviour != null)
        {
            return behaviour.StartCoroutine(routine);
        }

        if (runner == null)
        {
            var go = new GameObject("WaitUtils");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<WaitUtilsRunner>();
        }
        return runner.StartCoroutine(routine);
    }

    private static IEnumerator WaitForRoutine(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action.SafeInvoke();
    }

    private static IEnumerator WaitUntilRoutine(Func<bool> condition, Action action)
    {
        // StartCoroutine runs a routine up to its first yield at once, so when the condition
        // already holds, the action runs before WaitUntil returns.
        while (!condition())
        {
            yield return null;
        }
        action.SafeInvoke();
    }
}

/// <summary>
/// Hosts the coroutines WaitUtils starts for objects that are not MonoBehaviours.
/// </summary>
public class WaitUtilsRunner : MonoBehaviour
{
}
