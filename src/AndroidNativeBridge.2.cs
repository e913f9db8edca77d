using Belremex.Common.Rest.Api;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;


public class AndroidNativeBridge : NativeBridge
{
    /// <summary>
    /// The base Exit sends the cart and exit messages before the Android activity is asked to
    /// finish.
    /// </summary>
    public override void Exit(ExitCode exitCode, string message = "")
    {
        base.Exit(exitCode, message);

        UnityPlayerActivity.Instance?.FinishAfterDelay(message);
    }
}
