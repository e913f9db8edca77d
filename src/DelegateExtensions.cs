using System;

/// <summary>
/// Invokes a delegate only when it has a target, so an event with no handlers is skipped.
/// </summary>
public static class DelegateExtensions
{
    public static void SafeInvoke(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void SafeInvoke<T>(this Action<T> action, T value)
    {
        if (action != null)
        {
            action(value);
        }
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 value1, T2 value2)
    {
        if (action != null)
        {
            action(value1, value2);
        }
    }
}
