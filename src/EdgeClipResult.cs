/// <summary>
/// Three outcomes of clipping an edge: Culled, Clipped or Retained.
/// </summary>
public enum EdgeClipResult
{
  Culled,
  Clipped,
  Retained,
}
