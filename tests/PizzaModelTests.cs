/*
 * Exercises PizzaModel built from the sample order: topping limits per code and in total,
 * single-choice crust and sauce, the three reset modes, the extra-large upgrade, merging remote
 * serving weights, and a product without sizes. Changes that are refused return false and raise no
 * change event, which the event counters confirm. Component codes are matched without regard to
 * case throughout.
 */
using System.Collections.Generic;
using System.Linq;
using Belremex.Common.Rest.Api;
using NUnit.Framework;

// Sample order (debug.current.order): VEGGIE, THIN crust, BBQ sauce, CHVEGAN + MUSHROOM + ONION;
// toppings Max 5, MaxOfEach 2; an extra large size offering only the CLASSIC crust.
public class PizzaModelTests
{
    private PizzaModel model;
    private int toppingEvents;

    [SetUp]
    public void SetUp()
    {
        model = new PizzaModel(TestSupport.Order());
        // NUnit runs every test of a fixture on one instance, so the counter field is zeroed after
        // subscribing instead of relying on its initial value.
        model.ToppingChanged += m => toppingEvents++;
        toppingEvents = 0;
    }

    [Test]
    public void AddTopping_StopsAtMaxOfEach_IgnoringCodeCase()
    {
        // MUSHROOM starts at 1 in the recipe; the lowercase code raises it to 2, which is
        // MaxOfEach, so the next add with different casing is refused.
        Assert.IsTrue(model.AddTopping("mushroom"));
        Assert.IsFalse(model.AddTopping("Mushroom"));

        Assert.AreEqual(2, model.GetComponentServing("MUSHROOM").Quantity);
        Assert.AreEqual(1, toppingEvents);
    }

    [Test]
    public void AddTopping_RefusedOnceTotalPortionsReachMax()
    {
        // The recipe holds 3 portions (CHVEGAN, MUSHROOM, ONION at 1 each); two CHICKEN adds bring
        // the total to 5, which is Max.
        Assert.IsTrue(model.AddTopping("CHICKEN"));
        Assert.IsTrue(model.AddTopping("CHICKEN"));
        Assert.AreEqual(5, model.ToppingCount, "two portions of one topping count twice");

        // At the total limit the add is refused: CHEESE stays at 0 and only the two successful
        // adds raised events.
        Assert.IsFalse(model.AddTopping("CHEESE"));
        Assert.AreEqual(0, model.GetComponentServing("CHEESE").Quantity);
        Assert.AreEqual(2, toppingEvents);
    }

    [Test]
    public void RemoveTopping_ClampsAtZero()
    {
        // ONION goes from 1 to 0; a second remove returns false instead of going negative, and
        // ONION no longer appears in CurrentToppings.
        Assert.IsTrue(model.RemoveTopping("ONION"));
        Assert.IsFalse(model.RemoveTopping("ONION"));

        Assert.AreEqual(0, model.GetComponentServing("ONION").Quantity);
        CollectionAssert.AreEquivalent(new[] { "CHVEGAN", "MUSHROOM" }, model.CurrentToppings.Select(t => t.ComponentCode));
        Assert.AreEqual(1, toppingEvents);
    }

    [Test]
    public void SetCrust_LeavesExactlyOneCrustChosen()
    {
        int crustEvents = 0;
        model.CrustChanged += m => crustEvents++;

        // Choosing the crust that is already selected returns false and raises no CrustChanged
        // event.
        Assert.IsTrue(model.SetCrust("classic"));
        Assert.IsFalse(model.SetCrust("CLASSIC"));

        Assert.AreEqual("CLASSIC", model.CurrentCrust.ComponentCode);
        // The previous THIN crust is cleared, so quantities across all crust components sum to 1.
        Assert.AreEqual(1, model.Crusts.Components.Sum(c => c.Quantity));
        Assert.AreEqual(1, crustEvents);
    }

    [Test]
    public void SetSauce_LeavesExactlyOneSauceChosen()
    {
        int sauceEvents = 0;
        model.SauceChanged += m => sauceEvents++;

        // The mixed-case "Creme" selects the component whose code is CREME.
        Assert.IsTrue(model.SetSauce("Creme"));

        Assert.AreEqual("CREME", model.CurrentSauce.ComponentCode);
        Assert.AreEqual(1, model.Sauces.Components.Sum(c => c.Quantity));
        Assert.AreEqual(1, sauceEvents);
    }

    [Test]
    public void Reset_RestoresOriginalRecipe_QuantityBackToOneOnlyForStartOver()
    {
        var order = TestSupport.Order();
        // The order starts with quantity 3, so the test can tell a plain reset from StartOver: the
        // first keeps 3, the second forces 1.
        order.Product.Quantity = 3;
        model = new PizzaModel(order);
        var resets = new List<ResetOptions>();
        model.OrderReset += (m, options) => resets.Add(options);
        model.AddTopping("CHICKEN");
        model.SetCrust("CLASSIC");
        model.Quantity = 4;
        // Topping, crust, quantity and an easter-egg flag are all changed before resetting; the
        // plain reset must undo each of them.
        model.SetEasterEggFlag(PizzaModel.EasterEggFlags.Fire);

        model.Reset(ResetOptions.None);

        Assert.AreEqual(3, model.Quantity, "a plain reset keeps the order's quantity");
        Assert.AreEqual("THIN", model.CurrentCrust.ComponentCode);
        Assert.AreEqual(0, model.GetComponentServing("CHICKEN").Quantity);
        Assert.IsFalse(model.HasEasterEggFlag(PizzaModel.EasterEggFlags.Fire));

        model.Quantity = 4;
        model.Reset(ResetOptions.StartOver);

        Assert.AreEqual(1, model.Quantity);
        // OrderReset is raised once per Reset call and carries the options that were passed.
        CollectionAssert.AreEqual(new[] { ResetOptions.None, ResetOptions.StartOver }, resets);
    }

