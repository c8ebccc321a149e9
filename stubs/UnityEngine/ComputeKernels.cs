// Stand-in for the Unity engine (not Unity itself): a compute kernel's thread-group size. The
// kernels' sources are not in the project, so every kernel reports 64 x 1 x 1 threads; Dispatch
// still runs nothing (a GPU is a device).
namespace UnityEngine
{
    public partial class ComputeShader
    {
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z) { x = 64; y = 1; z = 1; }
    }
}
