/// <summary>
/// Nine pizza component kinds, from Base to ToppingFlake; zero means Base.
/// </summary>
public enum ComponentType
{
  Base,
  Sauce,
  Cheese,
  ToppingFixed,
  ToppingFixedBucket,
  ToppingPhysics,
  ToppingPhysicsBucket,
  ToppingSauce,
  ToppingFlake,
}
