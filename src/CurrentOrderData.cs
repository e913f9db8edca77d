/*
 * Wraps a PizzaChefDetails order given at construction, replaceable through Data.
 */
using Belremex.Common.Rest.Api;

public class CurrentOrderData
{
    public CurrentOrderData(PizzaChefDetails data)
    {
        this.Data = data;
    }

    public PizzaChefDetails Data { get; set; }
}
