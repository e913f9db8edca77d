using System.Collections.Generic;
using Promises;
using Zenject;

/// <summary>
/// The screen stack: only the top view is in. Each change takes the old top out and brings the
/// new top in, together, or one after the other with Sequential. Starts with the loading view.
/// </summary>
public class Screens : IViewStack, IInitializable
{
    [Inject]
    private LoadingView loadingView;

    private readonly List<IView> stack = new List<IView>();

    public IView Current
    {
        get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
    }

    public bool HasView
    {
        get { return stack.Count > 0; }
    }

    public int Count
    {
        get { return stack.Count; }
    }

    public void Initialize()
    {
        Push(loadingView);
    }

    public IPromise Push(IView view, TransitionOptions options = TransitionOptions.None)
    {
        var previous = Current;
        stack.Add(view);
        return Swap(previous, view, options);
    }

    /// <summary>
    /// Popping an empty stack does nothing.
    /// </summary>
    public IPromise Pop(TransitionOptions options = TransitionOptions.None)
    {
        var previous = Current;
        if (stack.Count > 0)
        {
            stack.RemoveAt(stack.Count - 1);
        }
        return Swap(previous, Current, options);
    }

    public IPromise PopPush(IView view, TransitionOptions options = TransitionOptions.None)
    {
        var previous = Current;
        if (stack.Count > 0)
        {
            stack.RemoveAt(stack.Count - 1);
        }
        stack.Add(view);
        return Swap(previous, view, options);
    }

    /// <summary>
    /// Pops until view is on top; a view not on the stack is left alone on it.
    /// </summary>
    public IPromise PopTo(IView view, TransitionOptions options = TransitionOptions.None)
    {
        var previous = Current;
        var index = stack.LastIndexOf(view);
        if (index < 0)
        {
            stack.Clear();
            stack.Add(view);
        }
        else
        {
            stack.RemoveRange(index + 1, stack.Count - index - 1);
        }
        return Swap(previous, view, options);
    }

    /// <summary>
    /// Empties the stack, and leaves view alone on it when one is given.
    /// </summary>
    public IPromise PopAll(IView view = null, TransitionOptions options = TransitionOptions.None)
    {
        var previous = Current;
        stack.Clear();
        if (view != null)
        {
            stack.Add(view);
        }
        return Swap(previous, view, options);
    }

    private static IPromise Swap(IView from, IView to, TransitionOptions options)
    {
        var promise = Promise.Create();
        if (from == to)
        {
            promise.Resolve();
            return promise;
        }

        var inInstant = (options & TransitionOptions.InInstant) != 0;
        var outInstant = (options & TransitionOptions.OutInstant) != 0;
        var pending = 2;
        System.Action finished = () =>
        {
            pending--;
            if (pending == 0)
            {
                promise.Resolve();
            }
        };

        if ((options & TransitionOptions.Sequential) != 0)
        {
            TransitionOut(from, outInstant).Done(() =>
            {
                finished();
                TransitionIn(to, inInstant).Done(finished);
            });
        }
        else
        {
            TransitionOut(from, outInstant).Done(finished);
            TransitionIn(to, inInstant).Done(finished);
        }
        return promise;
    }

    private static IPromise TransitionOut(IView view, bool instant)
    {
        return view != null ? view.TransitionOut(instant) : Resolved();
    }

    private static IPromise TransitionIn(IView view, bool instant)
    {
        return view != null ? view.TransitionIn(instant) : Resolved();
    }

    private static IPromise Resolved()
    {
        var promise = Promise.Create();
        promise.Resolve();
        return promise;
    }
}
