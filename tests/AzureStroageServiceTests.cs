/*
 * Runs AzureStroageService against blobs held as files under BlobFolder.Root, with icons, bundles,
 * substitutions and weight files written in SetUp. The service is a component wired through
 * TestSupport.Set. Each test lets engine time pass, then checks what reached AssetService's cache,
 * the weights applied to PizzaModel, and how often the loaded and error events fired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using NUnit.Framework;
using UnityEngine;
using UnityStub;

// The blob server is a temporary folder: <root>/acct/{icons,bundles,weights}/...
public class AzureStroageServiceTests
{
    private string account;
    private PizzaModel model;
    private AssetService assets;
    private AzureStroageService storage;
    private int loaded;
    private readonly List<Exception> errors = new List<Exception>();

    [SetUp]
    public void SetUp()
    {
        Engine.Reset();
        Engine.PersistentDataPath = TestSupport.TempFolder();
        BlobFolder.Root = TestSupport.TempFolder();
        account = Path.Combine(BlobFolder.Root, "acct");
        byte[] png = new Texture2D(4, 4).EncodeToPNG();
        Blob("icons/bbq.png", png);
        Blob("icons/cheese.png", png);
        // An icon blob with a .postbake suffix; the download test expects BBQDRIZ to count as
        // post-bake afterwards.
        Blob("icons/bbqdriz.png.postbake", png);
        Blob("bundles/thin", TestSupport.BundleJson("thin", ComponentType.Base));
        Blob("bundles/mushroom", TestSupport.BundleJson("mushroom", ComponentType.ToppingPhysics));
        Blob("bundles/pepperoni", TestSupport.BundleJson("pepperoni", ComponentType.ToppingFixed));
        // Substitutions in the Android container: chicken takes mushroom's bundle, which the
        // download test checks at its end.
        Blob("bundles/gb.subs.json", "{\"chicken\":\"mushroom\"}");
        var weights = TestSupport.Order().Product;
        foreach (var topping in weights.GetDefaultSize().Toppings.Components)
        {
            // Every topping of the order's product gets 25 g on the server, so after download
            // ONION's serving is 25.
            topping.Serving = new Serving { Type = ServingType.Grams, Quantity = 25 };
        }
        var defaultWeights = TestSupport.DefaultProduct();
        // Default-product toppings get 5 each on the server.
        defaultWeights.GetDefaultSize().Toppings.Components.ForEach(c => c.Serving = new Serving { Type = ServingType.Each, Quantity = 5 });
        Blob("weights/gb.json", JsonConvert.SerializeObject(new[] { weights }));
        Blob("weights/gb.default.json", JsonConvert.SerializeObject(defaultWeights));

        model = new PizzaModel(TestSupport.Order());
        model.SetDefaultProduct(TestSupport.DefaultProduct());
        assets = TestSupport.AssetService(model);
        var dialogObject = new GameObject("DialogView");
        dialogObject.SetActive(false);
        var dialog = dialogObject.AddComponent<DialogView>();
        // Every non-public TMP_Text field of DialogView gets a new text component before
        // SceneData.Fill, so none is left null.
        foreach (var field in typeof(DialogView).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(f => f.FieldType == typeof(TMPro.TMP_Text)))
        {
            field.SetValue(dialog, new GameObject(field.Name).AddComponent<TMPro.TextMeshProUGUI>());
        }
        SceneData.Fill(dialog);

        storage = new GameObject("Storage").AddComponent<AzureStroageService>();
        // The storage service is given the same app object the asset service holds.
        TestSupport.Set(storage, "app", TestSupport.Get(assets, "app"));
        TestSupport.Set(storage, "assetService", assets);
        TestSupport.Set(storage, "dialogView", dialog);
        // StorageAccount names the folder under Root that holds the blobs.
        TestSupport.Set(storage, "productionCredentials", new StorageServiceCredentials { StorageAccount = "acct" });
        TestSupport.Set(storage, "iconContainer", "icons");
        TestSupport.Set(storage, "productWeightsContainer", "weights");
        // Android bundles come from "bundles" and iOS ones from "ios"; the platform picks which.
        TestSupport.Set(storage, "androidContainer", "bundles");
        TestSupport.Set(storage, "iosContainer", "ios");
        loaded = 0;
        errors.Clear();
        storage.OnAssetsLoaded += () => loaded++;
        storage.OnAssetLoadError += errors.Add;
    }

    private void Blob(string path, object content)
    {
        string file = Path.Combine(account, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Byte arrays are written raw and anything else as text, so content must be a byte[] or a
        // string.
        if (content is byte[] bytes) File.WriteAllBytes(file, bytes);
        else File.WriteAllText(file, (string)content);
    }

    [Test]
    public void Download_FetchesListedPiecesOfTheModelOnly_ThenRaisesLoadedOnce()
    {
        bool weightsBeforeLoaded = false, lastBundleBeforeLoaded = false;
        // The crusts' bundles too, so a bundle download is the last to end.
        Blob("bundles/classic", TestSupport.BundleJson("classic", ComponentType.Base));
        Blob("bundles/stuffed", TestSupport.BundleJson("stuffed", ComponentType.Base));
        // These handlers run when loaded fires and record whether the weights and the classic
        // bundle were already in place at that moment.
        storage.OnAssetsLoaded += () => weightsBeforeLoaded = model.HasToppingWeights;
        storage.OnAssetsLoaded += () => lastBundleBeforeLoaded = assets.HasAssetBundleCache("classic");

        Engine.RunFor(5f);

        Assert.AreEqual(1, loaded);
        CollectionAssert.IsEmpty(errors);
        Assert.AreEqual(1f, storage.Progress);
        Assert.IsTrue(assets.HasAssetBundleCache("thin"));
        Assert.IsTrue(assets.HasAssetBundleCache("mushroom"));
        // Only pieces of the order's pizza are fetched, even though pepperoni's bundle is on the
        // server.
        Assert.IsFalse(assets.HasAssetBundleCache("pepperoni"), "not a component of the pizza");
        Assert.IsTrue(assets.HasIconCache("bbq.png"));
        Assert.IsTrue(assets.HasIconCache("cheese.png"));
        // An icon absent from the server is skipped without any load error.
        Assert.IsFalse(assets.HasIconCache("onion.png"), "not on the server");
        Assert.IsTrue(assets.IsPostBake("BBQDRIZ"));
        Assert.IsTrue(weightsBeforeLoaded, "loaded waits for the weights");
        Assert.IsTrue(lastBundleBeforeLoaded, "loaded waits for the last download");
        Assert.AreEqual(25, model.GetComponentServing("ONION").Serving.Quantity);
        Assert.AreEqual(ComponentType.ToppingPhysics, assets.LoadPizzaComponent("CHICKEN").SpawnType, "substitutions applied");
    }

    [Test]
    public void Download_OnIos_FetchesBundlesFromIosContainer()
    {
        Engine.Platform = RuntimePlatform.IPhonePlayer;
        Blob("ios/thin", TestSupport.BundleJson("thin", ComponentType.Base));
        // The iOS substitutions are empty and there is no mushroom bundle under ios, so mushroom
        // stays uncached.
        Blob("ios/gb.subs.json", "{}");

        Engine.RunFor(5f);

        Assert.AreEqual(1, loaded);
        Assert.IsTrue(assets.HasAssetBundleCache("thin"));
        Assert.IsFalse(assets.HasAssetBundleCache("mushroom"));
    }

    [TestCase("icons")]
    [TestCase("bundles")]
    [TestCase("weights/gb.json")]
    [TestCase("weights/gb.default.json")]
    public void MissingBlob_RaisesLoadError_AndNeverLoaded(string missing)
    {
        string path = Path.Combine(account, missing);
        // The test case names either a whole container folder or a single weights file.
        if (Directory.Exists(path)) Directory.Delete(path, true);
        else File.Delete(path);

        Engine.RunFor(5f);

        Assert.AreEqual(0, loaded);
        Assert.IsNotEmpty(errors);
        // Only ApplicationException may reach the engine; any other exception fails the test.
        CollectionAssert.IsEmpty(Engine.Exceptions.Where(e => !(e is ApplicationException)), "the retry dialog shows");
    }

    [Test]
    public void MissingStorageAccount_RaisesNoDownload()
    {
        // With an empty account nothing is downloaded and loaded never fires.
        TestSupport.Set(storage, "productionCredentials", new StorageServiceCredentials { StorageAccount = "" });

        Engine.RunFor(2f);

        Assert.AreEqual(0, loaded);
        Assert.IsFalse(assets.HasAssetBundleCache("thin"));
    }
}
