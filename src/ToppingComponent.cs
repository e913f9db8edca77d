using UnityEngine;

public struct ToppingComponent
{
    public Topping topping;
    public PizzaComponent pizzaComponent;

    /// <summary>
    /// Cheese always spawns one item when its quantity is above zero. Other toppings spawn
    /// ceil(serving weight / weight per item), e.g. 50 / 15 gives 4. The quantity is used as a
    /// 1-based index into ServingWeights, so it must not be larger than that list.
    /// </summary>
    public int SpawnCount => pizzaComponent.SpawnType == ComponentType.Cheese ? (topping.Quantity > 0 ? 1 : 0) : (topping.Quantity > 0 ? Mathf.CeilToInt(pizzaComponent.ServingWeights[topping.Quantity - 1] / pizzaComponent.WeightPerItem) : 0);

    //Gets a random item from the pizza component prefab list
    //Returns null if no gameobject is found. can be used as a size check
    public GameObject GetRandomPrefab()
    {
        //no prefabs to get
        if(pizzaComponent.prefabs.Count == 0)
        {
            return null;
        }

        // Random.Range with int arguments leaves out the upper bound, so every index in the list
        // can be picked.
        TransitionComponent t = pizzaComponent.prefabs[Random.Range(0, pizzaComponent.prefabs.Count)];

        if(t == null)
        {
            return null;
        }

        return t.gameObject;
    }
}
