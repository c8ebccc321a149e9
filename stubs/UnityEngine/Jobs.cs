// Stand-in for the Unity.Collections and Unity.Jobs packages (not those packages themselves): a
// NativeArray is a plain managed array, and a parallel-for job runs on the CPU threads when it is
// scheduled; Complete returns at once.
using System;
using System.Threading.Tasks;
using Unity.Collections;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field)] public class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class WriteOnlyAttribute : Attribute { }

    public partial struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
        public int Length { get { return items.Length; } }
        public T this[int index] { get { return items[index]; } set { items[index] = value; } }
        public void CopyTo(T[] array) { Array.Copy(items, array, items.Length); }
        public void Dispose() { items = null; }
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public partial struct JobHandle
    {
        public void Complete() { }
    }

    public static partial class IJobParallelForExtensions
    {
        /// <summary>Runs Execute for every index in [0, arrayLength) before it returns.</summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            Parallel.For(0, arrayLength, i => jobData.Execute(i));
            return new JobHandle();
        }
    }
}
