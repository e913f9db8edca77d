/*
 * Gathers pizza configurations for one order item and serializes them, with that item's id, as
 * JSON.
 */
using System.Collections.Generic;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;

public class ProductCart
{
    private string orderItemId;
    private readonly List<ProductConfiguration> items = new List<ProductConfiguration>();

    public bool HasItems => items.Count > 0;

    /// <summary>
    /// Empties the list so items from an earlier order item never carry over.
    /// </summary>
    public void Init(string orderItemId)
    {
        items.Clear();
        this.orderItemId = orderItemId;
    }

    public void Add(PizzaModel pizza)
    {
        items.Add(new ProductConfiguration(pizza));
    }

    public void Clear()
    {
        items.Clear();
    }

    public string ToJson()
    {
        // Writes an object with "items" and "orderItemId" properties.
        return JsonConvert.SerializeObject(new { items, orderItemId });
    }
}
