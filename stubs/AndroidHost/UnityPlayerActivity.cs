// Stand-in for the host's Android activity (UnityPlayerActivity as the project's C# sees it): finishing it ends the run.
using UnityEngine;

public class UnityPlayerActivity
{
    const float FinishDelay = 1f;

    static readonly UnityPlayerActivity activity = new UnityPlayerActivity();

    // There is an activity only when running on Android.
    public static UnityPlayerActivity Instance
    {
        get { return Application.platform == RuntimePlatform.Android ? activity : null; }
    }

    public void FinishAfterDelay(string message)
    {
        Debug.Log("UnityPlayerActivity: finishing (" + message + ")");
        UnityStub.Later.Run(FinishDelay, Application.Quit);
    }
}
