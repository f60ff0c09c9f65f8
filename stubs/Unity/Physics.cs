// Stand-in for Unity's physics queries (UnityEngine): Collider, BoxCollider, RaycastHit, Physics.Raycast,
// Linecast and OverlapBox. It is a stand-in: every collider is the world axis-aligned box around it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each query tests the live, enabled colliders on active objects whose layer is in the mask,
    /// dropping triggers only under Ignore; Raycast keeps the nearest box entry ahead of the
    /// origin.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Bounds.Around(center, size, transform.TransformPoint);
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
        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            foreach (var o in Object.Live.ToArray())
                if (o is Collider c && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy
                    && (layerMask & (1 << c.gameObject.layer)) != 0 && !(q == QueryTriggerInteraction.Ignore && c.isTrigger))
                    yield return c;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0) return false;
            float best = float.PositiveInfinity;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                var b = c.bounds;
                Vector3 lo = b.min, hi = b.max;
                bool inside = true;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = origin[i], d = dir[i];
                    if (o < lo[i] || o > hi[i]) inside = false;
                    if (Math.Abs(d) < 1e-12f) { if (o < lo[i] || o > hi[i]) miss = true; continue; }
                    float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    if (t2 < tmax) tmax = t2;
                }
                if (miss || inside || axis < 0 || tmin > tmax || tmin < 0 || tmin > maxDistance || tmin >= best) continue;
                best = tmin;
                var n = Vector3.zero;
                n[axis] = dir[axis] > 0 ? -1 : 1;
                hitInfo = new RaycastHit { point = origin + dir * tmin, normal = n, distance = tmin, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(start, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The turned query box is also reduced to an axis-aligned Bounds, so it can take in
            // colliders that Unity's exact oriented-box test leaves out.
            var box = Bounds.Around(Vector3.zero, halfExtents * 2, p => center + orientation * p);
            Vector3 lo = box.min, hi = box.max;
            var r = new List<Collider>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                var b = c.bounds;
                Vector3 blo = b.min, bhi = b.max;
                if (lo.x < bhi.x && blo.x < hi.x && lo.y < bhi.y && blo.y < hi.y && lo.z < bhi.z && blo.z < hi.z) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
