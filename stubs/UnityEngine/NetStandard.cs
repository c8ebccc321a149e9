// Stand-in for the Unity engine (not Unity itself): members of the .NET Standard 2.1 profile that
// Unity's scripting runtime has and .NET Framework 4.8 lacks: float.IsFinite, Dictionary.TryAdd and
// the System.Index that `parts[^1]` needs.
using System.Collections.Generic;

namespace System
{
    public readonly struct Index
    {
        readonly int value;
        public Index(int value, bool fromEnd = false) { this.value = fromEnd ? ~value : value; }
        public int Value { get { return value < 0 ? ~value : value; } }
        public bool IsFromEnd { get { return value < 0; } }
        public int GetOffset(int length) { return IsFromEnd ? length - Value : Value; }
    }

}

namespace UnityEngine
{
    public static class SingleExtensions
    {
        extension(float)
        {
            public static bool IsFinite(float f) { return !float.IsNaN(f) && !float.IsInfinity(f); }
        }
    }
}

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key)) return false;
            dictionary.Add(key, value);
            return true;
        }
    }
}
