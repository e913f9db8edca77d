using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;


public partial class AndroidNativeBridge : NativeBridge
{
    /// <summary>
    /// The base Exit runs first, so it sends the cart and exit messages before the Android
    /// activity is asked to finish and the application quits.
    /// </summary>
    public override void Exit(ExitCode exitCode, string message = "")
    {
        base.Exit(exitCode, message);

        UnityPlayerActivity.Instance?.FinishAfterDelay(message);

        Application.Quit();
    }
}
