// Stand-in for the Unity engine (not Unity itself): compute shaders, compute buffers and render
// textures. A GPU is a device: Dispatch runs no kernel. A buffer holds the bytes SetData put in it
// (zeros otherwise) and GetData reads them back; a render texture holds the pixels GL.Clear set.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public partial class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();

        /// <summary>The index of a kernel by name; each new name gets the next index.</summary>
        public int FindKernel(string name)
        {
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void SetInt(string name, int value) { }
        public void SetFloat(string name, float value) { }
        /// <summary>No kernel runs here: the buffers keep what they held.</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public partial class ComputeBuffer : IDisposable
    {
        readonly byte[] data;
        public int count { get; private set; }
        public int stride { get; private set; }

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public void SetData(Array array) { Copy(array, true); }
        public void SetData<T>(List<T> list) where T : struct { Copy(list.ToArray(), true); }
        public void GetData(Array array) { Copy(array, false); }
        public void Release() { }
        public void Dispose() { }

        void Copy(Array array, bool toBuffer)
        {
            int bytes = Math.Min(data.Length, array.Length * Marshal.SizeOf(array.GetType().GetElementType()));
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                if (toBuffer) Marshal.Copy(handle.AddrOfPinnedObject(), data, 0, bytes);
                else Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), bytes);
            }
            finally { handle.Free(); }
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
