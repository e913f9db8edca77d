/// <summary>
/// String constants for Unity's built-in tags. Each must match the tag name exactly, since tags are
/// compared as strings.
/// </summary>
public static class Tags
{
  public const string Untagged = "Untagged";
  public const string Respawn = "Respawn";
  public const string Finish = "Finish";
  public const string EditorOnly = "EditorOnly";
  public const string MainCamera = "MainCamera";
  public const string Player = "Player";
  public const string GameController = "GameController";
}
