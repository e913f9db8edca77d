/// <summary>
/// Four view states, declared Out, TransitioningIn, In, TransitioningOut; zero means Out.
/// </summary>
public enum ViewState
{
  Out,
  TransitioningIn,
  In,
  TransitioningOut,
}
