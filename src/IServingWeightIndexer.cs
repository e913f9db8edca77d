/// <summary>
/// Read-only float values by integer position, with a Count.
/// </summary>
public interface IServingWeightIndexer
{
  float this[int index]
  {
    get;
  }

  int Count
  {
    get;
  }
}
