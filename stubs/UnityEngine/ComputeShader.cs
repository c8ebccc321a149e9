// Stand-in for the Unity engine (not Unity itself): compute shaders, compute buffers and render
// textures. A GPU is a device: ComputeShader.Dispatch runs no kernel; it only counts the dispatches.
// Kernels are found by name, parameters and buffers are kept by name, and a buffer is plain memory, so
// GetData hands back what SetData put there (zeros where nothing was set); a render texture holds the
// pixels GL.Clear set.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ComputeBufferType { Default = 0, Structured = 16, IndirectArguments = 256 }

    public partial class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public int dispatchCount;

        /// <summary>The kernel's index, numbered in the order the names are first asked for.</summary>
        public int FindKernel(string name)
        {
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { values[kernelIndex + "." + name] = buffer; }
        public void SetInt(string name, int value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetVector(string name, Vector3 value) { values[name] = value; }
        public void SetTexture(int kernelIndex, string name, Texture texture) { values[kernelIndex + "." + name] = texture; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { dispatchCount++; }
    }

    public partial class ComputeBuffer : IDisposable
    {
        internal readonly byte[] bytes;
        public int count { get; private set; }
        public int stride { get; private set; }

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            bytes = new byte[(long)count * stride]; this.count = count; this.stride = stride;
        }

        public void SetData(Array data) { Copy(data, true); }
        public void SetData<T>(List<T> list) where T : struct { Copy(list.ToArray(), true); }
        public void GetData(Array data) { Copy(data, false); }
        public void Release() { }
        public void Dispose() { }

        // As many bytes as both the buffer and the array hold, element by element in memory order.
        void Copy(Array array, bool intoBuffer)
        {
            var pin = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                int length = Math.Min(bytes.Length, array.Length * Marshal.SizeOf(array.GetType().GetElementType()));
                if (intoBuffer) Marshal.Copy(pin.AddrOfPinnedObject(), bytes, 0, length);
                else Marshal.Copy(bytes, 0, pin.AddrOfPinnedObject(), length);
            }
            finally { pin.Free(); }
        }
    }

    public enum RenderTextureFormat { ARGB32 }

    public partial class RenderTexture : Texture
    {
        internal Color[] pixels;
        public bool enableRandomWrite;
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public bool Create() { return true; }
        public void Release() { }
    }

    public static partial class GL
    {
        /// <summary>Fills the active render texture with the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null)
                for (int i = 0; i < RenderTexture.active.pixels.Length; i++) RenderTexture.active.pixels[i] = backgroundColor;
        }
    }
}
