// Stand-in for Dreamteck Splines: SplineComputer keeps its points (local space, read and written in world or local space), TubeGenerator builds no mesh.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 tangent;
        public Vector3 tangent2;
        public float size;

        // Moves the point and carries its tangents along with it.
        public void SetPosition(Vector3 pos)
        {
            var delta = pos - position;
            position = pos;
            tangent += delta;
            tangent2 += delta;
        }
    }

    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World }

        [SerializeField] private SplinePoint[] points = new SplinePoint[0];

        public SplinePoint[] GetPoints(Space space = Space.World)
        {
            var result = (SplinePoint[])points.Clone();
            if (space == Space.World)
            {
                for (int i = 0; i < result.Length; i++) result[i] = Convert(result[i], transform.TransformPoint);
            }
            return result;
        }

        public void SetPoints(SplinePoint[] newPoints, Space space = Space.World)
        {
            points = (SplinePoint[])newPoints.Clone();
            if (space == Space.World)
            {
                for (int i = 0; i < points.Length; i++) points[i] = Convert(points[i], transform.InverseTransformPoint);
            }
        }

        static SplinePoint Convert(SplinePoint p, Func<Vector3, Vector3> map)
        {
            p.position = map(p.position);
            p.tangent = map(p.tangent);
            p.tangent2 = map(p.tangent2);
            return p;
        }

        // Samples feed only mesh generation, which is not done here, so there is nothing to recompute.
        public void RebuildImmediate()
        {
        }
    }

    public class TubeGenerator : MonoBehaviour
    {
        public SplineComputer computer { get; set; }

        // No mesh is built: nothing is rendered.
        public void RebuildImmediate(bool calculateSamples = true)
        {
        }
    }
}
