/// <summary>
/// Holds a nested Level enum whose only member is Mobile.
/// </summary>
public static class Quality
{
  public enum Level
  {
    Mobile,
  }
}
