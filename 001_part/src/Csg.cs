using System.Collections.Generic;
using UnityEngine;

// Типы CSG, с которыми работают BspNode и BooleanResult: вершина, плоскость, полигон (CsgPolygon)
// и перенос вершин между мэшем и списком (MeshVertices).
namespace Builder.Csg
{
    /// <summary>
    /// A mesh vertex as CSG carries it. It is a value, so a polygon flipped or split never changes
    /// the vertices of another polygon.
    /// </summary>
    internal struct Vertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector2 uv;

        public Vertex(Vector3 position, Vector3 normal, Vector2 uv)
        {
            this.position = position;
            this.normal = normal;
            this.uv = uv;
        }

        public static Vertex Lerp(Vertex a, Vertex b, float t)
        {
            return new Vertex(a.position + (b.position - a.position) * t, a.normal + (b.normal - a.normal) * t, a.uv + (b.uv - a.uv) * t);
        }
    }

    /// <summary>
    /// Plane normal·x = w: normal is the unit normal, w the distance. The front side is the one the
    /// normal points to.
    /// </summary>
    internal sealed class Plane
    {
        // Точки ближе этого к плоскости считаются лежащими на ней.
        const float Epsilon = 1e-5f;
        const int Coplanar = 0, Front = 1, Back = 2, Spanning = 3;

        public Vector3 normal;
        public float w;

        // Корректна ли плоскость (ненулевая нормаль).
        public bool IsValid()
        {
            return normal.sqrMagnitude > 0.5f;
        }

        // Развернуть плоскость.
        public void Flip()
        {
            normal = -normal;
            w = -w;
        }

        /// <summary>
        /// Sorts the polygon against this plane: lying in it, into a coplanar list by facing; wholly
        /// in front or behind, into front or back; crossing it, split into a front and a back piece.
        /// </summary>
        public void SplitPolygon(CsgPolygon polygon, List<CsgPolygon> coplanarFront, List<CsgPolygon> coplanarBack, List<CsgPolygon> front, List<CsgPolygon> back)
        {
            List<Vertex> vertices = polygon.vertices;
            int polygonType = 0;
            int[] types = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                float t = Vector3.Dot(normal, vertices[i].position) - w;
                types[i] = t < -Epsilon ? Back : t > Epsilon ? Front : Coplanar;
                polygonType |= types[i];
            }

            switch (polygonType)
            {
                case Coplanar:
                    (Vector3.Dot(normal, polygon.plane.normal) > 0 ? coplanarFront : coplanarBack).Add(polygon);
                    break;
                case Front:
                    front.Add(polygon);
                    break;
                case Back:
                    back.Add(polygon);
                    break;
                default:
                    List<Vertex> f = new List<Vertex>();
                    List<Vertex> b = new List<Vertex>();
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        int j = (i + 1) % vertices.Count;
                        Vertex vi = vertices[i], vj = vertices[j];
                        if (types[i] != Back) f.Add(vi);
                        if (types[i] != Front) b.Add(vi);
                        if ((types[i] | types[j]) == Spanning)
                        {
                            float t = (w - Vector3.Dot(normal, vi.position)) / Vector3.Dot(normal, vj.position - vi.position);
                            Vertex v = Vertex.Lerp(vi, vj, t);
                            f.Add(v);
                            b.Add(v);
                        }
                    }
                    if (f.Count >= 3) front.Add(new CsgPolygon(f, polygon.material));
                    if (b.Count >= 3) back.Add(new CsgPolygon(b, polygon.material));
                    break;
            }
        }
    }

    /// <summary>
    /// A convex planar polygon: its vertices, its plane and its material.
    /// </summary>
    internal sealed class CsgPolygon
    {
        public List<Vertex> vertices;
        public Plane plane;
        public Material material;

        public CsgPolygon(List<Vertex> vertices, Material material)
        {
            this.vertices = vertices;
            this.material = material;
            // Нормаль по Ньюэллу: устойчива, даже если первые три вершины лежат на одной прямой.
            Vector3 n = Vector3.zero;
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector3 a = vertices[i].position, b = vertices[(i + 1) % vertices.Count].position;
                n += new Vector3((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y));
            }
            // Same side as the engine's face normal, Cross(b - a, c - a): out of the solid.
            n = n.normalized;
            plane = new Plane { normal = n, w = vertices.Count > 0 ? Vector3.Dot(n, vertices[0].position) : 0f };
        }

        // Развернуть полигон: обратный порядок вершин, нормали и плоскость.
        public void Flip()
        {
            vertices.Reverse();
            for (int i = 0; i < vertices.Count; i++)
            {
                Vertex v = vertices[i];
                v.normal = -v.normal;
                vertices[i] = v;
            }
            plane.Flip();
        }
    }

    /// <summary>Moves vertices between a Mesh and a list.</summary>
    internal static class MeshVertices
    {
        // Вершины мэша с нормалями и UV, если они заданы.
        public static IEnumerable<Vertex> Read(Mesh mesh)
        {
            Vector3[] positions = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            for (int i = 0; i < positions.Length; i++)
            {
                yield return new Vertex(positions[i], i < normals.Length ? normals[i] : Vector3.zero, i < uvs.Length ? uvs[i] : Vector2.zero);
            }
        }

        // Вершина в мировых координатах.
        public static Vertex ToWorld(Transform transform, Vertex vertex)
        {
            return new Vertex(transform.TransformPoint(vertex.position), transform.TransformDirection(vertex.normal), vertex.uv);
        }

        // Записать вершины в мэш.
        public static void Write(Mesh mesh, List<Vertex> vertices)
        {
            Vector3[] positions = new Vector3[vertices.Count];
            Vector3[] normals = new Vector3[vertices.Count];
            Vector2[] uvs = new Vector2[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                positions[i] = vertices[i].position;
                normals[i] = vertices[i].normal;
                uvs[i] = vertices[i].uv;
            }
            mesh.vertices = positions;
            mesh.normals = normals;
            mesh.uv = uvs;
        }
    }
}
