// Stand-in for the Unity engine (not Unity itself): the mesh collider. Rays meet its triangles in world
// space and report the texture coordinate of the point hit, from the mesh's uv. Without a mesh of its
// own it uses the one of its object's MeshFilter, as a collider added next to a filter does.
using System;

namespace UnityEngine
{
    public partial class Mesh
    {
        public Vector2[] uv = new Vector2[0];
    }

    public partial struct RaycastHit
    {
        public Vector2 textureCoord;
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        Mesh Shape
        {
            get
            {
                if (sharedMesh != null) return sharedMesh;
                var filter = GetComponent<MeshFilter>();
                return filter == null ? null : filter.sharedMesh;
            }
        }

        /// <summary>The world-space box around the mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = Shape;
                if (mesh == null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(mesh.vertices[0]), Vector3.zero);
                foreach (var v in mesh.vertices) b.Encapsulate(m.MultiplyPoint3x4(v));
                return b;
            }
        }

        internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var mesh = Shape;
            if (mesh == null) return false;
            var m = transform.localToWorldMatrix;
            var tris = mesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(mesh.vertices[tris[i]]), b = m.MultiplyPoint3x4(mesh.vertices[tris[i + 1]]), c = m.MultiplyPoint3x4(mesh.vertices[tris[i + 2]]);
                // Ray against triangle by barycentric coordinates (u toward b, v toward c).
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(ray.direction, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u < 0 || v < 0 || u + v > 1 || t < 0 || t > max || (found && t >= hit.distance)) continue;
                found = true;
                hit.collider = this;
                hit.distance = t;
                hit.point = ray.GetPoint(t);
                var n = Vector3.Cross(e1, e2).normalized;
                hit.normal = Vector3.Dot(n, ray.direction) > 0 ? -n : n;
                var uv = mesh.uv;
                hit.textureCoord = uv.Length == mesh.vertices.Length
                    ? uv[tris[i]] * (1 - u - v) + uv[tris[i + 1]] * u + uv[tris[i + 2]] * v : Vector2.zero;
            }
            return found;
        }
    }
}
