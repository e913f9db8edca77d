/*
 * Promise-returning transitions with an instant flag, plus a flag for disabling interaction.
 */
using Promises;

public interface ITransitionable
{
  bool DisableInteractionForTransition
  {
    get;
  }

  IPromise TransitionIn(bool instant = false);
  IPromise TransitionOut(bool instant = false);
}
