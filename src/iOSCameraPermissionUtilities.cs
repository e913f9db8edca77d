using UnityEngine;
 
public static class iOSCameraPermissionUtilities
{
    public static bool IsCameraAuthorisedByUser()
    {
        return false;
    }
 
    public static bool HasAskedUserToAuthoriseCamera()
    {
        return false;
    }
 
    /// <summary>
    /// The result goes to callbackMethodName through SendMessage on the object named
    /// gameObjectName.
    /// </summary>
    public static void PresentCameraAuthorisationPromptToUser(string gameObjectName, string callbackMethodName)
    {
        if (IsCameraAuthorisedByUser())
        {
            // User has allowed
            MockCallback(gameObjectName, callbackMethodName, "true");
            return;
        }
 
        //Check if the user has previously denied the app access or it received restricted access due to parental control and redirect them to settings to allow camera access
        if (HasAskedUserToAuthoriseCamera())
        {
            ShowSettingsScreen();
        }
        else
        {
            //Camera access has not been requested before, this will request access again and return results back on the callbackMethodName
            Debug.Log(string.Format("PresentPermissionPrompt: {0}:{1}", gameObjectName, callbackMethodName));
            MockCallback(gameObjectName, callbackMethodName, "false");
        }
    }
 
    /**
	 * This mock has been created to avoid breaking the project when building to Android
	 */
    private static void MockCallback(string gameObjectName, string callbackMethodName, object value)
    {
        // GameObject.Find only finds active objects; if none matches, no callback is sent.
        GameObject gameObject = GameObject.Find(gameObjectName);

        if (gameObject != null)
        {
            gameObject.SendMessage(callbackMethodName, "false");
        }
    }
 
    public static void ShowSettingsScreen()
    {
        Debug.Log("Presenting iOS Settings Page for app");
    }
}
