// Stand-in for the Unity engine (not Unity itself): sphere, capsule and mesh colliders, their bounds
// and closest points, and raycasts filtered by layer mask. Mesh colliders are hit on the front faces
// of their mesh's triangles; a ray that starts inside a box, sphere or capsule does not hit it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Collider
    {
        /// <summary>World-space box around the collider.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>The point of the collider nearest to position (position itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) { return position; }

        internal static Bounds WorldBounds(Transform t, IEnumerable<Vector3> localPoints)
        {
            var m = t.localToWorldMatrix;
            Bounds? b = null;
            foreach (var p in localPoints)
            {
                var w = m.MultiplyPoint3x4(p);
                if (b == null) b = new Bounds(w, Vector3.zero); else { var x = b.Value; x.Encapsulate(w); b = x; }
            }
            return b ?? new Bounds(t.position, Vector3.zero);
        }
    }

    public partial class BoxCollider
    {
        public override Bounds bounds
        {
            get
            {
                var corners = new List<Vector3>();
                for (int i = 0; i < 8; i++)
                    corners.Add(center + Vector3.Scale(size / 2f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                return WorldBounds(transform, corners);
            }
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position) - center;
            var half = size / 2f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.TransformPoint(clamped + center);
        }
    }

    /// <summary>Sphere and capsule share one shape: a segment with a radius around it.</summary>
    public abstract partial class RoundCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// Unity has no such common base class: SphereCollider and CapsuleCollider derive from
        /// Collider directly there, and each declares its own center and radius.
        /// </summary>
        internal abstract void Segment(out Vector3 a, out Vector3 b, out float r);

        public override Bounds bounds
        {
            get { Segment(out var a, out var b, out var r); var box = new Bounds(a, Vector3.zero); box.Encapsulate(b); box.extents += Vector3.one * r; return box; }
        }
        static Vector3 Nearest(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }
        static float RaySphere(Ray ray, Vector3 c, float r)
        {
            var m = ray.origin - c;
            float b = Vector3.Dot(m, ray.direction), disc = b * b - (m.sqrMagnitude - r * r);
            if (disc < 0f) return float.PositiveInfinity;
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0f ? t : float.PositiveInfinity;
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segment(out var a, out var b, out var r);
            var c = Nearest(a, b, position);
            var off = position - c;
            return off.magnitude <= r ? position : c + off.normalized * r;
        }
        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Segment(out var a, out var b, out var r);
            if ((ray.origin - Nearest(a, b, ray.origin)).magnitude <= r) return false;
            // Nearest of the two end spheres and the side of the cylinder between them.
            float best = Math.Min(RaySphere(ray, a, r), RaySphere(ray, b, r));
            float len = Vector3.Distance(a, b);
            if (len > 1e-6f)
            {
                var u = (b - a) / len; var m = ray.origin - a; var d = ray.direction;
                Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
                float qa = dp.sqrMagnitude, qb = Vector3.Dot(mp, dp), disc = qb * qb - qa * (mp.sqrMagnitude - r * r);
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / qa, s = Vector3.Dot(m + d * t, u);
                    if (t >= 0f && s >= 0f && s <= len) best = Math.Min(best, t);
                }
            }
            if (best > max || float.IsInfinity(best)) return false;
            hit.point = ray.GetPoint(best);
            hit.normal = (hit.point - Nearest(a, b, hit.point)).normalized;
            hit.distance = best;
            hit.collider = this;
            return true;
        }
    }

    public partial class SphereCollider : RoundCollider
    {
        internal override void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            a = b = transform.TransformPoint(center);
            r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public partial class CapsuleCollider : RoundCollider
    {
        public float height = 2f;
        /// <summary>0, 1 or 2: the local X, Y or Z axis.</summary>
        public int direction = 1;
        internal override void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            float along = Math.Abs(s[direction]), across = Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
            r = radius * across;
            float half = Math.Max(height * along / 2f - r, 0f);
            var axis = transform.TransformDirection(direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
            var c = transform.TransformPoint(center);
            a = c - axis * half; b = c + axis * half;
        }
    }

    public partial class MeshCollider : Collider
    {
        Mesh mesh;
        bool meshSet;
        /// <summary>The mesh collided with: the one assigned, else that of the object's MeshFilter.</summary>
        public Mesh sharedMesh
        {
            get { if (meshSet) return mesh; var f = GetComponent<MeshFilter>(); return f == null ? null : f.sharedMesh; }
            set { mesh = value; meshSet = true; }
        }
        /// <summary>
        /// convex is never read in this stub. Raycasts still test the mesh's own triangles, and
        /// ClosestPoint gives back the position unchanged. Unity uses the convex hull for both.
        /// </summary>
        public bool convex;

        public override Bounds bounds { get { var m = sharedMesh; return m == null ? base.bounds : WorldBounds(transform, m.vertices); } }

        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var m = sharedMesh;
            if (m == null) return false;
            var toWorld = transform.localToWorldMatrix;
            var v = m.vertices; var tri = m.triangles;
            float best = float.PositiveInfinity;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = toWorld.MultiplyPoint3x4(v[tri[i]]), b = toWorld.MultiplyPoint3x4(v[tri[i + 1]]), c = toWorld.MultiplyPoint3x4(v[tri[i + 2]]);
                var n = Vector3.Cross(b - a, c - a);
                // Front faces only, as the engine's queries do by default.
                float along = Vector3.Dot(ray.direction, n);
                if (along >= 0f) continue;
                float t = Vector3.Dot(a - ray.origin, n) / along;
                if (t < 0f || t > max || t >= best) continue;
                var p = ray.GetPoint(t);
                if (Vector3.Dot(Vector3.Cross(b - a, p - a), n) < 0f || Vector3.Dot(Vector3.Cross(c - b, p - b), n) < 0f || Vector3.Dot(Vector3.Cross(a - c, p - c), n) < 0f) continue;
                best = t;
                hit.point = p; hit.normal = n.normalized;
                if (m.uv.Length == v.Length)
                {
                    // The barycentric weights of p give its texture coordinate.
                    float wa = Vector3.Dot(Vector3.Cross(c - b, p - b), n) / n.sqrMagnitude, wb = Vector3.Dot(Vector3.Cross(a - c, p - c), n) / n.sqrMagnitude;
                    hit.textureCoord = m.uv[tri[i]] * wa + m.uv[tri[i + 1]] * wb + m.uv[tri[i + 2]] * (1f - wa - wb);
                }
            }
            if (float.IsInfinity(best)) return false;
            hit.distance = best;
            hit.collider = this;
            return true;
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Every hit of enabled colliders on active objects whose layer is in the mask, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in EngineLoop.Scene.Where(g => !g.destroyed && g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.GetComponents<Collider>()).ToList())
            {
                RaycastHit h;
                if (c.enabled && c.Raycast(ray, maxDistance, out h)) hits.Add(h);
            }
            // Sorting by distance is this stub's own choice; Unity's RaycastAll gives its hits in
            // no defined order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
    }
}
