/// <summary>
/// Layer indices: 0 to 5 match Unity's built-in layers and 8 to 11 are project layers. A LayerMask
/// needs 1 &lt;&lt; index.
/// </summary>
public static class Layers
{
  public const int Default = 0;
  public const int TransparentFX = 1;
  public const int IgnoreRaycast = 2;
  public const int Water = 4;
  public const int UI = 5;
  public const int Ingredient = 8;
  public const int NGUI = 9;
  public const int Crust = 10;
  public const int SauceBase = 11;
}
