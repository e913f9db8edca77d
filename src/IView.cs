/*
 * View contract: a ViewState with a change event, will/did appear and disappear hooks, and an
 * interactable toggle.
 */
using System;

public interface IView : ITransitionable
{
  ViewState ViewState
  {
    get;
  }

  event Action<ViewState, ViewState> OnViewStateChanged;

  void ViewWillDisappear();
  void ViewDidDisappear();

  void ViewWillAppear();
  void ViewDidAppear();

  bool Interactable
  {
    get;
  }

  void SetInteractable(bool enabled);
}
