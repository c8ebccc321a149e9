// Stand-in for Unity's ProBuilder package (not ProBuilder itself): a ProBuilderMesh component and
// AppendElements.CreateShapeFromPolygon, which turns an outline into a closed solid: the outline is
// triangulated (ear clipping), copied `extrude` along its normal (the normal taken upward), and
// joined by side faces. All faces point out of the solid, or into it when flipNormals is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.ProBuilder
{
    public partial class ProBuilderMesh : MonoBehaviour
    {
        // The engine package requires these two beside it.
        internal void Require()
        {
            if (GetComponent<MeshFilter>() == null) gameObject.AddComponent<MeshFilter>();
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
        void Awake() { Require(); }
    }
}

namespace UnityEngine.ProBuilder.MeshOperations
{
    public static partial class AppendElements
    {
        public static void CreateShapeFromPolygon(ProBuilderMesh mesh, IList<Vector3> points, float extrude, bool flipNormals)
        {
            mesh.Require();
            var v = new List<Vector3>(); var t = new List<int>();
            var p = points.ToList();
            int n = p.Count;
            if (n >= 3)
            {
                // Newell's normal of the outline, turned to point up.
                var normal = Vector3.zero;
                for (int i = 0; i < n; i++) { Vector3 a = p[i], b = p[(i + 1) % n]; normal += new Vector3((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y)); }
                normal = normal.normalized;
                bool clockwise = normal.y < 0 || (normal.y == 0 && normal.x + normal.z < 0);
                if (clockwise) normal = -normal;
                var offset = normal * extrude;
                // Faces away from the solid: the cap on the side the extrusion goes to looks that way.
                var capOut = extrude >= 0 ? normal : -normal;
                foreach (var tri in Triangulate(p, normal))
                {
                    AddFace(v, t, new[] { p[tri[0]], p[tri[1]], p[tri[2]] }, -capOut, flipNormals);
                    AddFace(v, t, new[] { p[tri[0]] + offset, p[tri[1]] + offset, p[tri[2]] + offset }, capOut, flipNormals);
                }
                if (extrude != 0f)
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 a = p[i], b = p[(i + 1) % n];
                        // Counter-clockwise about the normal, an edge's outer side is edge x normal.
                        var side = Vector3.Cross(b - a, normal) * (clockwise ? -1f : 1f);
                        AddFace(v, t, new[] { a, b, b + offset, a + offset }, side, flipNormals);
                    }
            }
            var filter = mesh.GetComponent<MeshFilter>();
            filter.sharedMesh = Mesh.Build(v, t);
        }

        // A convex face (triangle or quad) with its own vertices, wound to look along `facing`.
        static void AddFace(List<Vector3> v, List<int> t, Vector3[] face, Vector3 facing, bool flip)
        {
            int start = v.Count;
            v.AddRange(face);
            var order = Enumerable.Range(0, face.Length).ToList();
            if ((Vector3.Dot(Vector3.Cross(face[1] - face[0], face[2] - face[0]), facing) < 0) != flip) order.Reverse();
            for (int i = 1; i + 1 < order.Count; i++) t.AddRange(new[] { start + order[0], start + order[i], start + order[i + 1] });
        }

        /// <summary>Ear clipping of the outline seen along its normal; gives index triples.</summary>
        static List<int[]> Triangulate(List<Vector3> p, Vector3 normal)
        {
            var u = Vector3.Cross(normal, Math.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
            var w = Vector3.Cross(normal, u);
            var q = p.Select(x => new Vector2(Vector3.Dot(x, u), Vector3.Dot(x, w))).ToList();
            float area = 0f;
            for (int i = 0; i < q.Count; i++) { var a = q[i]; var b = q[(i + 1) % q.Count]; area += a.x * b.y - b.x * a.y; }
            var left = Enumerable.Range(0, p.Count).ToList();
            if (area < 0) left.Reverse();
            Func<Vector2, Vector2, Vector2, float> cross = (a, b, c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
            var result = new List<int[]>();
            while (left.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < left.Count && ear < 0; i++)
                {
                    int ia = left[(i + left.Count - 1) % left.Count], ib = left[i], ic = left[(i + 1) % left.Count];
                    if (cross(q[ia], q[ib], q[ic]) <= 0) continue;
                    bool empty = left.All(j => j == ia || j == ib || j == ic || cross(q[ia], q[ib], q[j]) < 0 || cross(q[ib], q[ic], q[j]) < 0 || cross(q[ic], q[ia], q[j]) < 0);
                    if (empty) ear = i;
                }
                // A self-touching outline has no clean ear left: cut the first corner anyway.
                if (ear < 0) ear = 0;
                result.Add(new[] { left[(ear + left.Count - 1) % left.Count], left[ear], left[(ear + 1) % left.Count] });
                left.RemoveAt(ear);
            }
            result.Add(left.ToArray());
            return result;
        }
    }
}
