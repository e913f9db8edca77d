using System.Collections.Generic;
using System.Linq;
using DataBinding;
using NUnit.Framework;
using UnityEngine;
using UnityStub;

public class DataBindingTests
{
    private class Settings
    {
        public int Shown { get; set; }
        [NonBindable] public int Hidden { get; set; }
    }

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
    }

    [Test]
    public void Binder_BindingWritesTheProperty_NotifyingUnlessSilent()
    {
        var settings = new Settings();
        var binder = new Binder(settings);
        var binding = binder.Bind<int>("Shown");
        var heard = new List<int>();
        binding.AddListener(heard.Add);

        binding.Set(4, true);
        binding.Set(6, false);

        Assert.AreEqual(6, settings.Shown);
        CollectionAssert.AreEqual(new[] { 4 }, heard);
        Assert.AreSame(binding, binder.Bind<int>("Shown"), "one shared binding per name");
    }

    [Test]
    public void PizzaModel_QuantityChanges_ReachItsBinding()
    {
        var model = new PizzaModel(TestSupport.Order());
        var heard = new List<int>();
        model.Bind<int>("Quantity").AddListener(heard.Add);

        model.Quantity = 7;
        model.Reset(ResetOptions.StartOver);

        CollectionAssert.AreEqual(new[] { 7, 1 }, heard);
    }

    [Test]
    public void Binder_SkipsNonBindableProperties()
    {
        var binder = new Binder(new Settings());

        binder.Set("Shown", 3);

        Assert.AreEqual(3, binder.Get<int>("Shown"));
        Assert.Throws<KeyNotFoundException>(() => binder.Get<int>("Hidden"));
    }

    [Test]
    public void DataService_BindingMadeBeforeSet_HearsTheSet()
    {
        var data = new DataService();
        var binding = data.Bind<string>("title");
        var heard = new List<string>();
        binding.AddListener(heard.Add);

        data.Set("title", "Margherita");
        data.Set("count", 2);

        CollectionAssert.AreEqual(new[] { "Margherita" }, heard);
        Assert.AreEqual("Margherita", binding.Get());
        CollectionAssert.AreEquivalent(new[] { ("title", typeof(string)), ("count", typeof(int)) }, data.GetBindableInfo().Select(i => (i.name, i.type)));
    }

    private static T View<T>(string bindingName) where T : BindView
    {
        var view = new GameObject("view").AddComponent<T>();
        var id = new BindingId();
        TestSupport.Set(id, "name", bindingName);
        TestSupport.Set(view, "bindingId", id);
        TestSupport.Set(view, "stringEvent", new StringEvent());
        return view;
    }

    [Test]
    public void StringBind_ShowsFormattedValue_OnInitAndChange_WithoutStackingOnReInit()
    {
        var data = new DataService();
        data.Set("name", "Veggie");
        var view = View<StringBind>("name");
        TestSupport.Set(view, "format", "Pizza: {0}");
        var shown = new List<string>();
        ((StringEvent)TestSupport.Get(view, "stringEvent")).AddListener(shown.Add);

        view.Init(data);
        view.Init(data);
        data.Set("name", "Margherita");

        CollectionAssert.AreEqual(new[] { "Pizza: Veggie", "Pizza: Veggie", "Pizza: Margherita" }, shown);
    }

    [Test]
    public void FormattedInt_WithSmoothing_EasesOverFrames_AndEndsOnTarget()
    {
        var data = new DataService();
        data.Set("qty", 0);
        var view = View<FormattedInt>("qty");
        TestSupport.Set(view, "smoothTime", 0.2f);
        var shown = new List<string>();
        ((StringEvent)TestSupport.Get(view, "stringEvent")).AddListener(shown.Add);
        view.Init(data);

        data.Set("qty", 10);
        Engine.Step();
        Assert.AreEqual(1, shown.Count);
        Assert.Less(int.Parse(shown[0]), 10, "first frame is on the way");

        Engine.RunFor(3f);
        Assert.AreEqual("10", shown.Last());
        Assert.IsFalse(view.enabled, "stops updating once there");
    }
}
