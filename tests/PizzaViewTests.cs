/*
 * Builds a PizzaView over bundle files written to a fresh temporary persistent data path, with one
 * bundle per component of the sample pizza plus CHICKEN. SetUp adds the view to an inactive
 * GameObject. Its scene fields are filled and the AssetService is injected before activation, so
 * its lifecycle starts fully wired. Engine.RunFor lets the build progress over simulated time. The
 * result is checked by counting child transforms named after each component's prefab.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityStub;

// Pieces per topping: ceil(serving weight / weight per item); bundles give weights 50/100/150 g
// (60/120/180 g for the bucket topping) and 5 g per item.
public class PizzaViewTests
{
    private PizzaModel model;
    private PizzaView view;

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
        // The temporary path must be set before WriteBundle, which writes under the persistent
        // data path.
        Engine.PersistentDataPath = TestSupport.TempFolder();
        TestSupport.WriteBundle("thin", ComponentType.Base);
        TestSupport.WriteBundle("bbq", ComponentType.Sauce);
        TestSupport.WriteBundle("chvegan", ComponentType.Cheese);
        TestSupport.WriteBundle("mushroom", ComponentType.ToppingFixed);
        // Onion is the bucket topping, so its serving weights become 60/120/180 g.
        TestSupport.WriteBundle("onion", ComponentType.ToppingFixedBucket, firstWeight: 60);
        TestSupport.WriteBundle("chicken", ComponentType.ToppingPhysics);
        model = new PizzaModel(TestSupport.Order());
        var pizza = new GameObject("Pizza");
        // The object stays inactive while PizzaView is added and wired; activating it at the end
        // starts the view's lifecycle.
        pizza.SetActive(false);
        view = pizza.AddComponent<PizzaView>();
        SceneData.Fill(view);
        TestSupport.Set(view, "assetService", TestSupport.AssetService(model));
        pizza.SetActive(true);
    }

    private int Pieces(string code)
    {
        // Only direct children are counted, matched by the prefix code + "_piece", which is the
        // prefab name BundleJson writes.
        return view.transform.Cast<Transform>().Count(t => t.name.StartsWith(code + "_piece"));
    }

    [Test]
    public void FullBuild_SpawnsPiecesPerToppingFromWeights()
    {
        model.AddTopping("CHICKEN");

        view.Init(model);
        Engine.RunFor(5f);

        // Each component is at quantity 1 and uses its first serving weight: mushroom and chicken
        // 50 / 5 = 10 pieces, onion 60 / 5 = 12, while base, sauce and cheese produce a single
        // piece.
        Assert.AreEqual(1, Pieces("thin"));
        Assert.AreEqual(1, Pieces("bbq"));
        Assert.AreEqual(1, Pieces("chvegan"), "cheese is one piece");
        Assert.AreEqual(10, Pieces("mushroom"));
        Assert.AreEqual(12, Pieces("onion"));
        Assert.AreEqual(10, Pieces("chicken"));
        Assert.IsFalse(view.IsTransitioning);
        CollectionAssert.IsEmpty(Engine.Exceptions);
    }

    [Test]
    public void FullBuild_ToppingWithoutPrefabs_SkippedAndTheRestBuilt()
    {
        // Removing the quoted prefab name leaves the chicken bundle with an empty prefabs array.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "AssetBundles", "chicken"), TestSupport.BundleJson("chicken", ComponentType.ToppingPhysics).Replace("\"chicken_piece\"", ""));
        model.AddTopping("CHICKEN");

        view.Init(model);
        Engine.RunFor(5f);

        Assert.AreEqual(12, Pieces("onion"));
        Assert.IsFalse(view.IsTransitioning);
    }

    [Test]
    public void HiddenWhileBuilding_ShownAgain_BuildsInFull()
    {
        view.Init(model);
        // At 0.1 s the build is still in progress, so the deactivate/activate below interrupts it
        // mid-way.
        Engine.RunFor(0.1f);
        Assert.IsTrue(view.IsTransitioning);

        view.gameObject.SetActive(false);
        view.gameObject.SetActive(true);
        Engine.RunFor(5f);

        Assert.AreEqual(10, Pieces("mushroom"));
        Assert.IsFalse(view.IsTransitioning);
    }

    [Test]
    public void ToppingChanges_RebuildOnlyToNewCounts()
    {
        view.Init(model);
        Engine.RunFor(5f);

        model.AddTopping("MUSHROOM");
        model.RemoveTopping("ONION");
        model.AddTopping("CHICKEN");
        Engine.RunFor(5f);

        // Mushroom at quantity 2 uses 100 g, so 100 / 5 = 20 pieces. Onion at 0 has no pieces.
        // Chicken goes from 0 to 1, giving 10 pieces. Base and cheese are not duplicated by the
        // rebuild.
        Assert.AreEqual(20, Pieces("mushroom"));
        Assert.AreEqual(0, Pieces("onion"));
        Assert.AreEqual(10, Pieces("chicken"));
        Assert.AreEqual(1, Pieces("thin"));
        Assert.AreEqual(1, Pieces("chvegan"));
    }
}
