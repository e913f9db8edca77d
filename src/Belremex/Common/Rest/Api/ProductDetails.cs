/*
 * Defines the data shapes for products from the menu REST API, plus the few rules that are
 * computed from them. A ProductDetails holds its sizes. Each ProductSize holds ComponentRules for
 * crusts, sauces, toppings and options, and each of those holds ComponentServing entries.
 * Editability, options and pasta detection are worked out from those nested lists, and every step
 * tolerates null collections. ProductConfiguration turns a PizzaModel into one crust and one
 * portion. ObjectWithStatus lets sizes and servings keep a status that only moves up the enum
 * order. ProductDetailsExtension finds a size by name, and results are memoised per product
 * instance in a static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belremex.Common.Rest.Api
{
    /// <summary>
    /// Every predicate below returns false when the collection it inspects is null, so callers can
    /// test before touching Sizes or AvailableBasePortions.
    /// </summary>
    public class ProductDetails
    {
        public string OrderItemId { get; set; }
        public string CountryCode { get; set; }
        public string ProductCode { get; set; }
        public string OverrideProductCode { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public int MaxQuantity { get; set; }
        public string Description { get; set; }
        public string SeoDescription { get; set; }
        public ImageLink LargeImage { get; set; }
        public ImageLink SmallImage { get; set; }
        public List<Legend> Legends { get; set; }
        public List<string> Disclaimers { get; set; }
        public ProductTemplate Template { get; set; }
        public DateTime? ChangesAtUtc { get; set; }
        public List<ProductSize> Sizes { get; set; }
        public int PortionCount { get; set; }
        public string PretotypeOfferId { get; set; }
        public string MenuCode { get; set; }
        public string MenuName { get; set; } // not required for api response
        public string PretotypeTargetMenuCode { get; set; }
        public string PageCode { get; set; }
        public List<ProductPortion> AvailableBasePortions { get; set; }
        public List<ProductDetails> SelectedPortionDetails { get; set; }
        public bool PizzaChefEnabled { get; set; }
        public bool HalfnHalfEnabled { get; set; }

        // Holds any recipe components if they exit.
        // This should only ever be an array of size two ([0]=small, [1]=large)
        public List<ProductRecipeComponent> RecipeComponents { get; set; }
        public List<string> MemberOf { get; set; }

        /// <summary>
        /// True when at least one size has a crust, sauce, topping or option group with one or more
        /// components; false when Sizes is null or empty.
        /// </summary>
        public bool IsEditable()
        {
            return Sizes != null && Sizes.Any(s => s.IsEditable());
        }

        /// <summary>
        /// Only checks that some size has an Options object, so Options with a null or empty
        /// component list still makes this true, unlike IsEditable.
        /// </summary>
        public bool HasOptions()
        {
            return Sizes != null && Sizes.Any(s => s.Options != null);
        }

        public bool HasSizes()
        {
            return Sizes != null && Sizes.Count > 0;
        }

        /// <summary>
        /// The count and the list must both agree: PortionCount 2 with an empty
        /// AvailableBasePortions gives false, as does a filled list with PortionCount 0.
        /// </summary>
        public bool HasPortions()
        {
            return PortionCount > 0 && AvailableBasePortions != null && AvailableBasePortions.Any();
        }

        /// <summary>
        /// Uses the same case-insensitive "Pasta." prefix test as ProductSize.GetPastas, so
        /// "pasta.x" matches too; any null along the size, crust, component and code chain just
        /// skips that entry.
        /// </summary>
        public bool HasPastas()
        {
            return Sizes != null && Sizes.Any(s => s.Crusts != null && s.Crusts.Components != null && s.Crusts.Components.Any(c => c.ComponentCode != null && c.ComponentCode.StartsWith("Pasta.", StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class ProductSize : ObjectWithStatus
    {
        public string Size { get; set; }
        public string Name { get; set; }
        public string IconText { get; set;}
        public SizePrice Prices { get; set; }
        public bool Selected { get; set; }
        public Nutritionals Nutritionals { get; set; }
        public ComponentRules Crusts { get; set; }
        public ComponentRules Sauces { get; set; }
        public ComponentRules Toppings { get; set; }
        public ComponentRules Options { get; set; }
        public PriceInfo PriceInfo { get; set; }
        public string PosCode { get; set; }

        /// <summary>
        /// Returns a fresh empty list when there are no crust components; otherwise returns a lazy
        /// filter over Crusts.Components that is re-evaluated on each enumeration, so later changes
        /// to that list show up.
        /// </summary>
        public IEnumerable<ComponentServing> GetPastas()
        {
            if (Crusts == null || Crusts.Components == null)
            {
                return new List<ComponentServing>();
            }

            return Crusts.Components.Where(c => c.ComponentCode != null && c.ComponentCode.StartsWith("Pasta.", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checks crust, sauce, topping and option groups in that order and stops at the first one
        /// that has at least one component.
        /// </summary>
        public bool IsEditable()
        {
            return (Crusts != null && Crusts.IsEditable())
                   || (Sauces != null && Sauces.IsEditable())
                   || (Toppings != null && Toppings.IsEditable())
                   || (Options != null && Options.IsEditable());
        }
    }

    public class ComponentQuantity
    {
        public string ComponentCode { get; set; }
        public int Quantity { get; set; }
    }

    public class ComponentRules
    {
        public string ComponentType { get; set; }
        public string Name { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int MaxOfEach { get; set; }
        public int Free { get; set; }
        public int MaxSubstitutions { get; set; }

        public List<ComponentServing> Components { get; set; }

        /// <summary>
        /// Null means nothing was set explicitly; the AllowAdd and AllowRemove getters then fall
        /// back to IsEditable, so a group with no components disallows both unless told otherwise.
        /// </summary>
        private bool? _canAdd;
        private bool? _canRemove;

        public bool IsEditable()
        {
            return Components != null && Components.Count > 0;
        }

        public bool AllowAdd
        {
            // Once assigned, the stored value wins even if Components changes later; for example
            // AllowAdd = true on an empty group stays true.
            get { return _canAdd ?? IsEditable(); }
            set { _canAdd = value; }
        }

        public bool AllowRemove
        {
            get { return _canRemove ?? IsEditable(); }
            set { _canRemove = value; }
        }
    }

    public class ProductConfiguration
    {
        /// <summary>
        /// Reads CurrentCrust, CurrentSauce and CurrentToppings without null checks, so each must
        /// be set or a NullReferenceException is thrown. Extensions, PretotypeOfferId and
        /// PretotypeTargetMenuCode are left unset.
        /// </summary>
        public ProductConfiguration(PizzaModel pizzaModel)
        {
            Quantity = pizzaModel.Quantity;
            ProductCode = pizzaModel.ProductCode;
            ProductSizeCode = pizzaModel.ProductSizeCode;

            Debug.Log("Parsing pizza model crust info...");
            // Crusts
            Crusts = new List<ComponentQuantity>
            {
                new ComponentQuantity
                {
                    // Crust and sauce are always given quantity 1; only toppings carry the model's
                    // own quantities.
                    ComponentCode = pizzaModel.CurrentCrust.ComponentCode,
                    Quantity = 1
                }
            };
            Debug.Log("Parsing pizza model toppings...");
            // Toppings
            Portions = new List<PortionConfiguration>
            {
                new PortionConfiguration
                {
                    // The single portion reuses the product's own code, so HasMultiplePortions is
                    // false and the Common methods return this portion's lists. Each current
                    // topping becomes one ComponentQuantity in the model's order, and no toppings
                    // gives an empty list.
                    ProductCode = pizzaModel.ProductCode,
                    Sauces = new List<ComponentQuantity>
                    {
                        new ComponentQuantity { ComponentCode = pizzaModel.CurrentSauce.ComponentCode, Quantity = 1 }
                    },
                    Toppings = pizzaModel.CurrentToppings.Select(x => new ComponentQuantity { ComponentCode = x.ComponentCode, Quantity = x.Quantity}).ToList()
                }
            };
        }

        public int Quantity { get; set; }

        public string ProductCode { get; set; }

        public string ProductSizeCode { get; set; }

        public List<ComponentQuantity> Crusts { get; set; }

        public ProductExtension Extensions { get; set; }

        public List<PortionConfiguration> Portions { get; set; }

        public bool HasMultiplePortions()
        {
            return Portions != null && Portions.Count > 1;
        }

        public IEnumerable<ComponentQuantity> CommonToppings()
        {
            // With zero portions or more than one, an empty sequence comes back; with exactly one,
            // that portion's own list is returned, and it may be null.
            return Portions == null || Portions.Count != 1 ? Enumerable.Empty<ComponentQuantity>() : Portions[0].Toppings;
        }

        public IEnumerable<ComponentQuantity> CommonSauces()
        {
            return Portions == null || Portions.Count != 1 ? Enumerable.Empty<ComponentQuantity>() : Portions[0].Sauces;
        }

        public IEnumerable<ComponentQuantity> CommonOptions()
        {
            // For a configuration built by the constructor this returns null, because the
            // constructor never fills the portion's Options.
            return Portions == null || Portions.Count != 1 ? Enumerable.Empty<ComponentQuantity>() : Portions[0].Options;
        }

        public string PretotypeOfferId { get; set; }
        public string PretotypeTargetMenuCode { get; set; }
    }
    public class ProductRecipeComponent
    {
        public string ComponentCode { get; set; }
        public int Quantity { get; set; }
    }

    public class PortionConfiguration
    {
        public string ProductCode { get; set; }
        public List<ComponentQuantity> Sauces { get; set; }
        public List<ComponentQuantity> Toppings { get; set; }
        public List<ComponentQuantity> Options { get; set; }
    }

    public class Nutritionals
    {
        public string Energy { get; set; }
        public string Protein { get; set; }
        public string Fat { get; set; }
        public string FatSaturated { get; set; }
        public string Carbohydrate { get; set; }
        public string Sugars { get; set; }
        public string Sodium { get; set; }
    }

    public abstract class ObjectWithStatus
    {
        protected ObjectWithStatus()
        {
        }

        /// <summary>
        /// The setter is private, so outside code can change Status only through SetStatus, which
        /// never lowers it.
        /// </summary>
        public MenuEntryStatus Status { get; private set; }

        // Status is the enumeration ordering
        public void SetStatus(MenuEntryStatus status)
        {
            // If we've already determined this item is unavailable then we don't need a price for the item
            if (status == MenuEntryStatus.NoPrice && Status > MenuEntryStatus.Available)
                return;

            // Raise-only: if a higher value arrives and then a lower one, Status keeps the higher
            // one, so repeated calls leave the highest status seen in enum order.
            if (status > Status)
                Status = status;
        }
    }

    public class GoogleAnalytics
    {
        public string ClientId { get; set; }
    }

    public class ImageLink
    {
        public string AltText { get; set; }
        public string Url { get; set; }
    }

    public class Legend
    {
        public string Code { get; set; }
        public ImageLink Image { get; set; }
        public string Text { get; set; }
    }

    public class ProductMediaItems
    {
        public int MinimumProductQuantity { get; set; }
        public int MaximumProductQuantity { get; set; }
        public string InvalidProductQuantityMessage { get; set; }
        public string PortionsRequiredMessage { get; set; }
        public string ToppingRemovedAriaMessage { get; set; }
        public string ToppingAddedAriaMessage { get; set; }
        public string OptionNone { get; set; }
        public string PriceMaskFormatString { get; set; }
        public string MaxQuantityMessage { get; set; }
        public string MaxQuantityPerComponentMessage { get; set; }
        public string MinQuantityMessage { get; set; }
        public string ToppingSubstitutionRule { get; set; }
        public bool ShowDynamicPricing { get; set; }
        public bool ShowTotalPricing { get; set; }
        public string RemoveComponentFormatString { get; set; }
        public string AddComponentFormatString { get; set; }
        public string DescriptionLabel { get; set; }
        public string CreateHalfNHalfLabel { get; set; }
        public string CancelHalfNHalfLabel { get; set; }
        /// <summary>
        /// Unlike every other member here this is a field, and it starts with fixed default text.
        /// </summary>
        public string GlutenFreeDisclaimer = "Although all due care is taken with your order, your meal may contain traces of gluten. Please note your pizza topping selection may not be gluten free.";
    }

    public class ProductExtension
    {
        public string MogulProductId { get; set; }
        public string Tag { get; set; }
        public string Origin { get; set; }
    }

    public class ProductPortion
    {
        public string ProductCode { get; set; }
        public string Name { get; set; }
        public string ProductLink { get; set; }
    }

    public class SizePrice
    {
        public string Pickup { get; set; }
        public string Delivered { get; set; }
    }

    public class Serving // MenuEntry.Serving
    {
        public ServingType Type { get; set; }
        public int Quantity { get; set; }
    }

    public class ComponentServing : ObjectWithStatus
    {
        public ComponentServing()
        {
        }

        /// <summary>
        /// Goes through SetStatus rather than the private setter, so the starting status follows
        /// the same raise-only rule from the enum's default value.
        /// </summary>
        public ComponentServing(string code, MenuEntryStatus status)
        {
            ComponentCode = code;
            SetStatus(status);
        }

        public string ComponentCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ImageLink Image { get; set; }
        public string Price { get; set; }
        public decimal RawPrice { get; set; }
        public int Quantity { get; set; }
        public string PulseCode { get; set; }
        public Serving Serving { get; set; }
        public PizzaChefInfo PizzaChefInfo { get; set; }
    }

    public class PriceInfo
    {
        public decimal PickupPrice { get; set; }
        public decimal DeliveryPrice { get; set; }
        public decimal FirstItemCharge { get; set; }
        public decimal Surcharge { get; set; }
        public string SurchargeCode { get; set; }
        public List<PromotionPrice> Promotions { get; set; }
        public decimal? MinOrder { get; set; }
    }

    public class PromotionPrice
    {
        public string PromotionId { get; set; }
        public bool ForDelivery { get; set; }
        public string Tag { get; set; }
        public decimal Price { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }

    public class PizzaChefDetails
    {
        public ProductDetails Product { get; set; }
        public ProductMediaItems MediaItems { get; set; }
        public string Status { get; set; }
        public string OrderItemId { get; set; }
        // whether the pizzaChef is opening from the edit Basket
        public bool EditFromBasket
        {
            // True for any non-empty OrderItemId; both null and an empty string give false.
            get { return !string.IsNullOrEmpty(OrderItemId); }
        }
    }

    public class PizzaChefInfo
    {
        public List<TaggedImage> Images { get; set; }
        public int MakeOrder { get; set; }
        public string CrustShape { get; set; }
    }

    public class TaggedImage
    {
        public string Tag { get; set; }
        public string Url { get; set; }
    }

    public static class ProductDetailsExtension
    {   
        /// <summary>
        /// Keyed by ProductDetails instance; that class does not override Equals or GetHashCode, so
        /// two products with identical data get separate entries. Each inner dictionary maps a size
        /// name to its ProductSize, or to null when nothing matched.
        /// </summary>
        private static readonly Dictionary<ProductDetails, Dictionary<string, ProductSize>> cache = new Dictionary<ProductDetails, Dictionary<string, ProductSize>>();

        /// <summary>
        /// Prefers the size named for PizzaSize.Large. If the product has sizes but none matches
        /// that name, it falls back to the first size in list order. Returns null when there are no
        /// sizes, and goes through GetSize, so the Large lookup is memoised too.
        /// </summary>
        public static ProductSize GetDefaultSize(this ProductDetails product)
        {
            if (!product.HasSizes())
                return null;

            var size = product.GetSize(PizzaSize.Large);
            if (size == null)
                size = product.Sizes.FirstOrDefault();

            return size;
        }

        public static ProductSize GetSize(this ProductDetails product, PizzaSize size)
        {
            if (!product.HasSizes())
                return null;

            Dictionary<string, ProductSize> sizeLookup;
            // The inner dictionary is created on the first lookup for a product and reused for
            // every later size name.
            if (!cache.TryGetValue(product, out sizeLookup))
            {
                sizeLookup = new Dictionary<string, ProductSize>();
                cache.Add(product, sizeLookup);
            }

            var sizeName = size.GetName();

            ProductSize productSize;
            // A hit returns the stored result, including a stored null, so a name that found
            // nothing once is not searched again for this product instance.
            if (sizeLookup.TryGetValue(sizeName, out productSize))
                return productSize;

            // Compares Size case-insensitively, skips sizes whose Size is null, and takes the
            // first match in list order when several share a name. Because results are stored,
            // later edits to Sizes are not seen for names already looked up.
            productSize = product.Sizes.FirstOrDefault(x => x.Size != null && x.Size.Equals(sizeName, StringComparison.OrdinalIgnoreCase));
            sizeLookup[sizeName] = productSize;
            return productSize;
        }
    }
}
