// Stand-in for the Unity engine (not Unity itself): mesh normals, uvs and sub-meshes, and the
// built-in primitives (cube, sphere, cylinder, capsule, plane, quad) with their meshes, default
// material and colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class Mesh
    {
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        // Sub-mesh index lists; `triangles` holds them joined. Assigning `triangles` directly makes
        // the mesh one sub-mesh again, as in the engine.
        List<int[]> parts = new List<int[]>();
        int[] joined;

        List<int[]> Parts
        {
            get
            {
                if (!ReferenceEquals(joined, triangles) || parts.Count == 0) { parts = new List<int[]> { triangles }; joined = triangles; }
                return parts;
            }
        }

        public int subMeshCount
        {
            get { return Parts.Count; }
            set { var p = Parts; while (p.Count < value) p.Add(new int[0]); if (p.Count > value) p.RemoveRange(value, p.Count - value); Join(); }
        }
        /// <summary>
        /// Every sub-mesh reports Triangles in this stub, unlike Unity, which returns the topology
        /// that SetIndices last gave that sub-mesh.
        /// </summary>
        public MeshTopology GetTopology(int submesh) { return MeshTopology.Triangles; }
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(Parts[submesh]); }
        public int[] GetIndices(int submesh) { return (int[])Parts[submesh].Clone(); }
        /// <summary>
        /// The topology argument is ignored here; Unity records it for the sub-mesh and reads the
        /// indices as that topology.
        /// </summary>
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { Parts[submesh] = indices.ToArray(); Join(); RecalculateBounds(); }
        void Join() { triangles = joined = parts.SelectMany(p => p).ToArray(); }

        /// <summary>Each vertex gets the area-weighted mean of the normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>A mesh of the given triangles; outward turns every face of a solid centred on the
        /// origin to face away from it.</summary>
        internal static Mesh Build(List<Vector3> v, List<int> t, bool outward = false)
        {
            for (int i = 0; outward && i < t.Count; i += 3)
            {
                var face = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                if (Vector3.Dot(face, v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) < 0) { int s = t[i + 1]; t[i + 1] = t[i + 2]; t[i + 2] = s; }
            }
            var m = new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>A ring solid around the Y axis: the profile gives (radius, height) pairs from bottom to top.</summary>
        static Mesh Lathe(float[][] profile, int segments)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            foreach (var p in profile)
                for (int s = 0; s < segments; s++)
                {
                    double angle = 2 * Math.PI * s / segments;
                    v.Add(new Vector3(p[0] * (float)Math.Cos(angle), p[1], p[0] * (float)Math.Sin(angle)));
                }
            for (int r = 0; r + 1 < profile.Length; r++)
                for (int s = 0; s < segments; s++)
                {
                    int a = r * segments + s, b = r * segments + (s + 1) % segments, c = a + segments, d = b + segments;
                    t.AddRange(new[] { a, c, b, b, c, d });
                }
            return Build(v, t, true);
        }

        static Mesh Box()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                // Two axes across the face.
                var u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                var w = Vector3.Cross(n, u);
                int i = v.Count;
                v.Add((n - u - w) / 2f); v.Add((n + u - w) / 2f); v.Add((n + u + w) / 2f); v.Add((n - u + w) / 2f);
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            return Build(v, t, true);
        }

        internal static Mesh Primitive(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Cube: return Box();
                case PrimitiveType.Sphere:
                    return Lathe(Enumerable.Range(0, 9).Select(i => { double a = Math.PI * (i / 8.0 - 0.5); return new[] { 0.5f * (float)Math.Cos(a), 0.5f * (float)Math.Sin(a) }; }).ToArray(), 12);
                case PrimitiveType.Cylinder:
                    return Lathe(new[] { new[] { 0f, -1f }, new[] { 0.5f, -1f }, new[] { 0.5f, 1f }, new[] { 0f, 1f } }, 20);
                case PrimitiveType.Capsule:
                    return Lathe(new[] { new[] { 0f, -1f }, new[] { 0.35f, -0.85f }, new[] { 0.5f, -0.5f }, new[] { 0.5f, 0.5f }, new[] { 0.35f, 0.85f }, new[] { 0f, 1f } }, 16);
                default:
                    float h = type == PrimitiveType.Plane ? 5f : 0.5f;
                    var v = type == PrimitiveType.Plane
                        ? new List<Vector3> { new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h) }
                        : new List<Vector3> { new Vector3(-h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0), new Vector3(h, -h, 0) };
                    // The primitive meshes built here leave uv empty. Unity's built-in primitives
                    // carry texture coordinates.
                    return Build(v, new List<int> { 0, 1, 2, 0, 2, 3 });
            }
        }
    }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Plane: case PrimitiveType.Quad: go.AddComponent<MeshCollider>(); break;
                default: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }
}
