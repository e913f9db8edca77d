// Stand-in control for the Android host app (UnityStub, stub-only): the wrapper's NativeBridge message queue and the messages sent to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityStub
{
    public static class AndroidHost
    {
        internal const string NativeBridgeClass = "com.alvatro.wrapper.utility.NativeBridge";

        static readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();

        // Messages the app handed to the host, oldest first.
        public static List<string> Sent { get; } = new List<string>();

        public static event Action<string> OnSend;

        // Queues a host message for the app's next DequeueUnityMessage.
        public static void Enqueue(string json)
        {
            inbox.Enqueue(json);
        }

        // A static Java method of NativeBridge, called through AndroidJavaClass.
        internal static object CallStatic(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "DequeueUnityMessage":
                    string message;
                    return inbox.TryDequeue(out message) ? message : null;
                case "NativeSendMessage":
                    string json = (string)args[0];
                    Sent.Add(json);
                    OnSend?.Invoke(json);
                    return null;
                default:
                    throw new Exception("java.lang.NoSuchMethodError: no static method \"" + methodName + "\" in class " + NativeBridgeClass);
            }
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.OnReset += () =>
            {
                inbox.Clear();
                Sent.Clear();
                OnSend = null;
            };
        }
    }
}
