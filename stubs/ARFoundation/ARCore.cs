// Stand-in for ARCore's ARCorePermissionManager (UnityEngine.XR.ARCore): Android permission prompts answered as UnityStub.ArDevice says.
using System;
using UnityStub;

namespace UnityEngine.XR.ARCore
{
    public static class ARCorePermissionManager
    {
        public static bool IsPermissionGranted(string permissionName)
        {
            return ArDevice.Granted.Contains(permissionName);
        }

        // A granted permission answers at once; otherwise the user answers the prompt on a later frame.
        public static void RequestPermission(string permissionName, Action<string, bool> callback)
        {
            if (IsPermissionGranted(permissionName))
            {
                callback?.Invoke(permissionName, true);
                return;
            }
            Later.Run(0f, () =>
            {
                bool granted = ArDevice.CameraPermission == CameraAnswer.Allow;
                if (granted)
                {
                    ArDevice.Granted.Add(permissionName);
                }
                callback?.Invoke(permissionName, granted);
            });
        }
    }
}
