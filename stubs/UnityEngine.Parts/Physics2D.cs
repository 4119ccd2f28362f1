// Stand-in for the Unity engine (UnityEngine.Collider, Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D,
// Rigidbody2D, Physics2D, RaycastHit2D): colliders hold their shape, and Physics2D's point and ray queries test the live,
// enabled 2D colliders' shapes (placed by their transforms); nothing is simulated: a Rigidbody2D holds what is set on it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();
        internal override void StandInAttached() { base.StandInAttached(); s_All.Add(this); }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // Whether a point in the collider's local space (offset removed) is inside the shape.
        internal abstract bool ContainsLocal(Vector2 local);
        internal abstract Rect LocalRect { get; }

        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            Vector2 local = transform.InverseTransformPoint(point);
            return ContainsLocal(local - offset);
        }

        public Bounds bounds
        {
            get
            {
                var r = LocalRect;
                var b = new Bounds(transform.TransformPoint(r.center + offset), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(new Vector2(r.xMin, r.yMin) + offset));
                b.Encapsulate(transform.TransformPoint(new Vector2(r.xMax, r.yMin) + offset));
                b.Encapsulate(transform.TransformPoint(new Vector2(r.xMin, r.yMax) + offset));
                b.Encapsulate(transform.TransformPoint(new Vector2(r.xMax, r.yMax) + offset));
                return b;
            }
        }

        internal static IEnumerable<Collider2D> Live()
        {
            s_All.RemoveAll(c => c == null);
            return s_All.Where(c => c.isActiveAndEnabled).ToArray();
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        /// <summary>
        /// The edge radius here widens the box by that much on each side with square corners,
        /// whereas Unity rounds the corners by it; the box used for bounds and ray clipping also
        /// leaves the radius out, while Unity's includes it.
        /// </summary>
        internal override bool ContainsLocal(Vector2 p) { return Mathf.Abs(p.x) <= size.x * 0.5f + edgeRadius && Mathf.Abs(p.y) <= size.y * 0.5f + edgeRadius; }
        internal override Rect LocalRect { get { return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y); } }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override bool ContainsLocal(Vector2 p) { return p.sqrMagnitude <= radius * radius; }
        internal override Rect LocalRect { get { return new Rect(-radius, -radius, radius * 2f, radius * 2f); } }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public Vector2[] points { get { return m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; } set { if (m_Paths.Count == 0) m_Paths.Add(null); m_Paths[0] = value ?? new Vector2[0]; } }

        internal override bool ContainsLocal(Vector2 p)
        {
            bool inside = false;
            foreach (var path in m_Paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
            return inside;
        }
        internal override Rect LocalRect
        {
            get
            {
                var all = m_Paths.SelectMany(p => p).ToArray();
                if (all.Length == 0) return new Rect();
                float x0 = all.Min(v => v.x), x1 = all.Max(v => v.x), y0 = all.Min(v => v.y), y1 = all.Max(v => v.y);
                return new Rect(x0, y0, x1 - x0, y1 - y0);
            }
        }
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Vector2 centroid { get; set; }
        public Collider2D collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        static bool InMask(Collider2D c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        // Nearest first, as Unity orders point results by z (the collider's transform).
        static IEnumerable<Collider2D> At(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            return Collider2D.Live()
                .Where(c => (queriesHitTriggers || !c.isTrigger) && InMask(c, layerMask) && c.transform.position.z >= minDepth && c.transform.position.z <= maxDepth && c.OverlapPoint(point))
                .OrderBy(c => c.transform.position.z);
        }
        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { return OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth) { return At(point, layerMask, minDepth, maxDepth).ToArray(); }

        // A ray along the plane: tested at short steps up to its distance (at most 1000 units); a ray with no extent in
        // the plane (say a camera's ray straight into the screen) tests its origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var all = RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            float length = Mathf.Min(distance, 1000f);
            bool point = direction.sqrMagnitude < 1e-10f;
            var dir = point ? Vector2.zero : direction.normalized;
            foreach (var c in Collider2D.Live())
            {
                // Physics2D.queriesHitTriggers is not checked in this loop, so rays hit trigger
                // colliders even when it is false, unlike the point queries above and unlike
                // Unity, where the setting also governs raycasts.
                if (!InMask(c, layerMask) || c.transform.position.z < minDepth || c.transform.position.z > maxDepth) continue;
                if (point) { if (c.OverlapPoint(origin)) hits.Add(new RaycastHit2D { m_Collider = c, point = origin, centroid = origin }); continue; }
                // the stretch of the ray inside the collider's box, then steps along it against the shape
                var b = c.bounds;
                float t0 = 0f, t1 = length;
                for (int a = 0; a < 2 && t0 <= t1; a++)
                {
                    float o = origin[a], dd = dir[a], lo = b.min[a], hi = b.max[a];
                    if (Mathf.Abs(dd) < 1e-8f) { if (o < lo || o > hi) t0 = t1 + 1f; continue; }
                    float ta = (lo - o) / dd, tb = (hi - o) / dd;
                    t0 = Mathf.Max(t0, Mathf.Min(ta, tb)); t1 = Mathf.Min(t1, Mathf.Max(ta, tb));
                }
                if (t0 > t1) continue;
                float step = Mathf.Max(0.001f, (t1 - t0) / 200f);
                for (float d = t0; d <= t1 + step * 0.5f; d += step)
                {
                    var p = origin + dir * d;
                    if (!c.OverlapPoint(p)) continue;
                    // The normal is the reversed ray direction, not the surface normal Unity
                    // reports, and the point is the first sample step found inside the shape, so
                    // it can lie up to one step past the true edge; fraction is 0 for an infinite
                    // distance.
                    hits.Add(new RaycastHit2D { m_Collider = c, point = p, distance = d, fraction = float.IsInfinity(distance) ? 0f : d / distance, normal = -dir, centroid = p });
                    break;
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }
    }
}
