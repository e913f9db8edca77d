// Stand-in for Unity's physics queries: colliders are boxes in world space; Raycast and OverlapSphere test rays and spheres against them.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The collider's box in its own transform's space.
        internal abstract Bounds LocalBox { get; }

        public Bounds bounds => Mesh.TransformBounds(LocalBox, transform.localToWorldMatrix);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// A sphere is tested as the cube around it, so rays and overlaps can hit its corners;
        /// Unity tests the sphere itself.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// A mesh is tested as its bounding box, not its triangles as in Unity, and with no mesh it
        /// is an empty box at the local origin.
        /// </summary>
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// Only the kinematic flag is kept; no body is simulated or moved, unlike Unity.
        /// </summary>
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Enabled colliders on active scene objects whose layer is in the mask.
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (var collider in Object.FindObjectsOfType<Collider>())
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0)
                    yield return collider;
        }

        public static bool Raycast(Ray ray) => Raycast(ray, out _, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        // The nearest box the ray enters within maxDistance; a ray starting inside a box does not hit it, as in Unity.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in Colliders(layerMask))
            {
                var box = collider.bounds;
                if (!box.IntersectRay(ray, out float distance) || distance < 0f || distance > maxDistance)
                    continue;
                if (found && distance >= hitInfo.distance)
                    continue;
                var point = ray.GetPoint(distance);
                hitInfo = new RaycastHit { point = point, distance = distance, collider = collider, normal = FaceNormal(box, point) };
                found = true;
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var result = new List<Collider>();
            foreach (var collider in Colliders(layerMask))
                if (collider.bounds.SqrDistance(position) <= radius * radius)
                    result.Add(collider);
            return result.ToArray();
        }

        static Vector3 FaceNormal(Bounds box, Vector3 point)
        {
            Vector3 local = point - box.center, extents = box.extents;
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float closeness = extents[i] > 0f ? Mathf.Abs(local[i]) / extents[i] : 1f;
                if (closeness > best) { best = closeness; axis = i; }
            }
            var normal = Vector3.zero;
            normal[axis] = local[axis] >= 0f ? 1f : -1f;
            return normal;
        }
    }
}
