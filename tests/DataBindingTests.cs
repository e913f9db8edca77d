/*
 * Checks the data-binding layer from three sides. A Binder exposes an object's properties as
 * named, shared bindings, DataService holds loose named values of any type, and BindView
 * components push a bound value into a UnityEvent. Each test builds a source, binds by name,
 * collects what a listener hears into a list and compares that list. View and SentFromInit put a
 * view together by setting its binding id and event fields by name through TestSupport.
 * SentFromInit then drives the view through Init and half a second of frames, so smoothed and
 * unsmoothed views share one test body.
 */
using System.Collections.Generic;
using System.Linq;
using DataBinding;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityStub;

public class DataBindingTests
{
    /// <summary>
    /// Two int properties that differ only by the NonBindable attribute, so a test can tell a bound
    /// property from a skipped one.
    /// </summary>
    private class Settings
    {
        public int Shown { get; set; }
        [NonBindable] public int Hidden { get; set; }
    }

    [SetUp]
    public void SetUp()
    {
        // Returns the engine stub to a fresh state before each test, since the view tests below
        // count values sent over frames run with Engine.Step and Engine.RunFor.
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

        // The second argument decides notification: Set(4, true) reaches the listener and Set(6,
        // false) writes silently, so the property ends at 6 while heard holds only 4.
        binding.Set(4, true);
        binding.Set(6, false);

        Assert.AreEqual(6, settings.Shown);
        CollectionAssert.AreEqual(new[] { 4 }, heard);
        // Binding the same name again is expected to return the very same instance, listener
        // included, not a fresh copy.
        Assert.AreSame(binding, binder.Bind<int>("Shown"), "one shared binding per name");
    }

    [Test]
    public void PizzaModel_QuantityChanges_ReachItsBinding()
    {
        var model = new PizzaModel(TestSupport.Order());
        var heard = new List<int>();
        model.Bind<int>("Quantity").AddListener(heard.Add);

        model.Quantity = 7;
        // StartOver is expected to put Quantity back to 1 and notify, so the listener hears 7 and
        // then 1.
        model.Reset(ResetOptions.StartOver);

        CollectionAssert.AreEqual(new[] { 7, 1 }, heard);
    }

    [Test]
    public void Binder_SkipsNonBindableProperties()
    {
        var binder = new Binder(new Settings());

        binder.Set("Shown", 3);

        Assert.AreEqual(3, binder.Get<int>("Shown"));
        // Hidden carries NonBindable, so the binder keeps no entry for it and Get throws
        // KeyNotFoundException instead of returning a default.
        Assert.Throws<KeyNotFoundException>(() => binder.Get<int>("Hidden"));
    }

    [Test]
    public void DataService_BindingMadeBeforeSet_HearsTheSet()
    {
        var data = new DataService();
        // The binding is made before any value exists under "title"; the test checks that it still
        // hears the first Set.
        var binding = data.Bind<string>("title");
        var heard = new List<string>();
        binding.AddListener(heard.Add);

        data.Set("title", "Margherita");
        // A Set under another name doesn't reach the title listener, but it adds a (count, int)
        // entry to the bindable info, whose type follows the value that was set.
        data.Set("count", 2);

        CollectionAssert.AreEqual(new[] { "Margherita" }, heard);
        Assert.AreEqual("Margherita", binding.Get());
        CollectionAssert.AreEquivalent(new[] { ("title", typeof(string)), ("count", typeof(int)) }, data.GetBindableInfo().Select(i => (i.name, i.type)));
    }

    /// <summary>
    /// Puts a T on a new GameObject whose BindingId names bindingName, and fills the event field
    /// named eventField with the given event or, by default, a fresh StringEvent.
    /// </summary>
    private static T View<T>(string bindingName, string eventField = "stringEvent", UnityEventBase sent = null) where T : BindView
    {
        var view = new GameObject("view").AddComponent<T>();
        var id = new BindingId();
        TestSupport.Set(id, "name", bindingName);
        TestSupport.Set(view, "bindingId", id);
        TestSupport.Set(view, eventField, sent ?? new StringEvent());
        return view;
    }

