// Stand-in for the Unity engine (not Unity itself): GameObject.CreatePrimitive, with the engine's
// colliders for each shape (box, sphere, capsule, mesh) and ray tests against the sphere and capsule.
// The cube, plane and quad get their meshes; the round shapes keep an empty mesh (nothing is drawn).
using System;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = go.AddComponent<MeshFilter>().mesh;
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material = renderer.sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Cube:
                    mesh.vertices = new[] { new Vector3(.5f, -.5f, .5f), new Vector3(-.5f, -.5f, .5f), new Vector3(.5f, .5f, .5f), new Vector3(-.5f, .5f, .5f),
                        new Vector3(.5f, .5f, -.5f), new Vector3(-.5f, .5f, -.5f), new Vector3(.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, -.5f) };
                    mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3, 4, 6, 7, 4, 7, 5, 6, 0, 1, 6, 1, 7, 1, 3, 5, 1, 5, 7, 6, 4, 2, 6, 2, 0 };
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default:
                    float h = type == PrimitiveType.Plane ? 5f : 0.5f;
                    mesh.vertices = type == PrimitiveType.Plane
                        ? new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) }
                        : new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) };
                    mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
                    go.AddComponent<MeshCollider>();
                    break;
            }
            mesh.RecalculateBounds();
            return go;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return Round.Hit(this, ray, max, transform.TransformPoint(center), Vector3.up, 0f, r, out hit);
        }
    }

    /// <summary>A capsule along the object's y axis (the collider of the capsule and cylinder primitives).</summary>
    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;

        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(height * Math.Abs(s.y) / 2f - r, 0f);
            return Round.Hit(this, ray, max, transform.TransformPoint(center), transform.rotation * Vector3.up, half, r, out hit);
        }
    }

    static class Round
    {
        /// <summary>The first point where a ray from outside enters the set of points within r of the
        /// segment centre ± axis*half (a sphere when half is 0). A ray starting inside hits nothing.</summary>
        internal static bool Hit(Collider owner, Ray ray, float max, Vector3 c, Vector3 axis, float half, float r, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 oc = ray.origin - c;
            float a0 = Mathf.Clamp(Vector3.Dot(oc, axis), -half, half);
            if ((oc - axis * a0).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            // The side: the ray and the offset without their parts along the axis.
            Vector3 dp = ray.direction - axis * Vector3.Dot(ray.direction, axis), op = oc - axis * Vector3.Dot(oc, axis);
            float a = dp.sqrMagnitude, b = Vector3.Dot(op, dp), k = op.sqrMagnitude - r * r;
            if (half > 0f && a > 1e-12f && b * b - a * k >= 0f)
            {
                float t = (-b - (float)Math.Sqrt(b * b - a * k)) / a;
                if (t >= 0f && Math.Abs(Vector3.Dot(oc + ray.direction * t, axis)) <= half) { best = t; normal = (op + dp * t).normalized; }
            }
            // The two end spheres.
            foreach (float end in new[] { -half, half })
            {
                Vector3 e = oc - axis * end;
                float eb = Vector3.Dot(e, ray.direction), ek = e.sqrMagnitude - r * r;
                if (eb * eb - ek < 0f) continue;
                float t = -eb - (float)Math.Sqrt(eb * eb - ek);
                if (t >= 0f && t < best) { best = t; normal = (e + ray.direction * t).normalized; }
            }
            if (best > max || float.IsInfinity(best)) return false;
            hit.point = ray.GetPoint(best);
            hit.distance = best;
            hit.normal = normal;
            hit.collider = owner;
            return true;
        }
    }
}
