// Stand-in for UnityEngine.SpatialTracking's TrackedPoseDriver: the headless device does not move, so only its enabled state is kept.
namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour
    {
    }
}
