/*
 * Holds a component code and a quantity copied from a ComponentServing, and compares toppings by
 * value, so two are equal only when both code and quantity match.
 */
using Belremex.Common.Rest.Api;
using System;

public struct Topping : IEquatable<Topping>
{
    public string ComponentCode;
    public int Quantity;

    public Topping(ComponentServing componentServing)
    {
        ComponentCode = componentServing.ComponentCode;
        Quantity = componentServing.Quantity;
    }

    public override bool Equals(object obj)
    {
        return obj is Topping && Equals((Topping)obj);
    }

    public bool Equals(Topping other)
    {
        // String == compares contents, so two null codes count as equal.
        return ComponentCode == other.ComponentCode
            && Quantity == other.Quantity;
    }

    public override int GetHashCode()
    {
        // A null code hashes as 0, so equal toppings always get equal hashes.
        return (ComponentCode != null ? ComponentCode.GetHashCode() : 0)
            ^ Quantity.GetHashCode();
    }

    public static bool operator ==(Topping x, Topping y)
    {
        // Repeats the field test in Equals, so both must be changed together.
        return x.ComponentCode == y.ComponentCode
            && x.Quantity == y.Quantity;
    }

    public static bool operator !=(Topping x, Topping y)
    {
        return !(x == y);
    }
}
