/// <summary>
/// Component spawn type, clearance, scale range and per-item weight, plus indexed serving weights.
/// </summary>
public interface IComponentDetails : IServingWeightIndexer
{
  ComponentType SpawnType
  {
    get;
  }

  float SpawnClearance
  {
    get;
  }

  float MinScale
  {
    get;
  }

  float MaxScale
  {
    get;
  }

  float WeightPerItem
  {
    get;
  }
}
