// Stand-in for AR Foundation's ARSessionOrigin and ARRaycastHit: the AR camera rig, screen raycasts against the device's planes, and moving the rig so content appears at a point.
using System.Collections.Generic;
using UnityEngine.Experimental.XR;

namespace UnityEngine.XR.ARFoundation
{
    public struct ARRaycastHit
    {
        internal ARRaycastHit(Pose pose, float distance, TrackableId trackableId)
        {
            this.pose = pose;
            this.distance = distance;
            this.trackableId = trackableId;
        }

        public Pose pose { get; }
        public float distance { get; }
        public TrackableId trackableId { get; }
    }

    public class ARSessionOrigin : MonoBehaviour
    {
        [SerializeField]
        Camera m_Camera;

        Transform m_TrackablesParent;

        public Camera camera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        // Trackables (planes) live under this child of the origin, in session space.
        public Transform trackablesParent
        {
            get
            {
                if (m_TrackablesParent == null)
                {
                    var go = new GameObject("Trackables");
                    go.transform.SetParent(transform, false);
                    m_TrackablesParent = go.transform;
                }
                return m_TrackablesParent;
            }
        }

        public bool Raycast(Vector3 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypeMask)
        {
            hitResults.Clear();
            if (ARSubsystemManager.systemState != ARSystemState.SessionTracking || camera == null)
            {
                return false;
            }

            Ray ray = camera.ScreenPointToRay(screenPoint);
            foreach (ARPlane plane in ARPlaneManager.s_Trackables)
            {
                if (plane == null)
                {
                    continue;
                }
                Transform t = plane.transform;
                float enter;
                if (!new Plane(t.up, t.position).Raycast(ray, out enter))
                {
                    continue;
                }
                Vector3 point = ray.GetPoint(enter);
                Vector3 local = t.InverseTransformPoint(point);
                Vector2 size = plane.boundedPlane.Size;
                bool withinBounds = Mathf.Abs(local.x) <= size.x * 0.5f && Mathf.Abs(local.z) <= size.y * 0.5f;
                if ((withinBounds && (trackableTypeMask & TrackableType.PlaneWithinBounds) != 0) ||
                    (trackableTypeMask & TrackableType.PlaneWithinInfinity) != 0)
                {
                    hitResults.Add(new ARRaycastHit(new Pose(point, t.rotation), enter, plane.boundedPlane.Id));
                }
            }
            hitResults.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hitResults.Count > 0;
        }

        // Moves and turns the origin (camera and trackables with it) instead of the content, so
        // that what was at position with rotation is now where the content is.
        public void MakeContentAppearAt(Transform content, Vector3 position, Quaternion rotation)
        {
            Quaternion turn = content.rotation * Quaternion.Inverse(rotation);
            transform.position = content.position - turn * (position - transform.position);
            transform.rotation = turn * transform.rotation;
        }
    }
}
