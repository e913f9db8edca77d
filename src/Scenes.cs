/// <summary>
/// An integer id and a name string for each of the two scenes.
/// </summary>
public static class Scenes
{
  public const int BootstrapId = 0;
  public const string Bootstrap = "00_Bootstrap";

  public const int PizzaChefId = 1;
  public const string PizzaChef = "01_PizzaChef";
}
