// Stand-in for Unity's Collider, BoxCollider and CapsuleCollider, kept as axis-aligned boxes in world space (Unity engine, not available from a registry).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalHalfExtents => Vector3.zero;

        // World AABB: the centre through the transform, the half extents scaled by the world scale; rotation is ignored.
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var h = Vector3.Scale(LocalHalfExtents, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(LocalCenter), h * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalHalfExtents => size * 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalHalfExtents
        {
            get
            {
                var h = new Vector3(radius, radius, radius);
                h[direction] = Math.Max(height * 0.5f, radius);
                return h;
            }
        }
    }
}
