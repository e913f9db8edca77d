// Stand-in for UnityEngine.Experimental.XR's trackable types: TrackableType, PlaneAlignment, TrackableId, BoundedPlane.
using System;

namespace UnityEngine.Experimental.XR
{
    [Flags]
    public enum TrackableType
    {
        None = 0,
        PlaneWithinBounds = 2,
        PlaneWithinInfinity = 4
    }

    public enum PlaneAlignment
    {
        None,
        HorizontalUp,
        HorizontalDown,
        Vertical
    }

    public struct TrackableId : IEquatable<TrackableId>
    {
        public TrackableId(ulong subId1, ulong subId2)
        {
            this.subId1 = subId1;
            this.subId2 = subId2;
        }

        public ulong subId1 { get; }
        public ulong subId2 { get; }

        public bool Equals(TrackableId other) => subId1 == other.subId1 && subId2 == other.subId2;
        public override bool Equals(object obj) => obj is TrackableId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(subId1, subId2);
        public override string ToString() => subId1.ToString("X16") + "-" + subId2.ToString("X16");
    }

    // A plane the device tracks: its id, its extent (x by z metres) and which way it faces.
    public struct BoundedPlane
    {
        public TrackableId Id { get; internal set; }
        public Vector2 Size { get; internal set; }
        public PlaneAlignment Alignment { get; internal set; }
    }
}
