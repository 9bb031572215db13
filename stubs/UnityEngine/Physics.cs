// Stand-in for UnityEngine physics: Physics queries (Raycast, SphereCast, CapsuleCast, their NonAlloc forms and
// OverlapSphere) answered from the colliders the stand-in knows (live, enabled colliders on active objects, by layer
// mask, nearest first); Collider shapes (sphere, box);
// Rigidbody as plain state; LayerMask with a fixed table of the layer names the game uses. No simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Ignore = 1, which this stub lacks; a value of 1, or any value other than the
    /// two named here, leaves triggers out of the query, as Ignore would.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        // Unity's built-in layers plus one user layer per name src/ asks for.
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
                "Enemy", "Hostage", "Boom", "Balloon", "IronBlock", "ArrowEmitter", "Reflector", "RewardBalloon",
                "HeroPreview", "WeaponPreview" };
            Array.Copy(names, s_Names, names.Length);
        }

        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Collider collider => m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }

        // The force changes the kept velocity as one physics step would; nothing moves the body.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The velocity changes at once, isKinematic is not checked, and no step ever moves the
            // body or applies gravity. Unity instead applies forces during the next physics step
            // and does not apply them to kinematic bodies.
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force * Time.fixedDeltaTime / mass; break;
            }
        }
    }

    /// <summary>The convex shape a collider stands for: a segment A-B inflated by R, or an oriented box.</summary>
    internal struct ColliderShape
    {
        public bool Box;
        public Vector3 A, B;
        public float R;
        public Vector3 C, Ext;
        public Quaternion Rot, InvRot;
        public Vector3 Center => Box ? C : (A + B) * 0.5f;
        public float Radius => Box ? Ext.magnitude : (B - A).magnitude * 0.5f + R;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract ColliderShape GetShape();

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        internal ColliderShape BoxShape(Vector3 center, Vector3 size) => new ColliderShape
        {
            Box = true, C = transform.TransformPoint(center), Rot = transform.rotation, InvRot = Quaternion.Inverse(transform.rotation),
            Ext = Abs(Vector3.Scale(size * 0.5f, transform.lossyScale))
        };
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override ColliderShape GetShape()
        {
            var c = transform.TransformPoint(center);
            return new ColliderShape { A = c, B = c, R = radius * MaxAbs(transform.lossyScale) };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override ColliderShape GetShape() => BoxShape(center, size);
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, origin, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(point1, point2, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<(Collider c, float d)>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                var s = c.GetShape();
                float d = Distance(s, position, position, out _, out _) - s.R;
                if (d <= radius) found.Add((c, d));
            }
            // Results come sorted nearest first by surface gap, an order that Unity's
            // OverlapSphere does not guarantee.
            return found.OrderBy(f => f.d).Select(f => f.c).ToArray();
        }

        // ---- queries ----

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                foreach (var comp in go.m_Components)
                    if (comp is Collider c && !c.m_Destroyed && c.enabled && (triggers || !c.isTrigger)) yield return c;
            }
        }

        // A single cast does not report colliders it starts inside, as in Unity.
        static bool CastFirst(Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance, int layerMask,
            QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            bool any = false;
            dir = dir.normalized;
            foreach (var c in Colliders(layerMask, q))
            {
                if (!Sweep(c.GetShape(), a, b, radius, dir, maxDistance, out var h, out bool initial) || initial) continue;
                if (any && h.distance >= hit.distance) continue;
                h.m_Collider = c;
                hit = h;
                any = true;
            }
            return any;
        }

        // The NonAlloc casts also report colliders overlapping at the start: distance 0, point zero, normal against
        // the sweep. Results are sorted nearest first; the count is what fits in the buffer.
        static int CastAll(Vector3 a, Vector3 b, float radius, Vector3 dir, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction q)
        {
            dir = dir.normalized;
            var found = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q))
            {
                if (!Sweep(c.GetShape(), a, b, radius, dir, maxDistance, out var h, out bool initial)) continue;
                if (initial) h = new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f };
                h.m_Collider = c;
                found.Add(h);
            }
            // Sorting by distance is the stub's own. Unity's NonAlloc casts fill the buffer in no
            // guaranteed order.
            found.Sort((x, y) => x.distance.CompareTo(y.distance));
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        /// <summary>
        /// Sweeps the segment a-b inflated by radius along dir. The gap between the two convex shapes changes no faster
        /// than the sweep and is convex in it, so stepping by the gap never passes the first contact (conservative
        /// advancement), and a gap that grows again means a miss.
        /// </summary>
        static bool Sweep(ColliderShape s, Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance, out RaycastHit hit, out bool initial)
        {
            hit = default;
            initial = false;
            float Gap(float at) => Distance(s, a + dir * at, b + dir * at, out _, out _) - radius - s.R;

            Vector3 mid0 = (a + b) * 0.5f, toCenter = s.Center - mid0;
            float reach = toCenter.magnitude + s.Radius + (b - a).magnitude * 0.5f + radius;
            float tMax = Math.Min(maxDistance, reach);
            if (!(tMax >= 0f)) return false;
            float along = Mathf.Clamp(Vector3.Dot(toCenter, dir), 0f, tMax);
            if ((mid0 + dir * along - s.Center).magnitude > s.Radius + (b - a).magnitude * 0.5f + radius) return false;
            float t = 0f, g = Gap(0f);
            if (g <= 1e-5f) { initial = true; return true; }
            for (int i = 0; g > 1e-5f; i++)
            {
                float nt = t + g;
                if (nt > tMax) return false;
                float ng = Gap(nt);
                // A gap that stops shrinking, or a sweep that takes more than 500 steps, counts as
                // a miss. So a contact that is approached very slowly, as in a grazing pass, can
                // go unreported here where Unity would report it.
                if (ng >= g || i > 500) return false;
                t = nt;
                g = ng;
            }
            Distance(s, a + dir * t, b + dir * t, out var cs, out var ck);
            Vector3 n = cs - ck;
            if (n.magnitude > 1e-4f) n = n.normalized;
            else if (s.Box) n = FaceNormal(s, ck, dir);
            else n = -dir;
            hit.distance = t;
            hit.normal = n;
            hit.point = ck + n * s.R;
            return true;
        }

        static Vector3 FaceNormal(ColliderShape s, Vector3 p, Vector3 dir)
        {
            Vector3 local = s.InvRot * (p - s.C);
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float r = s.Ext[i] > 1e-6f ? Math.Abs(local[i]) / s.Ext[i] : float.MaxValue;
                if (r > best) { best = r; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = local[axis] < 0f ? -1f : 1f;
            n = s.Rot * n;
            return Vector3.Dot(n, dir) > 0f ? -n : n;
        }

        /// <summary>Distance between the segment p-q and the shape's core (segment or box), with the closest points.</summary>
        static float Distance(ColliderShape s, Vector3 p, Vector3 q, out Vector3 onCast, out Vector3 onShape)
        {
            if (!s.Box) return SegSeg(p, q, s.A, s.B, out onCast, out onShape);
            if ((q - p).sqrMagnitude < 1e-12f)
            {
                onCast = p;
                return PointBox(s, p, out onShape);
            }
            // Golden-section search along the segment: the distance to a box is convex there.
            const float k = 0.618034f;
            float lo = 0f, hi = 1f, x1 = hi - k, x2 = k;
            float f1 = PointBox(s, p + (q - p) * x1, out _), f2 = PointBox(s, p + (q - p) * x2, out _);
            for (int i = 0; i < 36 && f1 + f2 > 0f; i++)
            {
                if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - k * (hi - lo); f1 = PointBox(s, p + (q - p) * x1, out _); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + k * (hi - lo); f2 = PointBox(s, p + (q - p) * x2, out _); }
            }
            float best = f1 <= f2 ? x1 : x2;
            float d0 = PointBox(s, p, out _), d1 = PointBox(s, q, out _);
            if (d0 < Math.Min(f1, f2) && d0 <= d1) best = 0f;
            else if (d1 < Math.Min(f1, f2)) best = 1f;
            onCast = p + (q - p) * best;
            return PointBox(s, onCast, out onShape);
        }

        static float PointBox(ColliderShape s, Vector3 p, out Vector3 closest)
        {
            Vector3 local = s.InvRot * (p - s.C);
            Vector3 cl = Vector3.Max(-s.Ext, Vector3.Min(s.Ext, local));
            closest = s.C + s.Rot * cl;
            return (local - cl).magnitude;
        }

        static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) s = t = 0f;
            else if (a <= eps) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }
    }
}
