/// <summary>
/// Looks up a PizzaComponent by its string name.
/// </summary>
public interface IPizzaComponentService
{
  PizzaComponent GetPizzaComponent(string name);
}
