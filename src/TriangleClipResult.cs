/// <summary>
/// Four triangle clipping outcomes: Culled, Triangle, ConvexQuad or Error.
/// </summary>
public enum TriangleClipResult
{
  Culled,
  Triangle,
  ConvexQuad,
  Error,
}
