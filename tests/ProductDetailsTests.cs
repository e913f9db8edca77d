/*
 * Covers helpers on ProductDetails, ProductSize, ComponentServing and ComponentRules using small
 * hand-built objects instead of the sample order: size lookup, editability, portions, pasta
 * detection, status ranking, availability and the add/remove flags.
 */
using System.Collections.Generic;
using System.Linq;
using Belremex.Common.Rest.Api;
using NUnit.Framework;

public class ProductDetailsTests
{
    /// <summary>
    /// Builds a size with only a name and optional crust rules; every other list is left unset.
    /// </summary>
    private static ProductSize Size(string name, ComponentRules crusts = null)
    {
        return new ProductSize { Size = name, Crusts = crusts };
    }

    private static ComponentRules Rules(params string[] codes)
    {
        return new ComponentRules { Components = codes.Select(c => new ComponentServing { ComponentCode = c }).ToList() };
    }

    [Test]
    public void GetDefaultSize_PrefersLarge_ElseFirst_ElseNull()
    {
        // The upper-case "PIZZA.LARGE" is still recognized as the large size, so size names are
        // compared without regard to case.
        var large = Size("PIZZA.LARGE");
        var extraLarge = Size("Pizza.ExtraLarge");

        Assert.AreSame(large, new ProductDetails { Sizes = new List<ProductSize> { extraLarge, large } }.GetDefaultSize());
        Assert.AreSame(extraLarge, new ProductDetails { Sizes = new List<ProductSize> { extraLarge } }.GetDefaultSize());
        Assert.IsNull(new ProductDetails { Sizes = new List<ProductSize>() }.GetDefaultSize());
        // A ProductDetails whose Sizes was never set returns null rather than throwing.
        Assert.IsNull(new ProductDetails().GetSize(PizzaSize.Large));
    }

    [Test]
    public void IsEditable_NeedsSomeNonEmptyComponentList()
    {
        Assert.IsFalse(new ProductDetails().IsEditable());
        // A crust list with no entries does not count; the next case is editable because another
        // size has a non-empty Options list.
        Assert.IsFalse(new ProductDetails { Sizes = new List<ProductSize> { Size("Pizza.Large", Rules()) } }.IsEditable());
        Assert.IsTrue(new ProductDetails { Sizes = new List<ProductSize> { Size("Pizza.Large"), new ProductSize { Options = Rules("EXTRA") } } }.IsEditable());
    }

    [Test]
    public void HasPortions_NeedsCountAndPortionList()
    {
        var portions = new List<ProductPortion> { new ProductPortion() };

        Assert.IsFalse(new ProductDetails { PortionCount = 2 }.HasPortions());
        Assert.IsFalse(new ProductDetails { AvailableBasePortions = portions }.HasPortions());
        Assert.IsTrue(new ProductDetails { PortionCount = 2, AvailableBasePortions = portions }.HasPortions());
    }

    [Test]
    public void Pastas_AreCrustsStartingWithPastaPrefix_AnyCase()
    {
        // The null code is skipped, the prefix matches in any case, and the pastas keep their
        // original order.
        var size = Size("Pizza.Large", Rules("PASTA.PENNE", "THIN", null, "Pasta.Fusilli"));

        Assert.IsTrue(new ProductDetails { Sizes = new List<ProductSize> { size } }.HasPastas());
        CollectionAssert.AreEqual(new[] { "PASTA.PENNE", "Pasta.Fusilli" }, size.GetPastas().Select(c => c.ComponentCode));
        Assert.IsFalse(new ProductDetails { Sizes = new List<ProductSize> { Size("Pizza.Large", Rules("THIN")) } }.HasPastas());
    }

    [Test]
    public void SetStatus_KeepsTheWorstStatus_AndIgnoresNoPriceOnceUnavailable()
    {
        var serving = new ComponentServing("CHEESE", MenuEntryStatus.OutOfStock);
        // Once OutOfStock, neither New nor NoPrice replaces the status, while an Available entry
        // does drop to NoPrice.
        serving.SetStatus(MenuEntryStatus.New);
        Assert.AreEqual(MenuEntryStatus.OutOfStock, serving.Status);

        serving.SetStatus(MenuEntryStatus.NoPrice);
        Assert.AreEqual(MenuEntryStatus.OutOfStock, serving.Status);

        var available = new ComponentServing("HAM", MenuEntryStatus.Available);
        available.SetStatus(MenuEntryStatus.NoPrice);
        Assert.AreEqual(MenuEntryStatus.NoPrice, available.Status);
    }

    [Test]
    public void ItemIsAvailable_OnlyForAvailableOrNew()
    {
        var model = new PizzaModel(TestSupport.Order());

        // ItemIsAvaliable is spelled as the model declares it; New counts as available just as
        // Available does.
        Assert.IsTrue(model.ItemIsAvaliable(new ComponentServing("A", MenuEntryStatus.New)));
        Assert.IsFalse(model.ItemIsAvaliable(new ComponentServing("B", MenuEntryStatus.OutOfStock)));
    }

    [Test]
    public void AllowAdd_FollowsComponentsUntilSet()
    {
        // Until assigned, AllowAdd reflects whether Components has entries; after an explicit
        // false it stays false even though a component exists.
        var rules = Rules();
        Assert.IsFalse(rules.AllowAdd);
        rules.Components.Add(new ComponentServing());
        Assert.IsTrue(rules.AllowAdd);

        rules.AllowAdd = false;
        Assert.IsFalse(rules.AllowAdd);
        Assert.IsTrue(rules.AllowRemove);
    }
}
