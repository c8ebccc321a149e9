// Stand-in for the Unity engine (not Unity itself): instanced drawing. Nothing is drawn; the stand-in
// only counts the instances handed to the draw calls of the current frame, as a frame's statistics
// show them. Materials take no shader properties.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}

namespace UnityEngine
{
    public partial class MaterialPropertyBlock { }

    public static partial class Graphics
    {
        static int frame = -1, instances;

        /// <summary>Instances handed to the draw calls of the current frame.</summary>
        public static int instancesDrawn { get { return frame == Time.frameCount ? instances : 0; } }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) { Count(matrices.Count); }

        /// <summary>The instance count is the second of the arguments at argsOffset (in bytes) in bufferWithArgs.</summary>
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, LightProbeUsage lightProbeUsage)
        {
            var args = new uint[bufferWithArgs.bytes.Length / sizeof(uint)];
            bufferWithArgs.GetData(args);
            Count((int)args[argsOffset / sizeof(uint) + 1]);
        }

        static void Count(int n)
        {
            if (frame != Time.frameCount) { frame = Time.frameCount; instances = 0; }
            instances += n;
        }
    }

    public partial class Material
    {
        public void SetFloat(string name, float value) { }
        public void SetBuffer(string name, ComputeBuffer value) { }
    }
}
