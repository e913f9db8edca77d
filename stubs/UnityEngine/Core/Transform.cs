// Stand-in for Unity's UnityEngine.Transform and RectTransform (headless engine): hierarchy, sibling order, local/world space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        // Parentless transforms in creation order (scene roots, DontDestroyOnLoad roots and prefabs).
        internal static readonly List<Transform> roots = new List<Transform>();

        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTransform is null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform is null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        /// <summary>
        /// forward is read-only in this stub and there is no right; in Unity both can be set, which
        /// rotates the transform to face the given direction.
        /// </summary>
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTransform is null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPos + localRot * Vector3.Scale(localScl, point);
            return parentTransform is null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }

        // Hierarchy.
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (!(t.parentTransform is null)) t = t.parentTransform;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; !(t is null); t = t.parentTransform)
                if (ReferenceEquals(t, other)) return true;
            return false;
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform)) return;
            if (!(newParent is null) && newParent.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Siblings.Remove(this);
            parentTransform = newParent;
            Siblings.Add(this);
            if (!(newParent is null)) gameObject.SetSceneHandle(newParent.gameObject.sceneHandle);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScl = newParent is null ? scale : Divide(scale, newParent.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy) Lifecycle.SyncTree(gameObject);
        }

        List<Transform> Siblings { get { return parentTransform is null ? roots : parentTransform.children; } }

        public int GetSiblingIndex()
        {
            if (!(parentTransform is null)) return parentTransform.children.IndexOf(this);
            int i = 0;
            foreach (var r in roots)
            {
                if (ReferenceEquals(r, this)) return i;
                if (r.gameObject.sceneHandle == gameObject.sceneHandle) i++;
            }
            return -1;
        }

        public void SetSiblingIndex(int index)
        {
            var list = Siblings;
            list.Remove(this);
            // For a root, the index is counted over all roots of every scene and prefabs in
            // creation order, whereas GetSiblingIndex here and Unity's SetSiblingIndex count only
            // the roots of the object's own scene.
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        internal void Detach()
        {
            Siblings.Remove(this);
            parentTransform = null;
        }

        // Used when a RectTransform replaces this transform on its object.
        internal virtual void TakeOver(Transform old)
        {
            parentTransform = old.parentTransform;
            var list = Siblings;
            list[list.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentTransform = this;
            old.children.Clear();
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
        }

        internal void CopyPose(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
        }
    }

    // The anchored position is the local x/y (anchors at the parent's pivot); sizes are kept as set.
    public sealed class RectTransform : Transform
    {
        Vector2 size;

        internal RectTransform() { }

        /// <summary>
        /// The anchors are only stored in this stub: changing them moves and resizes nothing, while
        /// in Unity they set the reference that anchoredPosition, sizeDelta and the offsets are
        /// measured from.
        /// </summary>
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get { return size; } set { size = value; } }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(size.x * pivot.x, size.y * pivot.y); }
            set
            {
                var d = value - offsetMin;
                size -= d;
                anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(size.x * (1 - pivot.x), size.y * (1 - pivot.y)); }
            set
            {
                var d = value - offsetMax;
                size += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        internal void CopyRect(RectTransform from)
        {
            size = from.size;
            anchorMin = from.anchorMin;
            anchorMax = from.anchorMax;
            pivot = from.pivot;
        }
    }
}
