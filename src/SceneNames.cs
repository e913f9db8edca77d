/// <summary>
/// Two scene identifiers: Bootstrap is 0 and PizzaChef is 1.
/// </summary>
public enum SceneNames
{
  Bootstrap,
  PizzaChef,
}
