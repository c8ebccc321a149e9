// Stand-in for the Unity engine (not Unity itself): mesh normals, the list forms of the mesh setters,
// the index ranges of a one-submesh mesh, normals recalculated from the triangles, and
// Resources.UnloadUnusedAssets (the stand-in keeps no assets to unload).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Mesh
    {
        public Vector3[] normals = new Vector3[0];

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh) { triangles = inTriangles.ToArray(); }

        public uint GetIndexCount(int submesh) { return (uint)triangles.Length; }
        public uint GetIndexStart(int submesh) { return 0; }
        public uint GetBaseVertex(int submesh) { return 0; }

        /// <summary>Each vertex gets the normalised sum of its triangles' area-weighted normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sums[a] += n; sums[b] += n; sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normals = sums;
        }
    }

    public partial class AsyncOperation : YieldInstruction { }

    public static partial class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
