/*
 * Android side of NativeBridge. It sends outgoing messages through a static Java method and polls
 * another one once a second for incoming JSON. The constructor registers the send path and then
 * starts the polling coroutine. Each non-empty message is deserialized into a
 * NativeContentContainer and passed to ParseNativeMessage.
 */
using System;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;

public sealed partial class AndroidNativeBridge : NativeBridge
{
    private const string DEQUEUE_UNITY_MESSAGE = "DequeueUnityMessage";
    private const string NATIVE_SEND_MESSAGE = "NativeSendMessage";

    /// <summary>
    /// The Java side can return the literal text "null" for an empty queue. It is compared in lower
    /// case, so "NULL" counts as empty too.
    /// </summary>
    private const string NULL_NATIVE_MESSAGE = "null";

    private AndroidJavaClass nativeBridgeClass;

    public AndroidNativeBridge()
    {
        nativeBridgeClass = new AndroidJavaClass("com.alvatro.wrapper.utility.NativeBridge");

        // Pick how native can talk to you
        SetMessageHandler(SendNativeMessage);

        // Run coroutine looking for new messages
        this.StartRoutine(CheckForNativeMessage());
    }

    private void SendNativeMessage(string message)
    {
        nativeBridgeClass.CallStatic(NATIVE_SEND_MESSAGE, message);
    }

    private IEnumerator CheckForNativeMessage()
    {
        // One wait object is reused across iterations rather than allocated on each tick.
        WaitForSeconds wait = new WaitForSeconds(1);

        while (true)
        {
            if (nativeBridgeClass == null)
            {
                Debug.LogError("Native Bridge is Null!!!!!");
                yield return wait;
                continue;
            }

            // Only one message is dequeued per tick, so a backlog drains at about one message per
            // second.
            var message = nativeBridgeClass.CallStatic<string>(DEQUEUE_UNITY_MESSAGE);

            if (string.IsNullOrEmpty(message))
            {
                yield return wait;
                continue;
            }

            if (message.ToLower() == NULL_NATIVE_MESSAGE)
            {
                yield return wait;
                continue;
            }

            // there is valid message
            if (!string.IsNullOrEmpty(message))
            {
                NativeContentContainer container = JsonConvert.DeserializeObject<NativeContentContainer>(message);

                // An unknown or null container is only logged and is still passed to
                // ParseNativeMessage.
                if (container == null || string.IsNullOrEmpty(container.contentType))
                {
                    Debug.Log("Unknown content in native message: " + (container == null ? " null container " : " type is empty"));
                }

                ParseNativeMessage(container);
            }

            yield return wait;
        }
    }
}
