/*
 * Supplies the shared fixtures: the sample order and default product deserialized from Resources
 * text assets, reflection helpers for filling serialized and injected members, and bundle files
 * written as JSON under the persistent data path. It also builds the app and AssetService objects
 * a scene would otherwise wire. App hands the model to its data provider, and AssetService injects
 * that app together with a default component for base, sauce and topping.
 */
using System;
using System.IO;
using System.Reflection;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Sample data and the wiring a scene would give (serialized fields, injected fields).
/// </summary>
static class TestSupport
{
    /// <summary>
    /// Each call deserializes anew, so a test can mutate its order without affecting others.
    /// </summary>
    public static PizzaChefDetails Order()
    {
        return JsonConvert.DeserializeObject<PizzaChefDetails>(Resources.Load<TextAsset>("debug.current.order").text);
    }

    public static ProductDetails DefaultProduct()
    {
        return JsonConvert.DeserializeObject<ProductDetails>(Resources.Load<TextAsset>("debug.default.order").text);
    }

    public static void Set(object target, string member, object value)
    {
        // Walks the type and each base type with DeclaredOnly, so private members declared on base
        // classes are found; a field wins over a property of the same name, and
        // MissingMemberException is thrown when neither exists anywhere.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var field = type.GetField(member, flags);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
            var property = type.GetProperty(member, flags);
            if (property != null)
            {
                property.SetValue(target, value);
                return;
            }
        }
        throw new MissingMemberException(target.GetType().Name, member);
    }

    public static object Get(object target, string field)
    {
        // Unlike Set, this looks only on the runtime type, so a private field declared on a base
        // class is not seen.
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    public static string TempFolder()
    {
        // Eight characters of a GUID in "N" format give each call its own folder, which is created
        // before the path is returned.
        string path = Path.Combine(Path.GetTempPath(), "pizzachef-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The app object the services are injected with: inactive (no lifecycle), holding the model
    /// and handing it to OnData subscribers as PizzaChefApp does once both orders are in.
    /// </summary>
    public static PizzaChefApp App(PizzaModel model)
    {
        var go = new GameObject("PizzaChefApp");
        go.SetActive(false);
        // AddComponent on an inactive GameObject defers the component's lifecycle methods, so
        // nothing runs before the model is set.
        var app = go.AddComponent<PizzaChefApp>();
        // The model is stored on the app and then provided through its dataProviderHelper, so
        // later OnData subscribers receive it.
        Set(app, "PizzaModel", model);
        ((DataProvider<PizzaModel>)Get(app, "dataProviderHelper")).Provide(model);
        return app;
    }

    /// <summary>
    /// A PizzaComponent asset bundle file (the stand-in's JSON form) in the local bundle cache.
    /// </summary>
    public static void WriteBundle(string code, ComponentType type, float weightPerItem = 5, float firstWeight = 50)
    {
        string folder = Path.Combine(Application.persistentDataPath, "AssetBundles");
        Directory.CreateDirectory(folder);
        // The file name is the lowercase code, the same name the view's bundle lookups and the
        // test that rewrites the chicken file use.
        File.WriteAllText(Path.Combine(folder, code.ToLower()), BundleJson(code, type, weightPerItem, firstWeight));
    }

    public static string BundleJson(string code, ComponentType type, float weightPerItem = 5, float firstWeight = 50)
    {
        // Serving weights are the first weight and its double and triple, so the default 50 gives
        // 50/100/150; the single prefab is named after the lowercase code with "_piece".
        return JsonConvert.SerializeObject(new
        {
            details = new { spawnType = type.ToString(), distributionType = "ManyPieces", minScale = 1, maxScale = 1, weightPerItem, servingWeights = new[] { firstWeight, firstWeight * 2, firstWeight * 3 } },
            prefabs = new[] { code.ToLower() + "_piece" }
        });
    }

    public static PizzaComponent DefaultComponent(ComponentType type)
    {
        // A default component carries only a spawn type and one prefab named "default" with a
        // TransitionComponent; its other details keep their constructor values.
        var component = ScriptableObject.CreateInstance<PizzaComponent>();
        var details = new PizzaComponentDetails();
        Set(details, "spawnType", type);
        Set(component, "details", details);
        component.prefabs = new System.Collections.Generic.List<TransitionComponent> { UnityStub.Prefab.Create("default").AddComponent<TransitionComponent>() };
        return component;
    }

    /// <summary>
    /// An AssetService as the scene has it: injected app, default pieces for each kind.
    /// </summary>
    public static AssetService AssetService(PizzaModel model)
    {
        // The service lives on its own active GameObject; its app and the three default components
        // are injected by reflection.
        var assets = new GameObject("Services").AddComponent<AssetService>();
        Set(assets, "app", App(model));
        Set(assets, "defaultBase", DefaultComponent(ComponentType.Base));
        Set(assets, "defaultSauce", DefaultComponent(ComponentType.Sauce));
        Set(assets, "defaultTopping", DefaultComponent(ComponentType.ToppingFixed));
        return assets;
    }
}
