using System;
using System.Collections.Generic;
using Belremex;
using Promises;
using UnityEngine;

/// <summary>
/// Pairs a spawned topping object with the component it came from.
/// </summary>
public class ToppingReference
{
    public GameObject gameObject;
    public PizzaComponent component;
    
    public ToppingReference()
    {
    }
}

/// <summary>
/// Lets a coroutine yield until an async chain reports Done. The chain never fails out, so if Done
/// never fires the coroutine waits forever.
/// </summary>
public class WaitForAsync : CustomYieldInstruction
{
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

    /// <summary>
    /// Reuses a component that is already loaded when its code matches, ignoring case. Otherwise it
    /// loads the component from the asset service and waits until it arrives.
    /// </summary>
    public WaitForPizzaComponent(List<ToppingReference> toppingRefs, AssetService assetService, string componentCode)
    {
        // Entries with a null component would throw here.
        var toppingRef = toppingRefs.Find(t => t.component.ComponentCode.Equals(componentCode, StringComparison.OrdinalIgnoreCase));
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