    [Test]
    public void Reset_StartFromScratch_SwapsInDefaultProductForLaterResets()
    {
        // SetDefaultProduct only stores the product; it takes effect when StartFromScratch
        // replaces the order's product with it.
        model.SetDefaultProduct(TestSupport.DefaultProduct());

        model.Reset(ResetOptions.StartFromScratch);
        Assert.AreEqual("MARGHERITA", model.ProductCode);
        Assert.AreEqual("TOMATO", model.CurrentSauce.ComponentCode);
        // MUSHROOM is not in the MARGHERITA recipe, so reaching quantity 1 shows the topping
        // lookups now point at the new product.
        Assert.IsTrue(model.AddTopping("MUSHROOM"), "the rebuilt maps point at the new product");
        Assert.AreEqual(1, model.CurrentToppings.Single(t => t.ComponentCode == "MUSHROOM").Quantity);

        // After StartFromScratch, a plain reset returns to the MARGHERITA recipe, not to the
        // original VEGGIE order.
        model.Reset(ResetOptions.None);
        Assert.AreEqual("MARGHERITA", model.ProductCode);
        Assert.AreEqual(0, model.GetComponentServing("MUSHROOM").Quantity);
    }

    [Test]
    public void UpgradeExtraLarge_SelectsSameCrustInExtraLargeSize()
    {
        // In the sample, the extra large size offers only CLASSIC; switching to CLASSIC alone
        // leaves the size at Pizza.Large until UpgradeExtraLarge is called.
        Assert.IsTrue(model.HasExtraLargeSize);
        model.SetCrust("CLASSIC");
        Assert.AreEqual("Pizza.Large", model.ProductSizeCode);

        model.UpgradeExtraLarge();

        Assert.IsTrue(model.IsExtraLarge);
        Assert.AreEqual("Pizza.ExtraLarge", model.ProductSizeCode);
    }

    [Test]
    public void UpgradeExtraLarge_CrustNotOfferedExtraLarge_StaysLarge()
    {
        // The sample's THIN crust has no extra large offering, so the upgrade leaves the size
        // unchanged.
        model.UpgradeExtraLarge();

        Assert.IsFalse(model.IsExtraLarge);
        Assert.AreEqual("Pizza.Large", model.ProductSizeCode);
    }

    [Test]
    public void MergeRemoteWeightData_FillsMissingServingsOnly_AndResetsKeepThem()
    {
        // A serving already assigned to ONION must survive the merge untouched, which AreSame
        // checks by reference.
        var kept = new Serving { Type = ServingType.Each, Quantity = 9 };
        model.GetComponentServing("ONION").Serving = kept;
        model.SetDefaultProduct(TestSupport.DefaultProduct());
        Assert.IsFalse(model.HasToppingWeights);

        // The lowercase "veggie" still matches the model's VEGGIE product, and the MARGHERITA
        // entry supplies weights for the default product.
        model.MergeRemoteWeightData(new List<ProductDetails> { Weights("veggie", "CHVEGAN", "MUSHROOM", "ONION"), Weights("MARGHERITA", AllToppings) });

        // After the merge, toppings outside the VEGGIE recipe such as CHICKEN still have no
        // serving, yet HasToppingWeights reports true.
        Assert.IsTrue(model.HasToppingWeights, "toppings outside the recipe may lack a serving");
        Assert.AreEqual(30, model.GetComponentServing("MUSHROOM").Serving.Quantity);
        Assert.AreSame(kept, model.GetComponentServing("ONION").Serving);
        Assert.IsNotNull(model.DefaultProduct.GetDefaultSize().Toppings.Components.Single(c => c.ComponentCode == "CHEESE").Serving);

        // Both StartOver and StartFromScratch keep the merged 30 g servings, on the order's
        // product and on the default product.
        model.Reset(ResetOptions.StartOver);
        Assert.AreEqual(30, model.GetComponentServing("MUSHROOM").Serving.Quantity);
        model.Reset(ResetOptions.StartFromScratch);
        Assert.AreEqual(30, model.GetComponentServing("CHEESE").Serving.Quantity);
    }

    [Test]
    public void ProductWithoutSizes_ModelBuilt_HoldsNoComponents()
    {
        var order = TestSupport.Order();
        // With every size removed, the model is still built but has no crust rules and finds no
        // component codes.
        order.Product.Sizes.Clear();

        var sizeless = new PizzaModel(order);

        Assert.IsNull(sizeless.Crusts);
        Assert.IsFalse(sizeless.ModelContainsComponent("THIN"));
    }

    /// <summary>
    /// Every topping code the MARGHERITA weight data covers, so each default-product topping
    /// receives a serving.
    /// </summary>
    private static readonly string[] AllToppings = { "CHEESE", "CHVEGAN", "CHICKEN", "CAMEMBRT", "MUSHROOM", "PINEAPPL", "ONION", "BBQDRIZ" };

    /// <summary>
    /// Builds remote weight data for one product: a single Pizza.Large size whose listed toppings
    /// each get a 30 g serving.
    /// </summary>
    private static ProductDetails Weights(string productCode, params string[] codes)
    {
        return new ProductDetails
        {
            ProductCode = productCode,
            Sizes = new List<ProductSize>
            {
                new ProductSize
                {
                    Size = "Pizza.Large",
                    Toppings = new ComponentRules
                    {
                        Components = codes.Select(c => new ComponentServing { ComponentCode = c, Serving = new Serving { Type = ServingType.Grams, Quantity = 30 } }).ToList()
                    }
                }
            }
        };
    }
}
