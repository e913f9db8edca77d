/*
 * Promise-based view stack: Current, HasView and Count report its state, and each operation takes
 * TransitionOptions defaulting to None.
 */
using JetBrains.Annotations;
using Promises;

public interface IViewStack
{
  IView Current
  {
    get;
  }

  bool HasView
  {
    get;
  }

  int Count
  {
    get;
  }

  IPromise Push([NotNull] IView view, TransitionOptions options = TransitionOptions.None);
  IPromise Pop(TransitionOptions options = TransitionOptions.None);
  IPromise PopPush([NotNull] IView view, TransitionOptions options = TransitionOptions.None);
  IPromise PopTo([NotNull] IView view, TransitionOptions options = TransitionOptions.None);
  /// <summary>
  /// PopAll's view is marked CanBeNull, so unlike the other operations it may be omitted.
  /// </summary>
  IPromise PopAll([CanBeNull] IView view = null, TransitionOptions options = TransitionOptions.None);
}