    /// <summary>
    /// What an enabled view sends from Init through half a second, its value set before Init.
    /// </summary>
    private static List<TSent> SentFromInit<TView, TSent, TEvent>(object bound, string eventField, float smoothTime)
        where TView : BindView where TEvent : UnityEvent<TSent>, new()
    {
        var data = new DataService();
        // The value is stored before the view exists, so anything heard has to come from Init
        // reading the current value, not from a change notice.
        data.Set("value", bound);
        var sent = new TEvent();
        var heard = new List<TSent>();
        sent.AddListener(heard.Add);
        var view = View<TView>("value", eventField, sent);
        TestSupport.Set(view, "smoothTime", smoothTime);
        // Enabled before Init so the per-frame update runs during the half second; a smoothed view
        // that eased up from zero would send other values in that time.
        view.enabled = true;
        view.Init(data);
        Engine.RunFor(0.5f);
        return heard;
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

        // Init runs twice. The expected list shows "Pizza: Veggie" twice but "Pizza: Margherita"
        // once, so a repeat Init shows the value again without adding a second listener.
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
        // One frame after the change, shown holds the Init value and one eased value still below
        // 10.
        Engine.Step();
        Assert.AreEqual(2, shown.Count);
        Assert.AreEqual("0", shown[0], "Init shows the bound value");
        Assert.Less(int.Parse(shown[1]), 10, "first frame is on the way");

        Engine.RunFor(3f);
        Assert.AreEqual("10", shown.Last());
        // With smoothing on, the view is expected to disable itself once it reaches 10.
        Assert.IsFalse(view.enabled, "stops updating once there");
    }

    // Smoothed or not, each view shows the bound value from Init, and an enabled one holds it
    // rather than easing toward zero.
    [TestCase(0.2f), TestCase(0f)]
    public void FloatBind_FromInit_SendsTheBoundValue(float smoothTime)
    {
        // Distinct folds the repeated per-frame sends together, so the list must reduce to exactly
        // the bound value, with no zero and no in-between value.
        CollectionAssert.AreEqual(new[] { 2.5f }, SentFromInit<FloatBind, float, FloatEvent>(2.5f, "floatEvent", smoothTime).Distinct());
    }

    [TestCase(0.2f), TestCase(0f)]
    public void IntBind_FromInit_SendsTheBoundValue(float smoothTime)
    {
        CollectionAssert.AreEqual(new[] { 10 }, SentFromInit<IntBind, int, IntEvent>(10, "intEvent", smoothTime).Distinct());
    }

    [TestCase(0.2f), TestCase(0f)]
    public void FormattedInt_FromInit_ShowsTheBoundValue(float smoothTime)
    {
        CollectionAssert.AreEqual(new[] { "10" }, SentFromInit<FormattedInt, string, StringEvent>(10, "stringEvent", smoothTime).Distinct());
    }

    [TestCase(0.2f), TestCase(0f)]
    public void Vector2Bind_FromInit_SendsTheBoundValue(float smoothTime)
    {
        CollectionAssert.AreEqual(new[] { new Vector2(3, 4) }, SentFromInit<Vector2Bind, Vector2, Vector2Event>(new Vector2(3, 4), "vector2Event", smoothTime).Distinct());
    }

    [TestCase(0.2f), TestCase(0f)]
    public void EulerBind_FromInit_SendsTheBoundRotation(float smoothTime)
    {
        // EulerBind is bound to a Vector3 of Euler angles and sends a Quaternion; yaw is rounded
        // to whole degrees so float error in eulerAngles doesn't split Distinct.
        var sent = SentFromInit<EulerBind, Quaternion, QuaternionEvent>(new Vector3(0, 90, 0), "quaternionEvent", smoothTime);
        CollectionAssert.AreEqual(new[] { 90 }, sent.Select(q => Mathf.RoundToInt(q.eulerAngles.y)).Distinct());
    }

    [TestCase(0.2f), TestCase(0f)]
    public void QuaternionBind_FromInit_SendsTheBoundRotation(float smoothTime)
    {
        // Same check for a value that is already a Quaternion, with yaw rounded the same way.
        var sent = SentFromInit<QuaternionBind, Quaternion, QuaternionEvent>(Quaternion.Euler(0, 90, 0), "quaternionEvent", smoothTime);
        CollectionAssert.AreEqual(new[] { 90 }, sent.Select(q => Mathf.RoundToInt(q.eulerAngles.y)).Distinct());
    }
}
