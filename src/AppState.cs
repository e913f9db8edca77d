using UnityEngine;
using UnityEngine.XR.ARCore;

/// <summary>
/// Models aspects of the state of the app, to be stored in <see cref="PlayerPrefs"/>
/// </summary>
class AppState
{
    private const string AR_DETECTION_STATE_KEY = "AR_DETECTION_STATE_KEY";
    private const string CAMERA_ASKED_KEY = "CAMERA_ASKED_KEY";

    /// <summary>
    /// Is the wholistic app compatibility detection complete?
    /// </summary>
    private bool isARDetectionComplete;

    /// <summary>
    /// Does this device support AR _only if_ the user has given authorisation to use the camera for AR
    /// </summary>
    private bool isARSupported;

    /// <summary>
    /// Stores the AR detection state
    /// </summary>
    public ArDetectionState ArDetectionState
    {
        // A default of 0 means the state has never been stored.
        get => (ArDetectionState)PlayerPrefs.GetInt(AR_DETECTION_STATE_KEY, 0);
        set => PlayerPrefs.SetInt(AR_DETECTION_STATE_KEY, (int)value);
    }

    /// <summary>
    /// Has support for ARCore been determined for this device?
    /// </summary>
    public bool IsARDetectionComplete
    {
        // A known denial of camera access ends detection no matter what the stored flag says.
        get
        {
            // If the DENIED flag has been explicitly set then the user has denied access to camera, are done.
            if (HasAskedToAuthoriseCamera && !UserHasAuthorisedCamera)
                return true;

            return isARDetectionComplete;
        }
    }

    /// <summary>
    /// Does this device support AR _only if_ the user has given authorisation to use the camera for AR
    /// </summary>
    public bool IsARSupported
    {
        // Denied camera access counts as AR not supported.
        get
        {
            // If the DENIED flag has been explicitly set then the user has denied access to camera, AR is not supported.
            if (HasAskedToAuthoriseCamera && !UserHasAuthorisedCamera)
                return false;

            return isARSupported;
        }
    }

    /// <summary>
    /// Has the user been asked to authorise camera access for the app?
    /// </summary>
    public bool HasAskedToAuthoriseCamera
    {
        get => PlayerPrefs.GetInt(CAMERA_ASKED_KEY, 0) == 1;
        set => PlayerPrefs.SetInt(CAMERA_ASKED_KEY, value ? 1 : 0);
    }

    /// <summary>
    /// Has the user authorised use of the camera for AR?
    /// </summary>
    public bool UserHasAuthorisedCamera => ARCorePermissionManager.IsPermissionGranted("android.permission.CAMERA");
}
