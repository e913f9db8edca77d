/*
 * Works out whether AR can run on this device by combining AR Foundation system-state events with
 * the ARCore camera permission. Start subscribes to ARSubsystemManager.systemStateChanged. Each
 * state is routed to TrackingActive, UserDenyPermission or DeviceUnsupported, which set the
 * in-memory completion and support flags and raise the matching event. An Installing state starts
 * a two-second timer that counts as a denial unless a later state stops it first. A camera refusal
 * after the app has asked overrides the in-memory flags, and the asked-flag and detection result
 * are kept in PlayerPrefs across sessions.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARCore;

    
    
public class ARPermissionsService : MonoBehaviour
{
    /// <summary>
    /// Stored in PlayerPrefs, so the detection result lasts across sessions; it defaults to
    /// Unknown.
    /// </summary>
    public ArDetectionState ArDetectionState
    {
        // The enum is stored as an int under its own key and cast back on read, so adding or
        // reordering enum values changes what earlier stored numbers mean.
        get { return (ArDetectionState) PlayerPrefs.GetInt("ArDetectionState", (int)ArDetectionState.Unknown); }
        set { PlayerPrefs.SetInt("ArDetectionState", (int)value);} 
    }

    /// <summary>
    /// Set once Installing has been seen. NeedsInstall is treated as a denial only after this, so a
    /// NeedsInstall report that comes before any install attempt is ignored.
    /// </summary>
    public bool hasTriggeredInstallingSystemState = false;
    /// <summary>
    /// Kept so that a later Initializing, Tracking or NeedsInstall state can stop the two-second
    /// timer before it reports a denial.
    /// </summary>
    private Coroutine installTimeout;

    /// <summary>
    /// Cleared right after the first response in OnIOSCameraAuthorisationResponse, so a second
    /// response does not reach the same callback.
    /// </summary>
    private System.Action<bool> onAskForCameraPermissionsResponse;

    public bool IsARDetectionComplete
    {
        get
        {
            // Device does not support AR as we don't have permission to install new software,
            // Which is required in order to determine support for aR
            if (HasAskedToAuthoriseCamera && !UserHasAuthorisedCamera)
            {
                return true;
            }

            // Stays false until one of the three state handlers runs, and Awake resets it on each
            // new instance.
            return isARDetectionComplete;
        }
    }

    public bool IsARSupported
    {
        get
        {
            if (IsKnownUnsupportedDevice)
            {
                return false;
            }
            
            // Device does not support AR as we don't have permission to install new software,
            // Which is required in order to determine support for aR
            if (HasAskedToAuthoriseCamera && !UserHasAuthorisedCamera)
            {
                return false;
            }
            // Becomes true only in TrackingActive. It is not read back from the persisted
            // ArDetectionState, so it starts false in every session.
            return isARSupported; 
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs once the camera is asked for, so a refusal is known in later sessions.
    /// </summary>
    public bool HasAskedToAuthoriseCamera
    {
        get { return PlayerPrefs.GetInt("HasAskedToAuthoriseCamera", 0) == 1; }
        private set { PlayerPrefs.SetInt("HasAskedToAuthoriseCamera", value ? 1 : 0); }
    }
    
    public bool UserHasAuthorisedCamera
    {
        get
        {
            // Queried from ARCore on each read instead of being cached, so a grant made later in
            // system settings shows up here.
            return ARCorePermissionManager.IsPermissionGranted("android.permission.CAMERA");
        }
    }

    private bool isARDetectionComplete = false;
    private bool isARSupported = false;
    
    void Awake()
    {
        isARDetectionComplete = false;
    }
    
    // Use this for initialization
    void Start()
    {
        // The event is static, so the handler is removed in OnDestroy. Otherwise a destroyed
        // instance would keep receiving state changes.
        ARSubsystemManager.systemStateChanged += OnSystemStateChanged;
    }

    void OnDestroy()
    {
        ARSubsystemManager.systemStateChanged -= OnSystemStateChanged;
    }


    public bool IsKnownUnsupportedDevice {
        get {
            return false;
        }
    }
   
    /// <summary>
    /// If permission is already granted, the caller gets true at once and no request is made.
    /// Otherwise the asked-flag is stored first and the ARCore request is sent.
    /// </summary>
    public void AskForCameraPermissions(System.Action<bool> onResponse)
    {
        if (IsKnownUnsupportedDevice)
        {
            onResponse.SafeInvoke(false);
        }
        
        if (UserHasAuthorisedCamera)
        {
            Debug.Log("Already have camera permissions...");
            onResponse.SafeInvoke(true);
            return;
        }
        
        Debug.Log("Asking For Camera Permissions in native code...");
        // Stored before the request so that a refusal is recognised: IsARSupported and
        // IsARDetectionComplete combine this flag with UserHasAuthorisedCamera.
        HasAskedToAuthoriseCamera = true;
        // On refusal the wrapper raises OnUserHasDeniedPermission before forwarding false, so
        // event listeners react before the caller's own callback runs.
        System.Action<bool> onResponseWrapper = x =>
        {
            if (!x)
            {
                OnUserHasDeniedPermission.SafeInvoke();
            }
            onResponse.SafeInvoke(x);
        };
        
         ARCorePermissionManager.RequestPermission("android.permission.CAMERA", (permissionName, allowed) =>
         {
             Debug.Log("Enabling AR (Android) and asking user for permission. Their result: " + allowed);
             
             // Moves the result onto Unity's update loop instead of the thread that delivered the
             // permission callback, so the callback can safely touch scene objects.
             UnityThread.executeInUpdate(() =>
             {
                 onResponseWrapper.SafeInvoke(allowed);
             });
             
         });
    }

    public void OnIOSCameraAuthorisationResponse(string response)
    {      
        Debug.Log("Got response from iOS native code... " + response);
        // Any response that contains "true" in any case counts as granted. For example "True"
        // gives true, while "false" or an empty string gives false.
        onAskForCameraPermissionsResponse.SafeInvoke(response.ToLower().Contains("true"));
        onAskForCameraPermissionsResponse = null;
    }
    
    private IEnumerator InstallTimeout()
    {
        yield return new WaitForSeconds(2.0f);
        // Runs only if none of Initializing, Tracking or NeedsInstall stopped the coroutine within
        // two seconds of Installing.
        UserDenyPermission();
    }

    private void OnSystemStateChanged(ARSystemStateChangedEventArgs stateChangedArgs)
    {
        Debug.Log("AR State Changed: " + stateChangedArgs.state.ToString());
        
        switch (stateChangedArgs.state)
        {
            case ARSystemState.Installing:                
                Debug.Log(
                    "AR System requires software updates (Android with ARCore). Will wait for that to complete...");                
                hasTriggeredInstallingSystemState = true;
                installTimeout = StartCoroutine(InstallTimeout());
                    break;
            // Both Initializing and Tracking count as proof of support, so whichever comes first
            // switches the app into AR.
            case ARSystemState.SessionInitializing:
                Debug.Log("AR is working, not yet tracking");                
                if (installTimeout != null) StopCoroutine(installTimeout);
                TrackingActive();
                break;
            case ARSystemState.SessionTracking:
                Debug.Log("AR is working, now tracking!");                
                if (installTimeout != null) StopCoroutine(installTimeout);
                TrackingActive();
                break;
            case ARSystemState.NeedsInstall:
                if (hasTriggeredInstallingSystemState)
                {
                    if (installTimeout != null) StopCoroutine(installTimeout);
                    UserDenyPermission();
                }
                break;
            case ARSystemState.Unsupported:
                // https://github.com/Unity-Technologies/arfoundation-samples/blob/ce063482c236f075f1499196b6b03bf369d284be/Assets/Scripts/UnsupportedDevice.cs
                Debug.LogWarning("AR System is reported as being unsupported.");
                DeviceUnsupported();
                break;
        }    
    }

    /// <summary>
    /// Marks detection complete and supported, persists Supported, then notifies listeners.
    /// </summary>
    private void TrackingActive()
    {
        isARDetectionComplete = true;
        isARSupported = true;
        ArDetectionState = ArDetectionState.Supported;
        
        OnDeviceARSessionTrackingIsActive?.Invoke();
    }

    /// <summary>
    /// Unlike the other two outcomes, this does not write ArDetectionState, so a denial leaves the
    /// stored detection result unchanged.
    /// </summary>
    private void UserDenyPermission()
    {
        isARDetectionComplete = true;
        isARSupported = false;
        OnUserHasDeniedPermission?.Invoke();
    }

    private void DeviceUnsupported()
    {
        isARDetectionComplete = true;
        isARSupported = false;
        // Persisted so later sessions can read the NotSupported result.
        ArDetectionState = ArDetectionState.NotSupported;
        OnDeviceDoesNotSupportAR?.Invoke();
    }

    public event System.Action OnUserHasDeniedPermission;
    public event System.Action OnDeviceDoesNotSupportAR;
    public event System.Action OnDeviceARSessionTrackingIsActive;
    public event System.Action<bool> OnARViewActiveStateChanged;
}
