// Stand-in for Unity's physics queries: Raycast and OverlapBox against the scene's colliders
// (mesh triangles, boxes, spheres and capsules) with layer masks. Nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public int triangleIndex { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        public Collider() { s_All.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// UseGlobal lets triggers be hit, as Unity does under its default
        /// Physics.queriesHitTriggers of true, but this stub has no such setting to turn it off.
        /// </summary>
        internal bool Queryable(int layerMask, QueryTriggerInteraction q)
            => !m_Destroyed && enabled && gameObject != null && !gameObject.m_IsAsset && gameObject.activeInHierarchy
               && (layerMask & (1 << gameObject.layer)) != 0 && !(isTrigger && q == QueryTriggerInteraction.Ignore);

        /// <summary>Casts a ray in this collider's local space.</summary>
        internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri) { t = 0; n = default; tri = -1; return false; }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float t, out Vector3 n)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; n = Vector3.zero; t = 0;
            Vector3 nmin = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1E-12f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                Vector3 axis = Vector3.zero; axis[i] = t1 < t2 ? -1 : 1;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; nmin = axis; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            // A ray that starts inside the box gets a hit at distance 0 here, with the normal of
            // the face behind the origin; Unity's raycasts do not detect a collider the ray starts
            // inside.
            t = tmin >= 0 ? tmin : 0; n = nmin;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : Physics.WorldBounds(sharedMesh.bounds, transform);

        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri)
        {
            t = float.PositiveInfinity; n = default; tri = -1;
            if (sharedMesh == null || sharedMesh.vertexCount == 0) return false;
            Bounds b = sharedMesh.bounds;
            if (!RayBox(o, d, b.min - Vector3.one * 1E-04f, b.max + Vector3.one * 1E-04f, out _, out _)) return false;
            Vector3[] v = sharedMesh.RawVertices; int[] ix = sharedMesh.RawTriangles;
            for (int i = 0; i + 2 < ix.Length; i += 3)
            {
                Vector3 a = v[ix[i]], e1 = v[ix[i + 1]] - a, e2 = v[ix[i + 2]] - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1E-10f) continue;
                float inv = 1f / det;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) * inv;
                if (w < 0f || u + w > 1f) continue;
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist >= 0f && dist < t)
                {
                    t = dist; tri = i / 3;
                    n = Vector3.Cross(e1, e2).normalized;
                    // Triangles are hit from both sides here, with the normal turned to face the
                    // ray; Unity by default ignores back faces of mesh colliders, as its
                    // Physics.queriesHitBackfaces is false.
                    if (Vector3.Dot(n, d) > 0) n = -n;
                }
            }
            return tri >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Physics.WorldBounds(new Bounds(center, size), transform);
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri)
        {
            tri = -1;
            return RayBox(o, d, center - size * 0.5f, center + size * 0.5f, out t, out n);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => Physics.WorldBounds(new Bounds(center, Vector3.one * radius * 2f), transform);
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri)
        {
            tri = -1;
            return Physics.RaySphere(o, d, center, radius, out t, out n);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        Vector3 Axis { get { Vector3 a = Vector3.zero; a[direction] = 1f; return a; } }
        public override Bounds bounds
        {
            get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Mathf.Max(height, radius * 2f); return Physics.WorldBounds(new Bounds(center, s), transform); }
        }
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri)
        {
            tri = -1; t = float.PositiveInfinity; n = default;
            float half = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 a = center - Axis * half, b = center + Axis * half;
            // The capsule as the closest of: its two end spheres and its cylinder.
            for (int s = 0; s < 2; s++)
                if (Physics.RaySphere(o, d, s == 0 ? a : b, radius, out float ts, out Vector3 ns) && ts < t) { t = ts; n = ns; }
            Vector3 ax = Axis;
            Vector3 dp = d - ax * Vector3.Dot(d, ax), op = (o - center) - ax * Vector3.Dot(o - center, ax);
            float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - radius * radius;
            float disc = qb * qb - 4f * qa * qc;
            if (qa > 1E-12f && disc >= 0f)
            {
                float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                if (tc < 0f) tc = (-qb + Mathf.Sqrt(disc)) / (2f * qa);
                Vector3 p = o + d * tc;
                if (tc >= 0f && Mathf.Abs(Vector3.Dot(p - center, ax)) <= half && tc < t)
                {
                    t = tc; Vector3 r = p - center; n = (r - ax * Vector3.Dot(r, ax)).normalized;
                }
            }
            return t < float.PositiveInfinity;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        internal static Bounds WorldBounds(Bounds local, Transform t)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(local.min), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
            return b;
        }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, disc = b * b - cc * Vector3.Dot(d, d);
            t = 0; n = default;
            if (disc < 0f) return false;
            float dd = Vector3.Dot(d, d);
            t = (-b - Mathf.Sqrt(disc)) / dd;
            // From inside the sphere the far root is taken, so a ray starting inside reports the
            // exit point; the capsule's cylinder does the same, while Unity does not detect a
            // collider the ray starts inside.
            if (t < 0f) t = (-b + Mathf.Sqrt(disc)) / dd;
            if (t < 0f) return false;
            n = (o + d * t - c).normalized;
            return true;
        }

        internal static bool CastOne(Collider c, Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            Matrix4x4 toLocal = c.transform.worldToLocalMatrix, toWorld = c.transform.localToWorldMatrix;
            Vector3 dir = direction.normalized;
            Vector3 lo = toLocal.MultiplyPoint3x4(origin), ld = toLocal.MultiplyVector(dir);
            if (!c.LocalRaycast(lo, ld, out float lt, out Vector3 ln, out int tri)) return false;
            Vector3 p = toWorld.MultiplyPoint3x4(lo + ld * lt);
            float dist = Vector3.Distance(origin, p);
            if (dist > maxDistance) return false;
            hit = new RaycastHit { point = p, normal = toLocal.inverse.MultiplyVector(ln).normalized, distance = dist, collider = c, triangleIndex = tri };
            return true;
        }

        static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            return Collider.s_All.Where(c => c.Queryable(layerMask, q)).ToList();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
            {
                var hit = new RaycastHit();
                if (CastOne(c, origin, direction, maxDistance, ref hit)) hits.Add(hit);
            }
            // Results are sorted nearest first here, and Raycast takes the first; Unity documents
            // no order for RaycastAll results.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, q);

        /// <summary>Colliders whose bounds meet the box (the box's rotation is not taken into account).</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Live(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }
    }
}
