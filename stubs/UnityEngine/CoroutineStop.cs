// Stand-in for the Unity engine (not Unity itself): StopCoroutine by the enumerator a coroutine was
// started with (a fresh enumerator matches no running coroutine, as in the engine), Mathf.Exp and
// the untyped Resources.LoadAll.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineLoop.Running(this).Where(c => c.StartedWith(routine)).ToList()) StopCoroutine(c);
        }
    }

    public sealed partial class Coroutine
    {
        internal bool StartedWith(IEnumerator routine) { return stack.Count > 0 && ReferenceEquals(stack.Last(), routine); }
    }

    public static partial class EngineLoop
    {
        internal static Coroutine[] Running(MonoBehaviour owner) { return coroutines.Where(c => c.owner == owner && !c.done).ToArray(); }
    }

    public static partial class Mathf
    {
        public static float Exp(float power) { return (float)Math.Exp(power); }
    }

    public static partial class Resources
    {
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return (Object[])typeof(Resources).GetMethod("LoadAll", new[] { typeof(string) }).MakeGenericMethod(systemTypeInstance).Invoke(null, new object[] { path });
        }
    }
}
