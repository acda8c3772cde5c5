// Stand-in for Unity's Physics queries, RaycastHit and PhysicsScene: casts against axis-aligned collider boxes (Unity engine, not available from a registry).
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider => hitCollider;
    }

    public struct PhysicsScene : IEquatable<PhysicsScene>
    {
        readonly int handle;
        internal PhysicsScene(int handle) { this.handle = handle; }
        public bool Equals(PhysicsScene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is PhysicsScene p && Equals(p);
        public override int GetHashCode() => handle;
    }

    public static class PhysicsSceneExtensions
    {
        // Every loaded scene shares the default physics scene.
        public static PhysicsScene GetPhysicsScene(this Scene scene) => scene.IsValid() ? Physics.defaultPhysicsScene : default;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static PhysicsScene defaultPhysicsScene => new PhysicsScene(1);

        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, Vector3.zero, maxDistance, layerMask, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, Vector3.zero, maxDistance, layerMask, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) =>
            Cast(start, end - start, Vector3.zero, (end - start).magnitude, layerMask, out _);

        // The box sweeps as an axis-aligned box; orientation is ignored.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(center, direction, new Vector3(Math.Abs(halfExtents.x), Math.Abs(halfExtents.y), Math.Abs(halfExtents.z)), maxDistance, layerMask, out hitInfo);

        // Ray (or box swept along a ray) against each collider's AABB grown by the box's half extents; the nearest hit wins.
        // Colliders that already contain the start are not hit, as with Unity's casts, nor one met only at the very end
        // (within rounding): a line to a point resting on a surface is not blocked by that surface.
        static bool Cast(Vector3 origin, Vector3 direction, Vector3 half, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            var dir = direction.normalized;
            bool found = false;
            foreach (var c in Engine.FindAll<Collider>(false).ToList())
            {
                if (!c.enabled || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var box = c.bounds;
                var grown = new Bounds(box.center, box.size + half * 2f);
                if (!RayBox(origin, dir, grown, out float t, out int axis)) continue;
                if (t >= maxDistance - 1e-4f || found && t >= hit.distance) continue;
                var p = origin + dir * t;
                for (int i = 0; i < 3; i++)
                {
                    if (i == axis) p[i] = dir[axis] > 0 ? box.min[i] : box.max[i];
                    else p[i] = (Math.Max(p[i] - half[i], box.min[i]) + Math.Min(p[i] + half[i], box.max[i])) * 0.5f;
                }
                hit = new RaycastHit { hitCollider = c, point = p, distance = t };
                found = true;
            }
            return found;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float tNear, out int axis)
        {
            tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            axis = 0;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) { tNear = t1; axis = i; }
                tFar = Math.Min(tFar, t2);
            }
            return tNear <= tFar && tNear >= 0f;
        }
    }
}
