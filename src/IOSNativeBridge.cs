/*
 * Connects iOS native messages to the Unity app. Incoming JSON strings are deserialized into a
 * content container and passed to the base class's parser. An exit unloads the asset bundles,
 * rebuilds the provider and handler, and reloads the bootstrap scene.
 */
using Belremex.Common.Rest.Api;
using UnityEngine;

public class IOSNativeBridge : NativeBridge
{
    DataProvider<PizzaChefDetails> dataProvider;
    public System.Action<string> nativeMessageHandler;

    public IOSNativeBridge()
        : base()
    {
        Init();
    }

    private void Init()
    {
        dataProvider = new DataProvider<PizzaChefDetails>();
        // The registered handler only writes a log line and does not use its data.
        SetMessageHandler(NativeSendMessage);
    }

    private static System.Action<string> gm;
    private static void NativeSendMessage(string data)
    {
        Debug.Log("~~~ Send Message from IOS ~~~");
    }

    public void OnRecieve(string message)
    {
        NativeContentContainer nativeContentContainer = Newtonsoft.Json.JsonConvert.DeserializeObject<NativeContentContainer>(message);
        if (nativeContentContainer == null || string.IsNullOrEmpty(nativeContentContainer.contentType))
        {
            Debug.Log("Unknown content type : " + (nativeContentContainer == null ? " null container " : " type is empty"));
        }
        ParseNativeMessage(nativeContentContainer);
    }

    public override void Exit(ExitCode exitCode, string message = "")
    {
        base.Exit(exitCode, message);
        Debug.Log("Exit message sent, cleaning up asset bundles...");
        // Passing true also unloads objects already loaded from the bundles.
        AssetBundle.UnloadAllAssetBundles(true);
        // Init runs again so the app gets a fresh data provider before the bootstrap scene
        // restarts.
        Init();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Bootstrap);
    }
}
