/*
 * Holds a pizza order being customised. The crusts, sauces and toppings of the product's default
 * size are read through PizzaChefDetails, indexed by lowercased code in three lookup maps, and
 * edited by the Add, Remove, Clear and Set methods, which raise change events. The constructor and
 * SetDefaultProduct take JSON snapshots, and Reset deserialises them to restore the order,
 * rebuilds the maps, and then fires ToppingChanged and OrderReset. MergeRemoteWeightData fills
 * missing serving data into both the live product and the default product and refreshes their
 * snapshots. The maps hold references into PizzaChefDetails, so they must be rebuilt whenever that
 * object is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;

public class PizzaModel : DataBinding.IBindable
{
    private readonly DataBinding.Binder binder;
    /// <summary>
    /// JSON snapshot of the order that Reset restores; it is refreshed when weights are merged or
    /// when a reset starts from scratch.
    /// </summary>
    private string originalPizzaChefDetails;
    /// <summary>
    /// JSON snapshot of the default product, deserialised into the order when Reset gets
    /// StartFromScratch.
    /// </summary>
    private string originalDefaultProduct;
    /// <summary>
    /// Maps a lowercased component code to the serving object inside PizzaChefDetails, so changing
    /// a serving looked up here changes the order itself.
    /// </summary>
    private Dictionary<string, ComponentServing> servingMap;
    /// <summary>
    /// Maps a lowercased code to the whole crust, sauce or topping rule set the component belongs
    /// to.
    /// </summary>
    private Dictionary<string, ComponentRules> rulesMap;
    private Dictionary<string, PizzaModel.Type> typeMap;
    /// <summary>
    /// Bit set of EasterEggFlags, cleared by Reset.
    /// </summary>
    private EasterEggFlags easterEggFlags;

    public PizzaModel(PizzaChefDetails pizzaChefDetails)
    {
        binder = new DataBinding.Binder(this);
        PizzaChefDetails = pizzaChefDetails;
        // Reset deserialises this snapshot back, which yields fresh objects instead of the ones
        // passed in.
        originalPizzaChefDetails = JsonConvert.SerializeObject(pizzaChefDetails);
        // GenerateMaps reads Crusts, Sauces and Toppings, so it must run after PizzaChefDetails is
        // assigned.
        GenerateMaps();
    }

    public event Action<PizzaModel> CrustChanged;
    public event Action<PizzaModel> SauceChanged;
    public event Action<PizzaModel> ToppingChanged;
    public event Action<PizzaModel> MaxToppingsReached;
    public event Action<PizzaModel, ResetOptions> OrderReset;

    public PizzaChefDetails PizzaChefDetails { get; private set; }

    public ProductDetails DefaultProduct { get; private set; }

    /// <summary>
    /// Rules always come from the default size, so this is null for a product without sizes; Sauces
    /// and Toppings follow the same pattern.
    /// </summary>
    public ComponentRules Crusts
    {
        get
        {
            if (!HasSizes)
            {
                return null;
            }
            return PizzaChefDetails.Product.GetDefaultSize().Crusts;
        }
    }

    public ComponentRules Sauces
    {
        get
        {
            if (!HasSizes)
            {
                return null;
            }
            return PizzaChefDetails.Product.GetDefaultSize().Sauces;
        }
    }

    public ComponentRules Toppings
    {
        get
        {
            if (!HasSizes)
            {
                return null;
            }
            return PizzaChefDetails.Product.GetDefaultSize().Toppings;
        }
    }

    public bool HasDefaultProduct
    {
        get { return DefaultProduct != null; }
    }

    public bool HasMultipleSizes
    {
        get { return PizzaChefDetails.Product.Sizes.Count > 1; }
    }

    public bool HasExtraLargeSize
    {
        get
        {
            if (!HasMultipleSizes)
            {
                return false;
            }
            return PizzaChefDetails.Product.GetSize(PizzaSize.ExtraLarge) != null;
        }
    }

    /// <summary>
    /// The order counts as extra large once any crust of the ExtraLarge size has a positive
    /// quantity, which UpgradeExtraLarge sets; it is false when that size does not exist.
    /// </summary>
    public bool IsExtraLarge
    {
        get
        {
            ProductSize extraLarge = PizzaChefDetails.Product.GetSize(PizzaSize.ExtraLarge);
            if (extraLarge == null)
            {
                return false;
            }
            return extraLarge.Crusts.Components.Any(x => x.Quantity > 0);
        }
    }

    /// <summary>
    /// True only if every topping of the default product's first size has a Serving, and so does
    /// every current topping listed in RecipeComponents; toppings outside the recipe are not
    /// checked, and a missing default product or missing sizes gives false.
    /// </summary>
    public bool HasToppingWeights
    {
        get
        {
            if (!HasSizes)
            {
                return false;
            }
            if (DefaultProduct == null)
            {
                return false;
            }
            if (!DefaultProduct.HasSizes())
            {
                return false;
            }
            foreach (ComponentServing defaultTopping in DefaultProduct.Sizes[0].Toppings.Components)
            {
                if (defaultTopping.Serving == null)
                {
                    return false;
                }
            }
            foreach (ComponentServing topping in Toppings.Components)
            {
                if (!RecipeComponents.Any(x => x.ComponentCode == topping.ComponentCode))
                {
                    continue;
                }
                if (topping.Serving == null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Lazy iterator re-evaluated on each enumeration, yielding toppings with a positive quantity
    /// in rule order.
    /// </summary>
    public IEnumerable<ComponentServing> CurrentToppings
    {
        get
        {
            if (!HasSizes)
            {
                yield break;
            }
            ComponentRules toppings = Toppings;
            foreach (ComponentServing item in toppings.Components)
            {
                if (item.Quantity > 0)
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// Only Available and New count as available; any other status gives false.
    /// </summary>
    public bool ItemIsAvaliable(ComponentServing item)
    {
        switch (item.Status)
        {
            case MenuEntryStatus.Available:
            case MenuEntryStatus.New:
                return true;
            default:
                return false;
        }
    }

    public ComponentServing CurrentCrust
    {
        get
        {
            if (!HasSizes)
            {
                return null;
            }
            // First crust with a positive quantity, or null when none is selected.
            return Crusts.Components.FirstOrDefault(x => x.Quantity > 0);
        }
    }

    public void SetDefaultProduct(ProductDetails defaultProduct)
    {
        // The snapshot fixes the state at this call, so StartFromScratch restores it and not later
        // edits to the object.
        DefaultProduct = defaultProduct;
        originalDefaultProduct = JsonConvert.SerializeObject(defaultProduct);
    }

    public ComponentServing CurrentSauce
    {
        get
        {
            if (!HasSizes)
            {
                return null;
            }
            return Sauces.Components.FirstOrDefault(x => x.Quantity > 0);
        }
    }

    /// <summary>
    /// Keys are lowercased, so lookups are case-insensitive; a code repeated across crusts, sauces
    /// and toppings throws in ToDictionary. A product without sizes gets empty maps.
    /// </summary>
    private void GenerateMaps()
    {
        if (!HasSizes)
        {
            servingMap = new Dictionary<string, ComponentServing>();
            rulesMap = new Dictionary<string, ComponentRules>();
            typeMap = new Dictionary<string, PizzaModel.Type>();
            return;
        }

        // The values are the serving objects themselves, so edits made through GetComponentServing
        // reach PizzaChefDetails and show up in ToJson.
        servingMap = Crusts.Components
            .Concat(Sauces.Components)
            .Concat(Toppings.Components)
            .ToDictionary(x => x.ComponentCode.ToLower());

        // Each component is paired with the rule set of its category, so
        // GetComponentRules(code).Max is the limit for that whole category.
        rulesMap = Crusts.Components.ToDictionary(x => x.ComponentCode, x => Crusts)
            .Concat(Sauces.Components.ToDictionary(x => x.ComponentCode, x => Sauces))
            .Concat(Toppings.Components.ToDictionary(x => x.ComponentCode, x => Toppings))
            .ToDictionary(x => x.Key.ToLower(), x => x.Value);

        typeMap = Crusts.Components.ToDictionary(x => x.ComponentCode, x => PizzaModel.Type.Crust)
            .Concat(Sauces.Components.ToDictionary(x => x.ComponentCode, x => PizzaModel.Type.Sauce))
            .Concat(Toppings.Components.ToDictionary(x => x.ComponentCode, x => PizzaModel.Type.Topping))
            .ToDictionary(x => x.Key.ToLower(), x => x.Value);
    }

    /// <summary>
    /// Sets quantity 1 on the ExtraLarge crust whose code matches the current crust, ignoring case,
    /// which makes IsExtraLarge true and switches ProductSizeCode; without a matching crust nothing
    /// changes, and no event is raised. It needs an ExtraLarge size and a current crust.
    /// </summary>
    public void UpgradeExtraLarge()
    {
        ProductSize extraLarge = PizzaChefDetails.Product.GetSize(PizzaSize.ExtraLarge);
        ComponentServing crust = extraLarge.Crusts.Components.FirstOrDefault(x => x.ComponentCode.Equals(CurrentCrust.ComponentCode, StringComparison.InvariantCultureIgnoreCase));
        if (crust == null)
        {
            return;
        }
        crust.Quantity = 1;
    }

    public bool HasEasterEggFlag(EasterEggFlags flag)
    {
        // True only when every bit of flag is set: Avocado|Bacon (3) needs both bits, and a flag
        // of 0 always gives true.
        return (easterEggFlags & flag) == flag;
    }

    /// <summary>
    /// With enable false, only the given bits are cleared and the others stay set.
    /// </summary>
    public void SetEasterEggFlag(EasterEggFlags flag, bool enable = true)
    {
        if (enable)
        {
            easterEggFlags |= flag;
        }
        else
        {
            easterEggFlags &= ~flag;
        }
    }

    /// <summary>
    /// Lookups ignore case because the keys were lowercased; an unknown code throws
    /// KeyNotFoundException, as in GetComponentRules and GetComponentType.
    /// </summary>
    public ComponentServing GetComponentServing(string componentCode)
    {
        return servingMap[componentCode.ToLower()];
    }

    /// <summary>
    /// Non-throwing check to use before the lookup methods when a code may not belong to this
    /// product.
    /// </summary>
    public bool ModelContainsComponent(string code)
    {
        return servingMap.ContainsKey(code.ToLower());
    }

    public ComponentRules GetComponentRules(string componentCode)
    {
        return rulesMap[componentCode.ToLower()];
    }

    public PizzaModel.Type GetComponentType(string componentCode)
    {
        return typeMap[componentCode.ToLower()];
    }

    /// <summary>
    /// Returns the current edited state, or an empty string when there are no details.
    /// </summary>
    public string ToJson()
    {
        if (PizzaChefDetails == null)
        {
            return string.Empty;
        }
        return JsonConvert.SerializeObject(PizzaChefDetails);
    }

    public DataBinding.IBinding<T> Bind<T>(string name)
    {
        return binder.Bind<T>(name);
    }

    /// <summary>
    /// When name is omitted, CallerMemberName fills it with the calling member's name; Quantity
    /// passes its name explicitly.
    /// </summary>
    public void NotifyChanged<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        binder.NotifyChanged(value, name);
    }

    /// <summary>
    /// Sums the quantities of topping entries only, using typeMap to skip crusts and sauces;
    /// mushrooms at 2 and ham at 1 give 3.
    /// </summary>
    public int ToppingCount
    {
        get
        {
            int count = 0;
            foreach (KeyValuePair<string, ComponentServing> entry in servingMap)
            {
                if (GetComponentType(entry.Value.ComponentCode) == PizzaModel.Type.Topping)
                {
                    count += entry.Value.Quantity;
                }
            }
            return count;
        }
    }

    public bool AddTopping(string code)
    {
        ComponentServing serving = GetComponentServing(code);
        // The cap is the topping category's Max across all toppings and is checked before adding;
        // at the cap the method returns false with no event.
        if (ToppingCount >= GetComponentRules(code).Max)
        {
            return false;
        }
        int previousQuantity = serving.Quantity;
        // Each topping is also capped at MaxOfEach: with MaxOfEach 2, a quantity of 2 stays 2 and
        // the method returns false without raising ToppingChanged.
        serving.Quantity = Mathf.Min(serving.Quantity + 1, Toppings.MaxOfEach);
        if (previousQuantity != serving.Quantity)
        {
            ToppingChanged.SafeInvoke(this);
            return true;
        }
        return false;
    }

    public bool RemoveTopping(string code)
    {
        ComponentServing serving = GetComponentServing(code);
        int previousQuantity = serving.Quantity;
        // The quantity never drops below 0, so removing an absent topping returns false and raises
        // no event.
        serving.Quantity = Mathf.Max(serving.Quantity - 1, 0);
        if (previousQuantity != serving.Quantity)
        {
            ToppingChanged.SafeInvoke(this);
            return true;
        }
        return false;
    }

    public bool ClearTopping(string code)
    {
        ComponentServing serving = GetComponentServing(code);
        int previousQuantity = serving.Quantity;
        // Drops the whole quantity in one step, so at most one ToppingChanged fires however many
        // portions there were.
        serving.Quantity = 0;
        if (previousQuantity != serving.Quantity)
        {
            ToppingChanged.SafeInvoke(this);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes the crust matching code, ignoring case, the only one with quantity 1 and zeroes the
    /// rest. The event fires and true is returned only when the matching crust was not already 1,
    /// so zeroing other crusts alone does not count as a change; an unknown code zeroes every crust
    /// and returns false.
    /// </summary>
    public bool SetCrust(string code)
    {
        ComponentRules crusts = Crusts;
        bool changed = false;
        foreach (ComponentServing crust in crusts.Components)
        {
            if (!string.Equals(crust.ComponentCode, code, StringComparison.OrdinalIgnoreCase))
            {
                crust.Quantity = 0;
                continue;
            }
            int previousQuantity = crust.Quantity;
            crust.Quantity = 1;
            if (previousQuantity != crust.Quantity)
            {
                CrustChanged.SafeInvoke(this);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Follows the same rules as SetCrust, applied to sauces.
    /// </summary>
    public bool SetSauce(string code)
    {
        ComponentRules sauces = Sauces;
        bool changed = false;
        foreach (ComponentServing sauce in sauces.Components)
        {
            if (!string.Equals(sauce.ComponentCode, code, StringComparison.OrdinalIgnoreCase))
            {
                sauce.Quantity = 0;
                continue;
            }
            int previousQuantity = sauce.Quantity;
            sauce.Quantity = 1;
            if (previousQuantity != sauce.Quantity)
            {
                SauceChanged.SafeInvoke(this);
                changed = true;
            }
        }
        return changed;
    }

    public void Reset(ResetOptions options)
    {
        // Deserialising creates new objects, so the maps are rebuilt below; servings fetched
        // before the reset no longer belong to the order.
        PizzaChefDetails = JsonConvert.DeserializeObject<PizzaChefDetails>(originalPizzaChefDetails);
        // StartFromScratch swaps in the default product snapshot and makes the result the new
        // baseline for later resets.
        if (EnumExtensions.HasFlag(options, ResetOptions.StartFromScratch))
        {
            PizzaChefDetails.Product = JsonConvert.DeserializeObject<ProductDetails>(originalDefaultProduct);
            originalPizzaChefDetails = JsonConvert.SerializeObject(PizzaChefDetails);
        }
        // Other options keep the quantity stored in the snapshot; assigning Quantity here also
        // notifies bindings.
        if (EnumExtensions.HasFlag(options, ResetOptions.StartOver) || EnumExtensions.HasFlag(options, ResetOptions.StartFromScratch))
        {
            Quantity = 1;
        }
        GenerateMaps();
        // ToppingChanged fires before the flags are cleared, and OrderReset fires last, so its
        // handlers see the cleared flags and the rebuilt maps.
        ToppingChanged.SafeInvoke(this);
        easterEggFlags = 0;
        OrderReset.SafeInvoke(this, options);
    }

    /// <summary>
    /// Finds the current product and the default product by code in data, ignoring case. For each
    /// match with sizes, it fills serving data from the match's first size and refreshes that
    /// snapshot so Reset keeps the merged weights; DefaultProduct must be set.
    /// </summary>
    public void MergeRemoteWeightData(List<ProductDetails> data)
    {
        ProductDetails remoteProduct = data.FirstOrDefault(x => x.ProductCode.Equals(ProductCode, StringComparison.InvariantCultureIgnoreCase));
        ProductDetails remoteDefaultProduct = data.FirstOrDefault(x => x.ProductCode.Equals(DefaultProduct.ProductCode, StringComparison.InvariantCultureIgnoreCase));
        if (remoteProduct != null && remoteProduct.HasSizes())
        {
            Merge(Toppings, remoteProduct.Sizes[0].Toppings);
            originalPizzaChefDetails = JsonConvert.SerializeObject(PizzaChefDetails);
        }
        if (remoteDefaultProduct != null && remoteDefaultProduct.HasSizes())
        {
            Merge(DefaultProduct.Sizes[0].Toppings, remoteDefaultProduct.Sizes[0].Toppings);
            originalDefaultProduct = JsonConvert.SerializeObject(DefaultProduct);
        }
    }

    private void Merge(ComponentRules source, ComponentRules recipe)
    {
        // Duplicate component codes in source make ToDictionary throw.
        Dictionary<string, ComponentServing> sourceMap = source.Components.ToDictionary(x => x.ComponentCode);
        foreach (ComponentServing recipeServing in recipe.Components)
        {
            ComponentServing sourceServing = null;
            // Serving is filled only where it is null, so existing weights are never overwritten,
            // and recipe components missing from source are skipped.
            if (sourceMap.TryGetValue(recipeServing.ComponentCode, out sourceServing) && sourceServing.Serving == null)
            {
                sourceServing.Serving = recipeServing.Serving;
            }
        }
    }

    public ProductConfiguration GetProductConfiguration()
    {
        return new ProductConfiguration(this);
    }

    public string CountryCode
    {
        get { return PizzaChefDetails.Product.CountryCode; }
    }

    public string ProductCode
    {
        get { return PizzaChefDetails.Product.ProductCode; }
    }

    public string OverrideProductCode
    {
        get { return PizzaChefDetails.Product.OverrideProductCode; }
    }

    public string Name
    {
        get { return PizzaChefDetails.Product.Name; }
    }

    public int Quantity
    {
        get { return PizzaChefDetails.Product.Quantity; }
        set
        {
            PizzaChefDetails.Product.Quantity = value;
            NotifyChanged(value, "Quantity");
        }
    }

    public int MaxQuantity
    {
        get { return PizzaChefDetails.Product.MaxQuantity; }
    }

    public bool PizzaChefEnabled
    {
        get { return PizzaChefDetails.Product.PizzaChefEnabled; }
    }

    public bool HalfnHalfEnabled
    {
        get { return PizzaChefDetails.Product.HalfnHalfEnabled; }
    }

    public bool IsEditable
    {
        get { return PizzaChefDetails.Product.IsEditable(); }
    }

    public bool HasOptions
    {
        get { return PizzaChefDetails.Product.HasOptions(); }
    }

    public bool HasSizes
    {
        get { return PizzaChefDetails.Product.HasSizes(); }
    }

    public List<ProductRecipeComponent> RecipeComponents
    {
        get { return PizzaChefDetails.Product.RecipeComponents; }
    }

    /// <summary>
    /// Returns the ExtraLarge size code once the order is upgraded, and the default size code
    /// otherwise.
    /// </summary>
    public string ProductSizeCode
    {
        get
        {
            if (IsExtraLarge)
            {
                return PizzaChefDetails.Product.GetSize(PizzaSize.ExtraLarge).Size;
            }
            return PizzaChefDetails.Product.GetDefaultSize().Size;
        }
    }

    /// <summary>
    /// With the Conditional attribute, calls run only in builds that define DEBUG_PIZZA_MODEL.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PIZZA_MODEL")]
    private void Log(string message)
    {
        UnityEngine.Debug.Log("Pizza Model: " + message);
    }

    /// <summary>
    /// Each value is a distinct bit, so flags combine with | and are tested with HasEasterEggFlag.
    /// </summary>
    [Flags]
    public enum EasterEggFlags
    {
        Avocado = 1,
        Bacon = 2,
        Pineapple = 4,
        Fire = 8,
    }

    /// <summary>
    /// Category returned by GetComponentType for a component code.
    /// </summary>
    public enum Type
    {
        Crust = 0,
        Sauce = 1,
        Topping = 2,
    }
}

public static class PizzaSizeExtension
{
    /// <summary>
    /// Any size other than ExtraLarge, including unlisted values, returns the Large string.
    /// </summary>
    public static string GetName(this PizzaSize value)
    {
        switch (value)
        {
            case PizzaSize.Large:
                return "Pizza.Large";
            case PizzaSize.ExtraLarge:
                return "Pizza.ExtraLarge";
            default:
                return "Pizza.Large";
        }
    }
}
