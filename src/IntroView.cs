/// <summary>
/// Bound by the scene installer; nothing brings it in.
/// </summary>
public sealed class IntroView : View
{
}
