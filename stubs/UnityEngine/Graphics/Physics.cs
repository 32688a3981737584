// Stand-in for UnityEngine.Physics, Physics2D, colliders and hits (Unity engine): no simulation, only the
// queries, answered from the enabled colliders on active objects in the loaded scenes. Box colliders are
// exact in their own (rotated, scaled) space; Physics2D.OverlapBox tests the box's axis-aligned bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    // The pre-Unity-6 name of PhysicsMaterial.
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    /// <summary>
    /// Only collider, point and distance are set by the queries here; Unity's hit also carries a
    /// surface normal and more, which this struct does not have.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public float distance => m_Distance;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    /// <summary>
    /// Like RaycastHit here, it lacks the normal and fraction that Unity's 2D hit reports.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal float m_Distance;

        public Collider2D collider => m_Collider;
        public Vector2 point => m_Point;
        public float distance => m_Distance;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicMaterial sharedMaterial { get => m_Material; set => m_Material = value; }

        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        // Slab test in the box's own space; a ray that starts inside the box does not hit it, as in Unity.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var o = transform.InverseTransformPoint(ray.origin) - m_Center;
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - m_Center - o;
            var e = m_Size * 0.5f;
            float near = 0f, far = maxDistance;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                inside &= Mathf.Abs(o[i]) <= e[i];
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return false;
            }
            if (inside) return false;
            hitInfo = new RaycastHit { m_Collider = this, m_Distance = near, m_Point = ray.GetPoint(near) };
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Hits(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Hits(ray, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (triggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out var hit, maxDistance))
                    hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToList();
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public abstract Bounds bounds { get; }

        // The position itself when it is inside the collider, otherwise the nearest point on it.
        public abstract Vector2 ClosestPoint(Vector2 position);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(offset), Vector3.zero);
                for (int i = 0; i < 4; i++)
                    b.Encapsulate(transform.TransformPoint(offset + new Vector2(((i & 1) == 0 ? -0.5f : 0.5f) * m_Size.x, ((i & 2) == 0 ? -0.5f : 0.5f) * m_Size.y)));
                return b;
            }
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            var p = transform.InverseTransformPoint(new Vector3(position.x, position.y, transform.position.z)) - (Vector3)offset;
            if (Mathf.Abs(p.x) <= m_Size.x / 2 && Mathf.Abs(p.y) <= m_Size.y / 2) return position;
            var clamped = new Vector2(Mathf.Clamp(p.x, -m_Size.x / 2, m_Size.x / 2), Mathf.Clamp(p.y, -m_Size.y / 2, m_Size.y / 2));
            return transform.TransformPoint(clamped + offset);
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => (queriesHitTriggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0
                && c.transform.position.z >= minDepth && c.transform.position.z <= maxDepth);

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var rotation = Quaternion.Euler(0, 0, angle);
            var query = new Bounds(point, Vector3.zero);
            // The rotated query box is widened to its axis-aligned bounds before the test, so near
            // its corners it can return colliders that Unity's exact overlap would not.
            for (int i = 0; i < 4; i++)
                query.Encapsulate((Vector3)point + rotation * new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * size.x, ((i & 2) == 0 ? -0.5f : 0.5f) * size.y));
            int n = 0;
            foreach (var c in Colliders(layerMask, minDepth, maxDepth))
            {
                var b = c.bounds;
                if (n < results.Length && b.min.x <= query.max.x && b.max.x >= query.min.x && b.min.y <= query.max.y && b.max.y >= query.min.y)
                    results[n++] = c;
            }
            return n;
        }

        // The circle swept from origin along direction: the first distance at which it touches each collider
        // (0 when it overlaps at the start), nearest first.
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var dir = direction.normalized;
            // Sweeps are cut at 1e6 units, so with an infinite distance a collider farther along
            // than that is missed, where Unity has no such limit.
            float reach = Mathf.Min(distance, 1e6f);
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(layerMask, minDepth, maxDepth))
            {
                // The gap between the moving circle and a convex collider is convex along the sweep.
                float Gap(float t) => Vector2.Distance(c.ClosestPoint(origin + dir * t), origin + dir * t) - radius;
                float lo = 0f, hi = reach;
                if (Gap(0f) > 0f)
                {
                    // The touching distance comes from a 60-step ternary search for the closest
                    // approach, then a 60-step bisection, so it is approximate where Unity's cast
                    // is exact.
                    for (int i = 0; i < 60; i++)
                    {
                        float a = lo + (hi - lo) / 3f, b = hi - (hi - lo) / 3f;
                        if (Gap(a) < Gap(b)) hi = b; else lo = a;
                    }
                    if (Gap(lo) > 0f) continue;
                    hi = lo; lo = 0f;
                    for (int i = 0; i < 60; i++)
                    {
                        float m = (lo + hi) / 2f;
                        if (Gap(m) > 0f) lo = m; else hi = m;
                    }
                    lo = hi;
                }
                var centre = origin + dir * lo;
                hits.Add(new RaycastHit2D { m_Collider = c, m_Distance = lo, m_Point = c.ClosestPoint(centre) });
            }
            int n = 0;
            foreach (var h in hits.OrderBy(h => h.distance))
                if (n < results.Length) results[n++] = h;
            return n;
        }
    }
}
