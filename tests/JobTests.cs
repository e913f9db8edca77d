/*
 * Drives the whole app end to end against an engine stub, one test per user journey. Start resets
 * the engine and sends Console output into a StringWriter. It hands the player setup a platform, a
 * blob folder and a temporary data folder, then starts the scenes and, unless told otherwise,
 * plays the order messages. Run feeds command lines to Commands and fails on any "error:" that a
 * line printed. The small helpers read state back through Commands.Find, scene components or the
 * messages recorded on AndroidHost. TearDown undoes Start's global changes and fails the test if
 * any script threw along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belremex;
using Belremex.PizzaChef;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using PizzaChefPlayer;
using PlayerScenes = PizzaChefPlayer.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.SceneManagement;
using UnityEngine.XR.ARFoundation;
using UnityStub;
using Object = UnityEngine.Object;

// The jobs of the start, each played as the player plays it: the scenes it builds, the host's
// messages, the user's taps and drags, the device's answers, and frames run with `wait`.
public class JobTests
{
    /// <summary>
    /// The two host messages that make up an order, default pizza first and details second,
    /// followed by four seconds of frames so the order can load.
    /// </summary>
    private static readonly string[] Order = { "send DEFAULT_PIZZA samples/default.json", "send PIZZACHEF_DETAILS samples/order.json", "wait 4" };
    /// <summary>
    /// Turns AR on, adds a plane at (0, -0.6, 1.4) and puts the phone at the origin pitched 30°
    /// down. A ray from there meets y = -0.6 at z = 0.6 / tan 30° ≈ 1.04, where the placement test
    /// expects the pizza.
    /// </summary>
    private static readonly string[] ArPlaneInView = { "tap arModeSwitch", "wait 2", "plane 0 -0.6 1.4", "phone 0 0 0 30", "wait 2" };
    private const string Unavailable = "AR is not available on this device, so your pizza is shown in 3D.";
    private StringWriter output;
    private TextWriter console;
    private Commands commands;
    /// <summary>
    /// data is this test's temporary folder; oldData and oldBlobs hold the global paths that
    /// TearDown puts back.
    /// </summary>
    private string data, oldData, oldBlobs;

    /// <summary>
    /// Starts the app as the player does (scene 0, then Pizza Chef), by default on Android with
    /// the sample order sent and the assets downloaded.
    /// </summary>
    private void Start(string platform = "android", string blobs = null, bool order = true)
    {
        Engine.Reset();
        // Console output is captured so Run can check what each command printed and the analytics
        // test can read its lines; the real writer is kept for TearDown.
        console = Console.Out;
        output = new StringWriter();
        Console.SetOut(output);
        data = TestSupport.TempFolder();
        // Saved before Setup, which is handed the blob root and data folder, so TearDown can
        // restore the values the next test starts from.
        oldData = Engine.PersistentDataPath;
        oldBlobs = BlobFolder.Root;
        PlayerScenes.Setup(PlayerScenes.ParsePlatform(platform), blobs, data);
        // Commands writes into the same StringWriter, so its "error:" lines land where Run looks
        // for them.
        commands = new Commands(output);
        PlayerScenes.Start();
        if (order)
        {
            Run(Order);
        }
    }

    /// <summary>
    /// Runs player commands; a command the player can't carry out (no such object) fails the test.
    /// </summary>
    private void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            // The length before the command marks where this line's output starts, so only text
            // that this line printed is checked.
            int mark = output.GetStringBuilder().Length;
            commands.Run(line);
            StringAssert.DoesNotContain("error:", output.ToString().Substring(mark), line);
        }
    }

    [TearDown]
    public void TearDown()
    {
        // console is null when Start never ran or this cleanup has already happened, and then
        // there is nothing to undo.
        if (console == null)
        {
            return;
        }
        Console.SetOut(console);
        console = null;
        Engine.PersistentDataPath = oldData;
        BlobFolder.Root = oldBlobs;
        Directory.Delete(data, true);
        // Checked last, after the globals are restored, so a test that passed all its asserts
        // still fails if any script threw.
        CollectionAssert.IsEmpty(Engine.Exceptions.Select(e => e.Message), "scripts threw");
    }

    private static string Text(string path) => Commands.Find(path).GetComponent<TMP_Text>().text;
    private static bool Shown(string path) => Commands.Find(path) != null;
    private static int Quantity(string code) => Item(code).Model.Quantity;
    /// <summary>
    /// Carousel items are named "CarouselItem [CODE]", so Quantity reads the model of the item with
    /// that component code.
    /// </summary>
    private static CarouselItem Item(string code) => Commands.Find("CarouselItem [" + code + "]").GetComponent<CarouselItem>();
    /// <summary>
    /// Takes the single line of the Pizza object's dump that lists its pieces; Single fails if
    /// there are none or several.
    /// </summary>
    private static string Pieces() => Commands.Show(Commands.Find("Pizza")).Split('\n').Single(l => l.Contains("pieces:"));
    /// <summary>
    /// Each message sent to the Android host is JSON; this returns their contentType fields in the
    /// order they were sent.
    /// </summary>
    private static string[] SentTypes() => AndroidHost.Sent.Select(j => (string)JObject.Parse(j)["contentType"]).ToArray();
    private static bool ArSwitch() => Object.FindObjectOfType<SwitchButton>().SwitchState;
    private static float Fog() => ((CanvasGroup)TestSupport.Get(Object.FindObjectOfType<FogOverlay>(), "fogGroup")).alpha;
    /// <summary>
    /// The pizza's position in the AR session origin's local space, so the asserts don't depend on
    /// where the origin sits in the world.
    /// </summary>
    private static Vector3 PizzaInSession() => Object.FindObjectOfType<ARSessionOrigin>().transform.InverseTransformPoint(Object.FindObjectOfType<PizzaView>().transform.position);

    [Test]
    public void Launch_BootstrapLoadsPizzaChef_WaitingForTheOrder()
    {
        // Without the order, the scene loads but stays on the loading view, with the NATIVE_BRIDGE
        // object already present.
        Start(order: false);
        Run("wait 0.5");
        Assert.AreEqual("01_PizzaChef", SceneManager.GetActiveScene().name);
        Assert.AreEqual(ViewState.In, Object.FindObjectOfType<LoadingView>().ViewState);
        Assert.IsNotNull(GameObject.Find("NATIVE_BRIDGE"));
    }

    [Test]
    public void OrderMessages_InAnyOrder_UnknownTypeIgnored()
    {
        Start(order: false);
        // Details arrive before the default pizza, with an unknown HELLO message in between, and
        // the result still matches the usual order: Camembert and Chicken at 1.
        Run("send PIZZACHEF_DETAILS samples/order.json", "send HELLO samples/unknown.json", "send DEFAULT_PIZZA samples/default.json", "wait 5");
        Assert.AreEqual(1, Quantity("CAMEMBRT"));
        Assert.AreEqual(1, Quantity("CHICKEN"));
        Assert.AreEqual(ViewState.In, Object.FindObjectOfType<HudView>().ViewState);
    }

    [Test]
    public void Download_ShowsProgress_ThenTheHud()
    {
        Start(order: false);
        Run(Order[0], Order[1], "wait 0.5");
        var seen = new List<string>();
        // Reads the progress text every 0.1 s for up to 6 s, stopping once the loading view is
        // gone; null marks a frame with no progress text.
        for (int i = 0; i < 60 && Shown("LoadingView"); i++)
        {
            Run("wait 0.1");
            seen.Add(Shown("LoadingView/progressText") ? Text("LoadingView/progressText") : null);
        }
        // At least one reading strictly between 0% and 100% shows that progress appeared part way;
        // the full list goes into the failure message.
        Assert.That(seen.Where(t => !string.IsNullOrEmpty(t)).Select(t => int.Parse(t.TrimEnd('%'))), Has.Some.InRange(1, 99), string.Join(",", seen));
        Run("wait 2");
        Assert.IsFalse(Shown("LoadingView"));
        Assert.AreEqual(ViewState.In, Object.FindObjectOfType<HudView>().ViewState);
    }

    [Test]
    public void MissingBlobFolder_CouldNotDownload_RetryAsksAgain_CancelSendsError()
    {
        // A blob root that doesn't exist makes the download fail at start, so the dialog is up by
        // the first assert.
        Start(blobs: Path.Combine(Path.GetTempPath(), "pizzachef-nowhere"));
        Assert.AreEqual("Could not download", Text("DialogView/titleText"));
        Assert.AreEqual("Retry", Text("buttonAText"));
        Assert.AreEqual("Cancel", Text("buttonCancelText"));
        var dialog = Object.FindObjectsOfType<DialogView>(true).Single();
        Run("tap buttonA", "wait 4");
        // Unity's overloaded == reports a destroyed object as null, so this shows Retry tore down
        // the old dialog; the next title check shows a new one in its place.
        Assert.IsTrue(dialog == null, "Retry loads the scenes again");
        Assert.AreEqual("Could not download", Text("DialogView/titleText"));
        Run("tap buttonCancel", "wait 2");
        // Cancel sends exactly one message, of type ERROR, and then asks to quit.
        CollectionAssert.AreEqual(new[] { "ERROR" }, SentTypes());
        Assert.IsTrue(Engine.QuitRequested);
    }

    [Test]
    public void Carousel_CrustsByName_Sauces_ToppingsWithVeganAfterCheese_PostBakeLast()
    {
        Start();
        // Sibling index gives the order of the items on screen.
        var codes = Object.FindObjectsOfType<CarouselItem>().OrderBy(i => i.transform.GetSiblingIndex()).Select(i => i.Model.ComponentCode);
        CollectionAssert.AreEqual(new[] { "CLASSIC", "STUFFED", "THIN", "TOMATO", "BBQ", "CREME", "CAMEMBRT", "CHICKEN", "CHEESE",
            "CHVEGAN", "MUSHROOM", "PINEAPPL", "ONION", "BBQDRIZ" }, codes);
    }

    [Test]
    public void CrustAndSauce_ATapChoosesTheOnlyOne()
    {
        Start();
        Run("tap CarouselItem [THIN]", "wait 1.5", "tap CarouselItem [BBQ]", "wait 1.5");
        // Choosing THIN and BBQ drops CLASSIC and TOMATO to 0, so each group keeps exactly one
        // item at 1.
        Assert.AreEqual(new[] { 0, 1, 0, 1 }, new[] { Quantity("CLASSIC"), Quantity("THIN"), Quantity("TOMATO"), Quantity("BBQ") });
        StringAssert.Contains("crust thin, sauce bbq,", Pieces());
        StringAssert.DoesNotContain("classic", Pieces());
    }

    [Test]
    public void Toppings_ScrolledToByDrag_AddedByIconOrDrag_RemovedByDrag_PiecesFollow_PineappleEgg()
    {
        Start();
        // A 400-pixel leftward drag scrolls the carousel to the toppings section.
        Run("drag Carousel -400 0", "wait 2");
        Assert.AreEqual("Toppings", Text("ingredientSectionHeader/sectionText"));
        Run("tap CarouselItem [MUSHROOM]", "wait 1", "tap CarouselItem [MUSHROOM]/addIcon", "wait 1");
        Assert.AreEqual(1, Quantity("MUSHROOM"));
        StringAssert.Contains("mushroom slice", Pieces());
        // A drag with +60 x adds and one with -60 x removes, as the quantities of 1 for pineapple
        // and 0 for camembert show.
        Run("drag CarouselItem [PINEAPPL] 60 120", "wait 1", "drag CarouselItem [CAMEMBRT] -60 120", "wait 1.5");
        Assert.AreEqual(new[] { 1, 0 }, new[] { Quantity("PINEAPPL"), Quantity("CAMEMBRT") });
        StringAssert.DoesNotContain("camembert", Pieces());
        // Adding pineapple is expected to start its animator on the Pizza object.
        StringAssert.Contains("pineappleAnimator  Animator[Play]", Commands.Show(Commands.Find("Pizza")));
    }

    [Test]
    public void Toppings_FiveAtMost_PopupUntilOneGoes_TwoOfOneAtMost()
    {
        Start();
        // The default pizza has three toppings (cheese, chicken, camembert), so a mushroom and a
        // second chicken make five and show the limit popup.
        Run("drag CarouselItem [MUSHROOM] 60 120", "wait 1", "drag CarouselItem [CHICKEN] 60 120", "wait 1");
        Assert.AreEqual("You can choose up to 5 toppings.", Text("PopupMessage/messageText"));
        // At five, a pineapple drag is refused, and chicken, already at two, has its add icon
        // disabled.
        Run("drag CarouselItem [PINEAPPL] 60 120", "wait 1", "tap CarouselItem [CHICKEN]", "wait 1");
        Assert.AreEqual(0, Quantity("PINEAPPL"));
        Assert.IsFalse(Commands.Find("CarouselItem [CHICKEN]/addIcon").GetComponent<AddRemoveIcon>().enabled);
        // Removing camembert drops the count to four, and the popup goes away.
        Run("drag CarouselItem [CAMEMBRT] -60 120", "wait 1.5");
        Assert.IsFalse(Shown("PopupMessage"));
    }

    [Test]
    public void Toppings_VeganCheeseTakesCheesesPlace()
    {
        Start();
        // Vegan cheese and cheese swap places: adding either one sets the other to 0.
        Run("drag CarouselItem [CHVEGAN] 60 120", "wait 1");
        Assert.AreEqual(new[] { 1, 0 }, new[] { Quantity("CHVEGAN"), Quantity("CHEESE") });
        Run("drag CarouselItem [CHEESE] 60 120", "wait 1");
        Assert.AreEqual(new[] { 0, 1 }, new[] { Quantity("CHVEGAN"), Quantity("CHEESE") });
    }

    [Test]
    public void View3D_KeepsItsWidth_TapShowsTheRecipe_DragTurns_ThenAutoRotates()
    {
        Start();
        var camera = Commands.Find("3D Camera").GetComponent<Camera>();
        // Horizontal field of view from the vertical fieldOfView and aspect:
        // 2·atan(tan(fov/2)·aspect) must come to 45°, so the view keeps its width whatever the
        // screen shape.
        Assert.AreEqual(45f, 2f * Mathf.Atan(Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * camera.aspect) * Mathf.Rad2Deg, 0.01f);
        Run("tap CarouselItem [STUFFED]", "wait 1.5", "tap Pizza", "wait 1");
        Assert.AreEqual("Stuffed Crust", Text("RecipeView/crustText"));
        Assert.AreEqual("Tomato Sauce", Text("RecipeView/sauceText"));
        // Toppings are listed as count x name, one per line.
        Assert.AreEqual("1x Mozzarella\n1x Chicken Breast\n1x Camembert", Text("RecipeView/toppingsText"));
        Run("tap RecipeView/closeButton", "wait 1");
        var orbit = Object.FindObjectOfType<OrbitCamera>().transform;
        float before = orbit.eulerAngles.y;
        Run("drag Pizza 30 0", "wait 2");
        float turned = orbit.eulerAngles.y;
        // A 30-pixel drag to the right turns the orbit to -50° of yaw, within one degree.
        Assert.AreEqual(-50f, Mathf.DeltaAngle(before, turned), 1f);
        Run("wait 2");
        // After two more seconds with no input, the yaw has moved more than 10° on its own.
        Assert.Greater(Mathf.DeltaAngle(turned, orbit.eulerAngles.y), 10f);
    }

    [Test]
    public void Views_ComeInAndGoOut_InOrder()
    {
        Start();
        var recipe = Object.FindObjectsOfType<RecipeView>(true).Single();
        var states = new List<ViewState>();
        // Records every state the recipe view enters, in order, so the whole in-and-out sequence
        // can be compared.
        recipe.OnViewStateChanged += (from, to) => states.Add(to);
        Run("tap Pizza", "wait 1", "tap RecipeView/closeButton", "wait 1");
        CollectionAssert.AreEqual(new[] { ViewState.TransitioningIn, ViewState.In, ViewState.TransitioningOut, ViewState.Out }, states);
        Assert.IsFalse(recipe.gameObject.activeSelf);
    }

    [Test]
    public void Ar_CameraDenied_Stays3D()
    {
        Start();
        // With the camera denied, turning AR on falls back: the switch goes off, the 3D display
        // stays on and the tutorial shows the unavailable message.
        Run("camera deny", "tap arModeSwitch", "wait 1");
        Assert.IsFalse(ArSwitch());
        Assert.AreEqual(Unavailable, Text("Tutorial/instructionText"));
        Assert.IsTrue(Object.FindObjectOfType<NonARPizzaDisplayController>().enabled);
    }

    [Test]
    public void Ar_DeniedBefore_SettingsDialogAsksAgain_AllowedThenTracks()
    {
        Start();
        // Denied once and the notice dismissed, then permission allowed and the switch tapped
        // again, which brings up a dialog asking to turn AR on.
        Run("camera deny", "tap arModeSwitch", "wait 1", "tap okButton", "camera allow", "tap arModeSwitch", "wait 1");
        Assert.AreEqual("Want to turn AR on?", Text("DialogView/titleText"));
        // Cancel on that dialog still leaves AR on, and tracking begins.
        Run("tap buttonCancel", "wait 2");
        Assert.IsFalse(Shown("DialogView"));
        Assert.IsTrue(ArSwitch());
        Assert.AreEqual("Move your phone slowly to find a flat surface.", Text("Tutorial/instructionText"));
    }

    [Test]
    public void Ar_DeviceUnsupported_SwitchBackOff_3DStays()
    {
        Start();
        Run("ar unsupported", "tap arModeSwitch", "wait 2");
        Assert.IsFalse(ArSwitch());
        Assert.AreEqual(Unavailable, Text("Tutorial/instructionText"));
        Assert.IsTrue(Object.FindObjectOfType<NonARPizzaDisplayController>().enabled);
        Assert.IsFalse(Object.FindObjectOfType<ARPizzaDisplayController>().enabled);
    }

    [Test]
    public void Ar_Tracking_Plane_MarkerWhereThePhoneLooks_TapPlaces_DragMoves_Off_OnAgainPlacesAgain()
    {
        Start();
        Run(ArPlaneInView);
        var marker = Object.FindObjectOfType<FloatingTargetMarker>();
        Assert.IsTrue(marker.enabled);
        Assert.AreEqual("Tap to place your pizza.", Text("Tutorial/instructionText"));
        StringAssert.StartsWith("Tap to set the pizza", Text("PopupMessage/messageText"));
        // A Began then an Ended touch at the same point makes a tap, which places the pizza where
        // the marker is.
        Run("touch 540 960 Began", "touch 540 960 Ended", "wait 2");
        var placed = PizzaInSession();
        Assert.Less(Vector3.Distance(new Vector3(0, -0.6f, 0.6f / Mathf.Tan(30 * Mathf.Deg2Rad)), placed), 0.01f);
        Run("drag Pizza 200 -100", "wait 1");
        var moved = PizzaInSession();
        // Dragging slides the pizza over the plane: it stays at height -0.6 and moves more than
        // 0.1.
        Assert.AreEqual(-0.6f, moved.y, 0.01f);
        Assert.Greater((moved - placed).magnitude, 0.1f);
        Run("tap arModeSwitch", "wait 2");
        Assert.IsFalse(ArSwitch());
        Assert.IsFalse(Object.FindObjectOfType<ARPizzaDisplayController>().enabled);
        Assert.IsTrue(Object.FindObjectOfType<NonARPizzaDisplayController>().enabled);
        Run("tap arModeSwitch", "wait 2");
        Assert.IsTrue(marker.enabled);
        Run("touch 540 960 Began", "touch 540 960 Ended", "wait 2");
        // Turning AR back on and tapping again puts the pizza back at the first spot, not where it
        // was dragged.
        Assert.Less(Vector3.Distance(placed, PizzaInSession()), 0.01f);
        Assert.IsTrue(Shown("Pizza"));
    }

    [Test]
    public void Ar_CeilingNearerThanTheTable_TableStaysTheShownSurface()
    {
        Start();
        Run(ArPlaneInView);
        // A downward-facing plane at (0, 1.2, 0.5) is about 1.3 from the phone, against roughly
        // 1.52 for the table, yet the table stays active and the ceiling is hidden.
        ArDevice.AddPlane(new Vector3(0, 1.2f, 0.5f), 1f, PlaneAlignment.HorizontalDown);
        Run("wait 2");
        var planes = Object.FindObjectsOfType<ARPlane>(true);
        Assert.IsTrue(planes.Single(p => p.boundedPlane.Alignment == PlaneAlignment.HorizontalUp).gameObject.activeSelf, "the table");
        Assert.IsFalse(planes.Single(p => p.boundedPlane.Alignment == PlaneAlignment.HorizontalDown).gameObject.activeSelf, "the ceiling");
    }

    [Test]
    public void Ar_PhoneOverThePizza_FogRises_TouchesWipeIt_ClearsWhenMovedAway()
    {
        Start();
        Run(ArPlaneInView);
        // After placing, the phone moves to 0.3 above the pizza at (0, -0.6, 1.04), looking
        // straight down, and the fog rises past 0.3.
        Run("touch 540 960 Began", "touch 540 960 Ended", "phone 0 -0.3 1.04 90", "wait 3");
        float fogged = Fog();
        Assert.Greater(fogged, 0.3f);
        // Three Began touches and one Ended wipe off at least 0.15 of the fog's alpha.
        Run("touch 540 960 Began", "touch 540 960 Began", "touch 540 960 Began", "touch 540 960 Ended");
        Assert.Less(Fog(), fogged - 0.15f);
        Run("phone 0 0 0 30", "wait 4");
        // Moving back to the starting pose clears the fog fully within four seconds.
        Assert.AreEqual(0f, Fog());
    }

    [Test]
    public void AddToOrder_TooFewToppings_DialogSaysSo()
    {
        Start();
        // Removing camembert and chicken from the three-topping default leaves one topping, below
        // the minimum of two.
        Run("drag CarouselItem [CAMEMBRT] -60 120", "wait 1", "drag CarouselItem [CHICKEN] -60 120", "wait 1", "tap addToOrderButton", "wait 1");
        Assert.AreEqual("Please choose at least 2 toppings.", Text("DialogView/messageText"));
        Assert.IsFalse(Shown("ExtraLargeOfferView"));
        Run("tap buttonA", "wait 1");
        Assert.IsFalse(Shown("DialogView"));
    }

    [Test]
    public void AddToOrder_ExtraLarge_Quantity_Checkout_SendsConfigurationThenCheckout()
    {
        Start();
        // Extra large, continue, then increase takes the quantity from 1 to 2.
        Run("tap addToOrderButton", "wait 1", "tap extraLargeButton", "wait 1", "tap continueButton", "wait 1", "tap increaseButton", "wait 0.5");
        Assert.AreEqual("2", Text("SelectQuantityView/quantityText"));
        Run("tap confirmButton", "wait 2", "tap checkoutButton", "wait 2");
        CollectionAssert.AreEqual(new[] { "PRODUCT_CONFIGURATION", "CHECKOUT" }, SentTypes());
        // The first message's content is itself a JSON string, so it is parsed twice to reach its
        // single item.
        var item = JObject.Parse((string)JObject.Parse(AndroidHost.Sent[0])["content"])["items"].Single();
        Assert.AreEqual(new object[] { "CHICKCAMB", "Pizza.ExtraLarge", 2 }, new object[] { (string)item["ProductCode"], (string)item["ProductSizeCode"], (int)item["Quantity"] });
        Assert.IsTrue(Engine.QuitRequested);
    }

    [Test]
    public void AddToOrder_Closed_ATapOutsideShowsNoUnavailableMessage()
    {
        Start();
        Run("tap CarouselItem [THIN]", "wait 1.5", "tap addToOrderButton", "wait 1", "tap AddToOrderView/closeButton", "tap Foreground", "wait 0.1");
        // The transition's scale staying at one shows that a tap outside, after closing, doesn't
        // play the unavailable message.
        Assert.AreEqual(Vector3.one, Commands.Find("tapOutUnavaliableTransition").transform.localScale, "the message does not play");
    }

    [Test]
    public void StartOver_PizzaGoesInTheCart_DefaultPizzaComesBack()
    {
        Start();
        Run("tap addToOrderButton", "wait 1", "tap largeButton", "wait 0.5", "tap continueButton", "wait 1", "tap confirmButton", "wait 2", "tap startOverButton", "wait 3");
        // After start over only cheese remains: CHEESE at 1, CAMEMBRT and CHICKEN at 0.
        Assert.AreEqual(new[] { 1, 0, 0 }, new[] { Quantity("CHEESE"), Quantity("CAMEMBRT"), Quantity("CHICKEN") });
        StringAssert.EndsWith("pieces: crust classic, sauce tomato, cheese layer", Pieces());
        Run("drag CarouselItem [PINEAPPL] 60 120", "wait 1", "tap addToOrderButton", "wait 1", "tap largeButton", "wait 0.5",
            "tap continueButton", "wait 1", "tap confirmButton", "wait 2", "tap checkoutButton", "wait 2");
        var items = JObject.Parse((string)JObject.Parse(AndroidHost.Sent[0])["content"])["items"];
        // Checkout sends both pizzas in one message: the first as CHICKCAMB, and the one built
        // after start over as MARGHERITA, even with pineapple added.
        CollectionAssert.AreEqual(new[] { "CHICKCAMB", "MARGHERITA" }, items.Select(i => (string)i["ProductCode"]));
    }

    [Test]
    public void BackButton_AsksFirst_StayKeeps_LeaveSendsCanceled()
    {
        Start();
        Run("key Escape", "wait 1");
        Assert.AreEqual("Exit Pizza Chef?", Text("DialogView/titleText"));
        // buttonB keeps the user in the app and sends nothing to the host.
        Run("tap buttonB", "wait 1");
        Assert.IsFalse(Shown("DialogView"));
        CollectionAssert.IsEmpty(AndroidHost.Sent);
        // buttonA leaves: exactly one CANCELED message goes out and quit is requested.
        Run("key Escape", "wait 1", "tap buttonA", "wait 2");
        CollectionAssert.AreEqual(new[] { "CANCELED" }, SentTypes());
        Assert.IsTrue(Engine.QuitRequested);
    }

    [Test]
    public void Analytics_ClientId_PageView_ArSwitchEvents_Printed()
    {
        Start(order: false);
        // CLIENT_ID arrives before the order so the client id is the first analytics line.
        Run("send CLIENT_ID samples/client.json");
        Run(Order);
        Run("camera deny", "tap arModeSwitch", "wait 1");
        // Analytics calls are printed as lines starting with "analytics <- "; the trailing \r is
        // trimmed so line endings don't matter.
        var hits = output.ToString().Split('\n').Where(l => l.StartsWith("analytics <- "));
        CollectionAssert.AreEqual(new[] { "analytics <- client id 555.1234567890",
            "analytics <- pageview www.pizzaorders.example/android/en/pizzachef?productcode=CHICKCAMB&pizzachefmode=3D",
            "analytics <- event PizzaChef SwitchToAR" }, hits.Select(l => l.TrimEnd('\r')));
    }

    [Test]
    public void Ios_MessagesArriveThroughOnReceive()
    {
        // On iOS the order sent by Start still fills the carousel, and the printed page path
        // carries the iphone segment.
        Start("ios");
        Assert.AreEqual(1, Quantity("CAMEMBRT"));
        StringAssert.Contains("/iphone/en/pizzachef?productcode=CHICKCAMB", output.ToString());
    }

    [Test]
    public void Editor_OrdersFromResources_ChosenInTheProductSelector()
    {
        Start("editor", order: false);
        Run("wait 1.5");
        // On the editor platform the orders come from resources and are listed in the product
        // selector's dropdown.
        var dropdown = Commands.Find("ProductsSelector/Dropdown").GetComponent<TMP_Dropdown>();
        CollectionAssert.AreEqual(new[] { "Veggie Supreme", "Chicken & Camembert" }, dropdown.options.Select(o => o.text));
        // Choosing an option and tapping Submit loads that order, and its product code shows up in
        // the printed output.
        Run("choose Dropdown Chicken & Camembert", "tap Submit", "wait 4");
        Assert.AreEqual(1, Quantity("CAMEMBRT"));
        StringAssert.Contains("productcode=CHICKCAMB", output.ToString());
    }
}
