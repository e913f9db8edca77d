// Stand-in for AR Foundation's ARPlaneManager and ARPlane: the surfaces UnityStub.ArDevice holds become plane trackables while the session tracks.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.XR;
using UnityStub;

namespace UnityEngine.XR.ARFoundation
{
    public class ARPlane : MonoBehaviour
    {
        public BoundedPlane boundedPlane { get; internal set; }
    }

    public struct ARPlaneAddedEventArgs
    {
        public ARPlaneAddedEventArgs(ARPlane plane)
        {
            this.plane = plane;
        }

        public ARPlane plane { get; }
    }

    public struct ARPlaneRemovedEventArgs
    {
        public ARPlane plane { get; }
    }

    public class ARPlaneManager : MonoBehaviour
    {
        // Every plane trackable of the session, which ARSessionOrigin.Raycast tests.
        internal static readonly List<ARPlane> s_Trackables = new List<ARPlane>();
        static ulong s_NextId;

        // This manager's planes, in the order the device found their surfaces.
        readonly List<ARPlane> m_Planes = new List<ARPlane>();

        public event Action<ARPlaneAddedEventArgs> planeAdded;
        public event Action<ARPlaneRemovedEventArgs> planeRemoved;

        public void GetAllPlanes(List<ARPlane> planes)
        {
            planes.Clear();
            foreach (ARPlane plane in m_Planes)
            {
                if (plane != null)
                {
                    planes.Add(plane);
                }
            }
        }

        void Update()
        {
            // Planes are only detected while the session tracks.
            if (ARSubsystemManager.systemState != ARSystemState.SessionTracking)
            {
                return;
            }
            while (m_Planes.Count < ArDevice.Surfaces.Count)
            {
                var (position, size, alignment) = ArDevice.Surfaces[m_Planes.Count];
                ARPlane plane = CreatePlane(position, size, alignment);
                m_Planes.Add(plane);
                s_Trackables.Add(plane);
                planeAdded?.Invoke(new ARPlaneAddedEventArgs(plane));
            }
        }

        ARPlane CreatePlane(Vector3 position, float size, PlaneAlignment alignment)
        {
            var id = new TrackableId(0x5AFE, ++s_NextId);
            var go = new GameObject("ARPlane " + id);
            ARSessionOrigin origin = GetComponent<ARSessionOrigin>();
            if (origin == null)
            {
                origin = FindObjectOfType<ARSessionOrigin>();
            }
            if (origin != null)
            {
                go.transform.SetParent(origin.trackablesParent, false);
            }
            go.transform.localPosition = position;
            // The plane is drawn, so it carries a renderer (whose visibility callers check).
            go.AddComponent<MeshRenderer>();
            ARPlane plane = go.AddComponent<ARPlane>();
            plane.boundedPlane = new BoundedPlane { Id = id, Size = new Vector2(size, size), Alignment = alignment };
            return plane;
        }
    }
}
