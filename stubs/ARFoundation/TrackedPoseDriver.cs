// Stand-in for UnityEngine.SpatialTracking's TrackedPoseDriver: while enabled, moves its object to the phone's pose (UnityStub.ArDevice) in session space.
namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour
    {
        void Update()
        {
            transform.localPosition = UnityStub.ArDevice.PhonePosition;
            transform.localRotation = UnityStub.ArDevice.PhoneRotation;
        }
    }
}
