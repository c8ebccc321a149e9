// Stand-in for the Unity.Mathematics package (not that package itself): the float2 and int2 vectors
// and the math functions the program calls.
using System;

namespace Unity.Mathematics
{
    public partial struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
    }

    public partial struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
    }

    public static partial class math
    {
        /// <summary>Per component: x + s * (y - x).</summary>
        public static float2 lerp(float2 x, float2 y, float2 s) { return new float2(x.x + s.x * (y.x - x.x), x.y + s.y * (y.y - x.y)); }
        public static float distance(float2 x, float2 y) { float dx = y.x - x.x, dy = y.y - x.y; return (float)Math.Sqrt(dx * dx + dy * dy); }
        /// <summary>Rounds half away from zero, as the package's round does.</summary>
        public static double round(double x) { return Math.Round(x, MidpointRounding.AwayFromZero); }
    }
}
