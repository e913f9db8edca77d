// Stand-in for Unity's UnityEngine.AndroidJavaClass: static calls into the host app's Java classes (only the wrapper's NativeBridge exists, see UnityStub.AndroidHost).
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        public AndroidJavaClass(string className)
        {
            if (className != UnityStub.AndroidHost.NativeBridgeClass)
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            }
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)UnityStub.AndroidHost.CallStatic(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            UnityStub.AndroidHost.CallStatic(methodName, args);
        }

        public void Dispose()
        {
        }
    }
}
