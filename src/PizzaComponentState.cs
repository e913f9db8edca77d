/*
 * Holds a pizza's crust, sauce and ordered toppings. Equality compares crust, sauce and each
 * topping position by position with the Topping != operator, so the same toppings in another order
 * are unequal.
 */
using System.Collections.Generic;

public class PizzaComponentState : System.IEquatable<PizzaComponentState>
{
    public Topping crust;
    public Topping sauce;

    public List<Topping> toppings = new List<Topping>();

    public void CopyFrom(PizzaComponentState other)
    {
        if (object.ReferenceEquals(this, other))
        {
            return;
        }

        crust = other.crust;
        sauce = other.sauce;

        // A list of another size is replaced and one of the same size is refilled in place; either
        // way the copy holds the same Topping values as the source.
        if (toppings.Count != other.toppings.Count)
        {
            toppings = new List<Topping>(other.toppings.Count);
        }

        toppings.Clear();

        for (int i = 0; i < other.toppings.Count; i++)
        {
            toppings.Add(other.toppings[i]);
        }
    }

    public bool Equals(PizzaComponentState other)
    {
        if (crust != other.crust || sauce != other.sauce || toppings.Count != other.toppings.Count)
        {
            return false;
        }

        for (int i = 0; i < toppings.Count; i++)
        {
            if (toppings[i] != other.toppings[i])
            {
                return false;
            }
        }

        return true;
    }
}
