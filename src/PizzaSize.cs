/// <summary>
/// Two pizza sizes, Large or ExtraLarge; zero means Large.
/// </summary>
public enum PizzaSize
{
  Large,
  ExtraLarge,
}
