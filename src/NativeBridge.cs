/*
 * Base bridge between the Unity app and the native host, with DEBUG_NATIVE_BRIDGE defined so that
 * Log calls are compiled in. Outgoing messages become JSON NativeContentContainer objects passed
 * to the handler set by SetMessageHandler. Incoming containers are parsed by content type into
 * order, default pizza or client id data and handed to per-type DataProviders, which serve OnData
 * callbacks. Pizzas from SaveToCart collect in a cart. Exit sends a non-empty cart, clears it,
 * replaces all three providers and then sends the exit message for its code.
 */
#define DEBUG_NATIVE_BRIDGE

using System;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;


public abstract class NativeBridge : INativeBridge, IProvider<CurrentOrderData>, IProvider<DefaultOrderData>, IProvider<ClientIdData>, IAsyncDataProvider<CurrentOrderData>, IAsyncDataProvider<DefaultOrderData>, IAsyncDataProvider<ClientIdData>
{
    public const string PIZZACHEF_DETAILS = "PIZZACHEF_DETAILS";
    public const string PRODUCT_CONFIGURATION = "PRODUCT_CONFIGURATION";
    public const string DEFAULT_PIZZA = "DEFAULT_PIZZA";
    public const string CLIENT_ID = "CLIENT_ID";
    public const string CANCELED = "CANCELED";
    public const string CHECKOUT = "CHECKOUT";
    public const string ERROR = "ERROR";

    private DataProvider<CurrentOrderData> currentOrderDataProvider;
    private DataProvider<DefaultOrderData> defaultOrderDataProvider;
    private DataProvider<ClientIdData> clientIdDataProvider;

    private Action<string> messageHandler;
    private ProductCart cart = new ProductCart();

    protected NativeBridge()
    {
        currentOrderDataProvider = new DataProvider<CurrentOrderData>();
        defaultOrderDataProvider = new DataProvider<DefaultOrderData>();
        clientIdDataProvider = new DataProvider<ClientIdData>();
    }

    /// <summary>
    /// Starts the cart for the given order item before pizzas are saved into it.
    /// </summary>
    public virtual void InitCart(string orderItemId)
    {
        cart.Init(orderItemId);
    }

    public virtual void Exit(ExitCode exitCode, string message = "")
    {
        Log($"NativeBridge.Exit({exitCode}): {message}");

        // An empty cart sends nothing, and a non-empty one is always sent before the exit message.
        if (cart.HasItems)
        {
            Log($"Sending card items across native bridge: {cart.ToJson()}");

            SendToNative(new NativeContentContainer
            {
                contentType = NativeBridge.PRODUCT_CONFIGURATION,
                content = cart.ToJson()
            });
        }
        else
        {
            Log("Cart has no items! Exiting without sending back pizza data.");
        }

        // Clearing after the send means the next session starts with an empty cart.
        cart.Clear();
        
        // Once the old providers are replaced, callbacks registered before Exit are not reached by
        // later Provide calls.
        currentOrderDataProvider = new DataProvider<CurrentOrderData>();
        defaultOrderDataProvider = new DataProvider<DefaultOrderData>();
        clientIdDataProvider = new DataProvider<ClientIdData>();

        // Any exit code other than these three sends no exit message.
        switch (exitCode)
        {
            case ExitCode.Checkout:
                SendToNative(new NativeContentContainer
                {
                    contentType = NativeBridge.CHECKOUT,
                    content = message
                });
            break;
            case ExitCode.Canceled:
                SendToNative(new NativeContentContainer
                {
                    contentType = NativeBridge.CANCELED,
                    content = message
                });
            break;
            case ExitCode.Error:
                SendToNative(new NativeContentContainer
                {
                    contentType = NativeBridge.ERROR,
                    content = message
                });
            break;
        }

    }

    public void SetMessageHandler(Action<string> messageHandler)
    {
        this.messageHandler = messageHandler;
    }

    /// <summary>
    /// Register a callback for when this data is available
    /// </summary>
	public void OnData(System.Action<CurrentOrderData> callback)
    {
        currentOrderDataProvider.OnData(callback);
    }
    public void OnData(System.Action<DefaultOrderData> callback)
    {
        defaultOrderDataProvider.OnData(callback);
    }
    public void OnData(System.Action<ClientIdData> callback)
    {
        clientIdDataProvider.OnData(callback);
    }

    public void Provide(CurrentOrderData data)
    {
        Log("Providing order data...");
        currentOrderDataProvider.Provide(data);
    }

    public void Provide(DefaultOrderData data)
    {
        Log("Providing default pizza data...");
        defaultOrderDataProvider.Provide(data);
    }

    public void Provide(ClientIdData data)
    {
        Log("Providing ClientId data...");
        clientIdDataProvider.Provide(data);
    }

    public void SaveToCart(PizzaModel pizzaModel)
    {
        cart.Add(pizzaModel);
    }

    public void SendToNative(NativeContentContainer content)
    {
        // Newtonsoft serializes the public fields, for example
        // {"contentType":"CHECKOUT","content":"..."}.
        string json = JsonConvert.SerializeObject(content);
        messageHandler.SafeInvoke(json);
    }

    /// <summary>
    /// The container's content is itself a JSON string, which is deserialized a second time into
    /// the type that contentType names.
    /// </summary>
    protected void ParseNativeMessage(NativeContentContainer container)
    {
        Log($"Parsing native message of type:{container.contentType}");

        switch (container.contentType)
        {
            case NativeBridge.PIZZACHEF_DETAILS:
                Log("Deseralizing pizza chef details json.");
                PizzaChefDetails pizzaChefDetails = JsonConvert.DeserializeObject<PizzaChefDetails>(container.content);
                Provide(new CurrentOrderData(pizzaChefDetails));
            break;
            case NativeBridge.DEFAULT_PIZZA:
                Log("Deseralizing default pizza product details json.");
                ProductDetails productDetails = JsonConvert.DeserializeObject<ProductDetails>(container.content);
                Provide(new DefaultOrderData(productDetails));
            break;
            case NativeBridge.CLIENT_ID:
                Log("Deseralizing GA Client Id json.");
                GoogleAnalytics googleAnalytics = JsonConvert.DeserializeObject<GoogleAnalytics>(container.content);
                Provide(new ClientIdData(googleAnalytics));
                break;
            // An unknown type is only logged, and no provider is fed.
            default:
                Log("Unknown content type " + container.contentType);
            break;
        }
    }

    /// <summary>
    /// With Conditional, calls to Log and the building of their string arguments are left out of
    /// builds where the symbol is undefined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_NATIVE_BRIDGE")]
    private void Log(string message)
    {
        Debug.Log(message);
    }
}
