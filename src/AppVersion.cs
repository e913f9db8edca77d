using UnityEngine;

/// <summary>
/// The app's build number, kept as an asset so a build can stamp it.
/// </summary>
[CreateAssetMenu]
public class AppVersion : ScriptableObject
{
    [SerializeField]
    private int buildNumber = 0;

    public int BuildNumber
    {
        get { return buildNumber; }
    }
}
