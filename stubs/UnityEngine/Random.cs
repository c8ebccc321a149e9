// Stand-in for the Unity engine (not Unity itself): UnityEngine.Random, a seeded pseudo-random source.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random source = new System.Random(1);

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }

        /// <summary>An int in [min, max), or min when the range is empty.</summary>
        public static int Range(int min, int max) { return max <= min ? min : source.Next(min, max); }
    }
}
