// Stand-in for the Unity engine (not Unity itself): compute shaders and their buffers. A GPU is a
// device, so Dispatch runs no kernel; it only counts the dispatches. Kernels are found by name,
// parameters and buffers are kept by name, and a ComputeBuffer holds the data last set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public int dispatchCount;

        public int FindKernel(string name)
        {
            int k = kernels.IndexOf(name);
            if (k < 0) { kernels.Add(name); k = kernels.Count - 1; }
            return k;
        }
        public void SetInt(string name, int val) { values[name] = val; }
        public void SetFloat(string name, float val) { values[name] = val; }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { values[kernels[kernelIndex] + "." + name] = buffer; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { dispatchCount++; }
    }

    public partial class ComputeBuffer : IDisposable
    {
        readonly Array data;
        public int count { get { return data.Length; } }
        public int stride { get; private set; }

        public ComputeBuffer(int count, int stride) { data = new byte[(long)count * stride]; this.stride = stride; }

        public void SetData(Array source) { Buffer.BlockCopy(source, 0, data, 0, Math.Min(Buffer.ByteLength(source), data.Length)); }
        public void GetData(Array target) { Buffer.BlockCopy(data, 0, target, 0, Math.Min(Buffer.ByteLength(target), data.Length)); }
        public void Dispose() { }
    }
}
