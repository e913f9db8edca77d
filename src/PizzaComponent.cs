using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

/// <summary>
/// Asset holding how one topping is spawned and scaled on the 3D pizza; every property except
/// ComponentCode and Prefabs reads through to the shared details object.
/// </summary>
[CreateAssetMenu]
public class PizzaComponent : ScriptableObject, IComponentDetails, IServingWeightIndexer
{
    [SerializeField] private PizzaComponentDetails details;
    [SerializeField] public List<TransitionComponent> prefabs;

    // Scriptable objects are shared - without rework, that would mean the component code
    // would apply to all objects using the prefab. Until we get around to changing the
    // prefabs, the code needs to be stored in a non-shared instance.
    private string componentCode;

    /// <summary>
    /// Stored upper-cased, so comparisons against codes from other sources must not rely on
    /// original casing.
    /// </summary>
    public string ComponentCode
    {
        get { return componentCode; }
        // Throws on null, since ToUpper is called on the value.
        internal set { componentCode = value.ToUpper(); }
    }
    public ComponentType SpawnType { get { return details.SpawnType; } }
    public DistributionType DistributionType { get { return details.DistributionType; } }
    public LayerMask LayerMask { get { return details.LayerMask; } }
    public float SpawnClearance { get { return details.SpawnClearance; } }
    public float MinScale { get { return details.MinScale; } }
    public float MaxScale { get { return details.MaxScale; } }
    public float WeightPerItem { get { return details.WeightPerItem; } }
    public int Count { get { return details.Count; } }
    /// <summary>
    /// Indexes the serving weights list; index must be below Count or the list throws.
    /// </summary>
    public float this[int index]
    {
        get { return details[index]; }
    }

    public List<TransitionComponent> Prefabs
    {
        get { return prefabs; }
    }

    public List<float> ServingWeights
    {
        get { return details.ServingWeights; }
    }

    public List<string> ImplicitAdd
    {
        get { return details.ImplicitAdd; }
    }

    public PizzaComponentDetails Details { get { return details; } }

    /// <summary>
    /// Instantiate gives a separate asset instance, so the code set here stays off the shared
    /// original. The code goes through the property setter, so it is stored upper-cased.
    /// </summary>
    public PizzaComponent CloneAs(string componentCode)
    {
        var clone = Instantiate(this);
        clone.ComponentCode = componentCode;
        return clone;
    }
}

/// <summary>
/// Per-topping spawn settings; defaults set in the constructor apply only until the serializer
/// fills the fields.
/// </summary>
[Serializable]
public class PizzaComponentDetails : IComponentDetails, IServingWeightIndexer
{
    [SerializeField] ComponentType spawnType;            // General category of the topping.
    [SerializeField] DistributionType distributionType;  // Method used to distribute the topping across the surface.
    [SerializeField] LayerMask layerMask;                // Allows the topping to interact with other similar toppings.
    /// <summary>
    /// Used by the spawner; no range is enforced here.
    /// </summary>
    [SerializeField] float spawnClearance;
    [SerializeField] float minScale;
    [SerializeField] float maxScale;
    [SerializeField] float weightPerItem;
    [SerializeField] List<float> servingWeights;         // The number of items at each serving level.
    [SerializeField] List<string> implicitAdd;

    public PizzaComponentDetails()
    {
        // MinScale 1 and MaxScale 10 are not checked against each other, so a serialized asset can
        // hold min above max.
        minScale = 1;
        maxScale = 10;
        weightPerItem = 5;
        // Three default serving levels, so Count is 3 and this[2] is 2.0 unless overridden.
        servingWeights = new List<float> { 1.0f, 1.5f, 2.0f };
        implicitAdd = new List<string>();
    }

    public ComponentType SpawnType { get { return spawnType; } }
    public DistributionType DistributionType { get { return distributionType; } }
    public LayerMask LayerMask { get { return layerMask; } }
    public float SpawnClearance { get { return spawnClearance; } }
    public float MinScale { get { return minScale; } }
    public float MaxScale { get { return maxScale; } }
    public float WeightPerItem { get { return weightPerItem; } }

    public int Count { get { return servingWeights.Count; } }
    public float this[int index]
    {
        get { return servingWeights[index]; }
    }

    public List<float> ServingWeights
    {
        get { return servingWeights; }
    }

    public List<string> ImplicitAdd
    {
        get { return implicitAdd; }
    }

    /// <summary>
    /// MemberwiseClone copies value fields and the layer mask, but would share both lists; they are
    /// rebuilt so edits to the copy leave this instance alone.
    /// </summary>
    public PizzaComponentDetails GetCopy()
    {
        var clone = (PizzaComponentDetails)MemberwiseClone();
        clone.servingWeights = new List<float>(servingWeights.Count);
        foreach (var serving in servingWeights)
        {
            clone.servingWeights.Add(serving);
        }
        clone.implicitAdd = new List<string>(implicitAdd.Count);
        foreach (var item in implicitAdd)
        {
            clone.implicitAdd.Add(item);
        }
        return clone;
    }

}
