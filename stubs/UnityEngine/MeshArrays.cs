// Stand-in for the Unity engine (not Unity itself): the array forms of the mesh setters, CombineMeshes
// with its default flags (one sub-mesh, matrices applied) and LineRenderer.GetPositions.
using System;

namespace UnityEngine
{
    public partial class Mesh
    {
        public void SetVertices(Vector3[] inVertices) { vertices = (Vector3[])inVertices.Clone(); RecalculateBounds(); }
        public void SetNormals(Vector3[] inNormals) { normals = (Vector3[])inNormals.Clone(); }
        public void SetColors(Color[] inColors) { colors = (Color[])inColors.Clone(); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(new System.Collections.Generic.List<int>(indices), topology, submesh); }
        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
    }

    public partial class LineRenderer
    {
        /// <summary>Copies as many points as the array holds; returns the line's point count.</summary>
        public int GetPositions(Vector3[] positions)
        {
            for (int i = 0; i < Math.Min(positions.Length, positionCount); i++) positions[i] = GetPosition(i);
            return positionCount;
        }
    }
}
