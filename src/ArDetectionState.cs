/// <summary>
/// Three AR detection results; Unknown is the zero default.
/// </summary>
public enum ArDetectionState
{
  Unknown,
  NotSupported,
  Supported,
}
