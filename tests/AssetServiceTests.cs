/*
 * Exercises AssetService against bundles and icons that TestSupport writes into a fresh temporary
 * persistentDataPath. It covers lookups by component code in any letter case, default fallback
 * pieces, caching and asynchronous loads. It also covers serving weights derived from the order
 * and the default product, substitutions, and the icon cache with its post-bake flag.
 */
using System.Collections.Generic;
using Belremex.Common.Rest.Api;
using NUnit.Framework;
using Promises;
using UnityEngine;
using UnityStub;

// Bundles and icons come from the local cache under persistentDataPath, as the download left them.
public class AssetServiceTests
{
    private PizzaModel model;
    private AssetService assets;

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
        Engine.PersistentDataPath = TestSupport.TempFolder();
        model = new PizzaModel(TestSupport.Order());
        assets = TestSupport.AssetService(model);
    }

    /// <summary>
    /// A physics topping with no bundle falls back to the fixed-topping default, while base and
    /// sauce keep their own type.
    /// </summary>
    [TestCase(ComponentType.Base, ComponentType.Base)]
    [TestCase(ComponentType.Sauce, ComponentType.Sauce)]
    [TestCase(ComponentType.ToppingPhysics, ComponentType.ToppingFixed)]
    public void MissingBundle_GivesFreshCopyOfDefaultPiece(ComponentType asked, ComponentType expected)
    {
        var component = assets.LoadPizzaComponent("Thin", asked);

        Assert.AreEqual(expected, component.SpawnType);
        Assert.AreEqual("THIN", component.ComponentCode);
        // The code comes back upper-cased whatever case was asked, and each fallback is a new copy
        // rather than a cached one.
        Assert.AreNotSame(component, assets.LoadPizzaComponent("thin", asked), "not cached");
    }

    [Test]
    public void CachedBundle_LoadsItsComponentOnce()
    {
        TestSupport.WriteBundle("thin", ComponentType.Base);

        var component = assets.LoadPizzaComponent("THIN");

        Assert.AreEqual(ComponentType.Base, component.SpawnType);
        Assert.AreEqual("THIN", component.ComponentCode);
        // A bundle-loaded component is cached under a case-insensitive key, so "THIN" and "thin"
        // give the same object.
        Assert.AreSame(component, assets.LoadPizzaComponent("thin"));
    }

    [Test]
    public void AsyncLoad_ResolvesFromBundleFile_AndSharesTheCache()
    {
        TestSupport.WriteBundle("bbq", ComponentType.Sauce);
        PizzaComponent loaded = null;

        assets.GetPizzaComponentAsync("BBQ").Done(c => loaded = c);
        Engine.RunFor(0.2f);

        Assert.AreEqual(ComponentType.Sauce, loaded.SpawnType);
        Assert.AreSame(loaded, assets.GetPizzaComponent("bbq"));
        CollectionAssert.IsEmpty(Engine.Exceptions);
    }

    [Test]
    public void AsyncLoad_AgainOnceItsBundleIsIn_GivesTheSameComponent()
    {
        TestSupport.WriteBundle("bbq", ComponentType.Sauce);
        PizzaComponent first = null, second = null;

        assets.GetPizzaComponentAsync("BBQ").Done(c => first = c);
        // The second request follows one engine frame after the first and must still end with the
        // same component object.
        Engine.Step();
        assets.GetPizzaComponentAsync("BBQ").Done(c => second = c);
        Engine.RunFor(0.2f);

        Assert.AreEqual(ComponentType.Sauce, second.SpawnType);
        Assert.AreSame(first, second);
        CollectionAssert.IsEmpty(Engine.Exceptions);
    }

    [Test]
    public void ToppingWeights_CurrentServingThenOneDefaultServingPerLevel_InGrams()
    {
        TestSupport.WriteBundle("mushroom", ComponentType.ToppingFixed, weightPerItem: 4);
        model.SetDefaultProduct(TestSupport.DefaultProduct());
        model.DefaultProduct.GetDefaultSize().Toppings.Components.Find(c => c.ComponentCode == "MUSHROOM").Serving = new Serving { Type = ServingType.Grams, Quantity = 10 };
        model.GetComponentServing("MUSHROOM").Serving = new Serving { Type = ServingType.Each, Quantity = 3 };

        var component = assets.LoadPizzaComponent("mushroom");

        // Worked numbers: the current serving is 3 items of 4 g, so 12 g; each further level adds
        // the default serving of 10 g, giving 22 and 32.
        CollectionAssert.AreEqual(new[] { 12f, 22f, 32f }, component.ServingWeights);
    }

    [Test]
    public void ToppingWeights_WithoutServings_StepByComponentsFirstWeight_CrustsUntouched()
    {
        TestSupport.WriteBundle("onion", ComponentType.ToppingFixed, firstWeight: 15);
        TestSupport.WriteBundle("thin", ComponentType.Base, firstWeight: 15);
        model.SetDefaultProduct(TestSupport.DefaultProduct());

        // With no serving set, each level adds the component's first weight: 15, 30, 45, for the
        // topping and the crust alike.
        CollectionAssert.AreEqual(new[] { 15f, 30f, 45f }, assets.LoadPizzaComponent("onion").ServingWeights);
        CollectionAssert.AreEqual(new[] { 15f, 30f, 45f }, assets.LoadPizzaComponent("thin").ServingWeights);

        model.GetComponentServing("ONION").Serving = new Serving { Type = ServingType.Grams, Quantity = 20 };
        // A 20 g current serving now starts the steps, still 15 g apart, giving 20, 35, 50.
        CollectionAssert.AreEqual(new[] { 20f, 35f, 50f }, assets.LoadPizzaComponent("onion").ServingWeights, "recomputed on every load");
    }

    [Test]
    public void Substitution_ClonesSourceUnderRequestedCode_LeavingSourceAlone()
    {
        TestSupport.WriteBundle("mushroom", ComponentType.ToppingPhysics);
        assets.SetSubstitutions(new Dictionary<string, string> { { "chicken", "mushroom" } });

        // Chicken has no bundle, so it is cloned from the mushroom component and given its own
        // code.
        var chicken = assets.LoadPizzaComponent("CHICKEN");
        var mushroom = assets.LoadPizzaComponent("MUSHROOM");

        Assert.AreEqual(ComponentType.ToppingPhysics, chicken.SpawnType);
        Assert.AreNotSame(mushroom, chicken);
        StringAssert.AreEqualIgnoringCase("chicken", chicken.ComponentCode);
        Assert.AreEqual("MUSHROOM", mushroom.ComponentCode);
        // The clone is cached under the requested code.
        Assert.AreSame(chicken, assets.LoadPizzaComponent("chicken"));
    }

    [Test]
    public void SavedIcon_LoadsBackByCode_WithItsPostBakeFlag_MissingIconGivesDefault()
    {
        var defaultIcon = new Texture2D(1, 1);
        TestSupport.Set(assets, "defaultIcon", defaultIcon);

        // Saved under a .png name with the post-bake flag; the asserts below find it by bare code
        // in another case.
        assets.SaveIconToCache("bbqdriz.png", new Texture2D(3, 5), true);

        Assert.IsTrue(assets.HasIconCache("BBQDRIZ"));
        var icon = assets.LoadIconTexture("BBQDRIZ");
        Assert.AreEqual(3, icon.width);
        Assert.AreEqual(5, icon.height);
        Assert.IsTrue(assets.IsPostBake("bbqdriz"));
        Assert.IsFalse(assets.IsPostBake("bbq"));
        // A name without an extension is accepted as well.
        assets.SaveIconToCache("ONION", new Texture2D(3, 5), true);
        Assert.IsTrue(assets.IsPostBake("ONION"));
        // An icon that was never saved gives the default texture set above.
        Assert.AreSame(defaultIcon, assets.LoadIconTexture("bbq"));
    }
}
