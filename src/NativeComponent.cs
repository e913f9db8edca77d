/*
 * Scene component that keeps one persistent instance and forwards each bridge and OnData call to a
 * platform bridge chosen in Start: the iOS bridge on iPhone, the editor bridge in any editor, and
 * the Android bridge on every other platform. Calls must come after Start, since nativeBridge is
 * unset until then.
 */
using System;
using UnityEngine;

#pragma warning disable

public class NativeComponent : MonoBehaviour, INativeBridge, IAsyncDataProvider<CurrentOrderData>, IAsyncDataProvider<DefaultOrderData>, IAsyncDataProvider<ClientIdData>
{
    static NativeComponent Instance;

    INativeBridge nativeBridge;

    void Awake()
    {
        // FindObjectOfType may return this or another component; whichever is found first becomes
        // Instance.
        if (Instance == null)
        {
            Instance = GameObject.FindObjectOfType<NativeComponent>();
            if (Instance == null)
            {
                Instance = this;
            }
        }

        // Only the chosen instance survives scene loads, and any other copy destroys its own
        // GameObject.
        if (Instance == this)
        {
            Debug.Log("Making first native bridge immortal!");
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Debug.Log("Removing duplicate native bridge");
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        Debug.Log("Native Bridge Started!");
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                nativeBridge = new IOSNativeBridge();
                break;
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.LinuxEditor:
                nativeBridge = new EditorNativeBridge();
                break;
            // Every platform not listed above, including standalone players, gets the Android
            // bridge.
            default:
                nativeBridge = new AndroidNativeBridge();
                break;
        }
    }
    /// <summary>
    /// Only forwards when the bridge is an IOSNativeBridge; on other platforms incoming messages
    /// here are dropped.
    /// </summary>
    void OnReceive(string message)
    {
        Debug.Log("Got message from native IOS");

        (nativeBridge as IOSNativeBridge)?.OnRecieve(message);
    }

    public void InitCart(string orderItemId)
    {
        nativeBridge.InitCart(orderItemId);
    }
	public void OnData(Action<CurrentOrderData> callback)
    {
        nativeBridge.OnData(callback);
    }

    public void OnData(Action<DefaultOrderData> callback)
    {
        nativeBridge.OnData(callback);
    }

    public void OnData(Action<ClientIdData> callback)
    {
        nativeBridge.OnData(callback);
    }

    public void SendToNative(NativeContentContainer content)
    {
        nativeBridge.SendToNative(content);
    }

    public void SaveToCart(PizzaModel pizzaModel)
    {
        nativeBridge.SaveToCart(pizzaModel);
    }

    public void Exit(ExitCode exitCode, string message = "")
    {
        nativeBridge.Exit(exitCode, message);
    }
}
