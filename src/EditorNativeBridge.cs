/*
 * Editor implementation of the native bridge that feeds order data from Resources text files
 * instead of a host app. It provides the default order at construction and a current order once
 * the product selector submits one. Exit re-provides both files and reloads the bootstrap scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Belremex.Common.Rest.Api;
using Newtonsoft.Json;

public sealed class EditorNativeBridge : NativeBridge
{
    public EditorNativeBridge()
    {    
        // The selector is looked up after a one-second wait so the scene holding it has loaded. If
        // it is still absent, FindObjectOfType returns null and the subscription throws.
        this.WaitFor(1f, () =>
        {
            BelremexProductsSelector productSelector = Object.FindObjectOfType<BelremexProductsSelector>();
            // A missing resource logs and returns, so no default order is provided and the
            // selector subscription above still runs.
            productSelector.OnSubmit += OnProductSelected;
        });

        TextAsset defaultOrderData = Resources.Load<TextAsset>(debugDefaultOrderName);
        if(defaultOrderData == null) 
        {
            Debug.LogError("Could not read " + debugDefaultOrderName);
            return;
        }

        Provide(new DefaultOrderData(JsonConvert.DeserializeObject<ProductDetails>(defaultOrderData.text)));
    }

    private void OnProductSelected(PizzaChefDetails product)
    {
        BelremexProductsSelector productSelector = Object.FindObjectOfType<BelremexProductsSelector>();
        // Unsubscribing here means only the first submission is turned into a current order.
        productSelector.OnSubmit -= OnProductSelected;
        Provide(new CurrentOrderData(product));
    }

    public override void Exit(ExitCode exitCode, string message = "")
    {
        base.Exit(exitCode, message);
        
        TextAsset currentOrderData = Resources.Load<TextAsset>(debugCurrentOrderName);
        if(currentOrderData == null) 
        {
            Debug.LogError("Could not read " + debugCurrentOrderName);
            return;
        }

        TextAsset defaultOrderData = Resources.Load<TextAsset>(debugDefaultOrderName);
        if(defaultOrderData == null) 
        {
            Debug.LogError("Could not read " + debugDefaultOrderName);
            return;
        }

        // The current order is provided before the default, and both happen only when both files
        // load; either one missing stops before any Provide.
        Provide(new CurrentOrderData(JsonConvert.DeserializeObject<PizzaChefDetails>(currentOrderData.text)));
        Provide(new DefaultOrderData(JsonConvert.DeserializeObject<ProductDetails>(defaultOrderData.text)));

        SceneManager.LoadScene(Scenes.Bootstrap);
    }

    private void SendNativeMessage(string message)
    {
        Debug.Log("[EDITOR MOCK] SendNativeMessage : " + message);
    }

    private static string debugCurrentOrderName = "debug.current.order";
    private static string debugDefaultOrderName = "debug.default.order";
}
