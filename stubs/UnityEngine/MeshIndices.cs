// Stand-in for the Unity engine (not Unity itself): Mesh.SetIndices with the bounds flag; the bounds
// are recalculated in either case.
namespace UnityEngine
{
    public partial class Mesh
    {
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { SetIndices(indices, topology, submesh); }
    }
}
