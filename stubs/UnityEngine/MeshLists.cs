// Stand-in for the Unity engine (not Unity itself): the list forms of the mesh setters, the index
// ranges of a one-submesh mesh, and Resources.UnloadUnusedAssets (the stand-in keeps no assets to
// unload).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Mesh
    {
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh) { triangles = inTriangles.ToArray(); }

        public uint GetIndexCount(int submesh) { return (uint)triangles.Length; }
        public uint GetIndexStart(int submesh) { return 0; }
        public uint GetBaseVertex(int submesh) { return 0; }
    }

    public static partial class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
