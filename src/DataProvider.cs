using System;
using System.Collections.Generic;

/// <summary>
/// Holds callbacks until data is provided, then hands it to each of them once; a callback
/// registered after that gets the latest data at once.
/// </summary>
public class DataProvider<T> : IAsyncDataProvider<T>, IProvider<T>
{
    private readonly List<Action<T>> callbacks = new List<Action<T>>();
    private bool hasData = false;
    private T data;

    public void OnData(Action<T> callback)
    {
        if (hasData)
        {
            callback.SafeInvoke(data);
            return;
        }

        callbacks.Add(callback);
    }

    public void Provide(T data)
    {
        this.data = data;
        hasData = true;

        // Copied and cleared first, so a callback that registers again waits for nothing.
        var waiting = callbacks.ToArray();
        callbacks.Clear();
        foreach (var callback in waiting)
        {
            callback.SafeInvoke(data);
        }
    }
}
