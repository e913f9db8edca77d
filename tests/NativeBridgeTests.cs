/*
 * Drives AndroidNativeBridge through the AndroidHost queue and the simulated Engine clock.
 * Incoming messages are queued as serialized NativeContentContainer JSON. Engine.RunFor advances
 * time so the bridge's polling drains the queue and passes typed data to callbacks registered with
 * OnData. Outgoing traffic is read back from AndroidHost.Sent and parsed into JObjects so fields
 * can be compared. Exit is checked for the order of what it sends, for sending the cart only once,
 * for asking the engine to quit, and for dropping stored data and pending callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityStub;

// The Android bridge as the host drives it: messages queued on the wrapper's NativeBridge class,
// polled once a second; messages to the host handed to NativeSendMessage.
public class NativeBridgeTests
{
    private AndroidNativeBridge bridge;

    [SetUp]
    public void SetUp()
    {
        // Engine state is reset before the bridge is constructed, so the new bridge starts against
        // a cleared engine rather than one left by an earlier test.
        Engine.Reset();
        bridge = new AndroidNativeBridge();
    }

    /// <summary>
    /// The content argument is already a JSON string, so it is serialized as a text value inside
    /// the container, not as a nested object.
    /// </summary>
    private static string Message(string type, string content)
    {
        return JsonConvert.SerializeObject(new NativeContentContainer { contentType = type, content = content });
    }

    private static List<JObject> Sent()
    {
        // Each entry in AndroidHost.Sent is a raw JSON string; parsing lets tests index
        // contentType and content by name.
        return AndroidHost.Sent.Select(JObject.Parse).ToList();
    }

    [Test]
    public void EachContentType_ReachesItsProvider()
    {
        CurrentOrderData order = null;
        DefaultOrderData defaultPizza = null;
        ClientIdData client = null;
        bridge.OnData((CurrentOrderData x) => order = x);
        bridge.OnData((DefaultOrderData x) => defaultPizza = x);
        bridge.OnData((ClientIdData x) => client = x);

        AndroidHost.Enqueue(Message(NativeBridge.PIZZACHEF_DETAILS, Resources.Load<TextAsset>("debug.current.order").text));
        AndroidHost.Enqueue(Message(NativeBridge.DEFAULT_PIZZA, Resources.Load<TextAsset>("debug.default.order").text));
        AndroidHost.Enqueue(Message(NativeBridge.CLIENT_ID, "{\"ClientId\":\"555.777\"}"));
        // 3.5 simulated seconds spans at least three of the once-a-second polls, leaving room for
        // all three queued messages to be handled.
        Engine.RunFor(3.5f);

        Assert.AreEqual("VEGGIE", order.Data.Product.ProductCode);
        Assert.AreEqual("MARGHERITA", defaultPizza.Data.ProductCode);
        Assert.AreEqual("555.777", client.Data.ClientId);
    }

    [Test]
    public void NullTextAndUnknownType_AreSkipped_LaterMessagesStillArrive()
    {
        ClientIdData client = null;
        bridge.OnData((ClientIdData x) => client = x);

        // A bare "NULL" text and a container with an unrecognized contentType must both be passed
        // over without throwing into Engine.Exceptions, and the CLIENT_ID message queued after
        // them must still be delivered.
        AndroidHost.Enqueue("NULL");
        AndroidHost.Enqueue(Message("SOMETHING_NEW", "{}"));
        AndroidHost.Enqueue(Message(NativeBridge.CLIENT_ID, "{\"ClientId\":\"42\"}"));
        Engine.RunFor(3.5f);

        Assert.AreEqual("42", client.Data.ClientId);
        CollectionAssert.IsEmpty(Engine.Exceptions);
    }

    [Test]
    public void Exit_SendsCartBeforeExitMessage_ThenQuits()
    {
        // InitCart sets the cart's orderItemId and SaveToCart adds the current configuration, so
        // Exit has a non-empty cart to send.
        bridge.InitCart("item-9");
        bridge.SaveToCart(new PizzaModel(TestSupport.Order()));

        bridge.Exit(ExitCode.Checkout, "done");

        var sent = Sent();
        // The cart goes out as PRODUCT_CONFIGURATION before the CHECKOUT message that carries the
        // reason text.
        CollectionAssert.AreEqual(new[] { NativeBridge.PRODUCT_CONFIGURATION, NativeBridge.CHECKOUT }, sent.Select(m => (string)m["contentType"]));
        // The cart's content is itself a JSON string, so it is parsed a second time to reach
        // orderItemId and items.
        var cart = JObject.Parse((string)sent[0]["content"]);
        Assert.AreEqual("item-9", (string)cart["orderItemId"]);
        Assert.AreEqual("VEGGIE", (string)cart["items"][0]["ProductCode"]);
        Assert.AreEqual("done", (string)sent[1]["content"]);
        Assert.IsTrue(Engine.QuitRequested);
    }

    [TestCase(ExitCode.Canceled, NativeBridge.CANCELED)]
    [TestCase(ExitCode.Error, NativeBridge.ERROR)]
    public void Exit_AfterEarlierExit_SendsOnlyItsExitMessage(ExitCode code, string type)
    {
        bridge.SaveToCart(new PizzaModel(TestSupport.Order()));
        bridge.Exit(ExitCode.Checkout);
        // Messages from the first Checkout exit are cleared so the count below covers only the
        // second exit.
        AndroidHost.Sent.Clear();

        bridge.Exit(code, "why");

        // Exactly one message is expected: the cart sent by the first exit is not sent again, only
        // the CANCELED or ERROR message with its reason.
        Assert.AreEqual(1, AndroidHost.Sent.Count);
        Assert.AreEqual(type, (string)Sent()[0]["contentType"]);
        Assert.AreEqual("why", (string)Sent()[0]["content"]);
    }

    [Test]
    public void Exit_ForgetsProvidedDataAndWaitingCallbacks()
    {
        // ClientIdData is provided before Exit, and a DefaultOrderData callback is left waiting;
        // Exit should discard both.
        bridge.Provide(new ClientIdData(new Belremex.Common.Rest.Api.GoogleAnalytics { ClientId = "old" }));
        int waitingCalls = 0;
        bridge.OnData((DefaultOrderData x) => waitingCalls++);

        bridge.Exit(ExitCode.Canceled);

        var clientIds = new List<string>();
        bridge.OnData((ClientIdData x) => clientIds.Add(x.Data.ClientId));
        // The new subscriber receives nothing right away, so the "old" client id did not outlive
        // Exit.
        Assert.IsEmpty(clientIds, "no stale client id after exit");
        bridge.Provide(new ClientIdData(new Belremex.Common.Rest.Api.GoogleAnalytics { ClientId = "new" }));
        bridge.Provide(new DefaultOrderData(TestSupport.DefaultProduct()));

        // Only data provided after Exit reaches the new subscriber, and the callback registered
        // before Exit stays at zero calls even though DefaultOrderData arrives.
        CollectionAssert.AreEqual(new[] { "new" }, clientIds);
        Assert.AreEqual(0, waitingCalls);
    }
}
