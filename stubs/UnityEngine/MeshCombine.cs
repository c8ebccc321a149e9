// Stand-in for the Unity engine (not Unity itself): mesh vertex count, colours and index format, and
// Mesh.CombineMeshes, which joins meshes into one (moved by their matrices when asked) with their
// vertex colours.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public partial class Mesh
    {
        public Color[] colors = new Color[0];
        public Rendering.IndexFormat indexFormat;
        public int vertexCount { get { return vertices.Length; } }

        /// <summary>Appends each mesh's vertices and triangles as one triangle list; entries with no mesh are skipped.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var cols = new List<Color>();
            bool coloured = false;
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = verts.Count;
                foreach (var v in ci.mesh.vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                foreach (var t in ci.mesh.triangles) tris.Add(t + offset);
                // Vertex colours come along; a mesh without them gets white.
                bool has = ci.mesh.colors.Length == ci.mesh.vertices.Length;
                coloured |= ci.mesh.colors.Length > 0;
                for (int i = 0; i < ci.mesh.vertices.Length; i++) cols.Add(has ? ci.mesh.colors[i] : Color.white);
            }
            vertices = verts.ToArray();
            triangles = tris.ToArray();
            colors = coloured ? cols.ToArray() : new Color[0];
            RecalculateBounds();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
