// Stand-in for the Unity engine (not Unity itself): Random.value, Random.insideUnitSphere, Color.gray
// and Color.Lerp, and Time.timeSinceLevelLoad (the stand-in loads no levels: it is the play time).
namespace UnityEngine
{
    public static partial class Random
    {
        /// <summary>A float in [0, 1].</summary>
        public static float value { get { return Range(0f, 1f); } }

        /// <summary>A point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }

    public partial struct Color
    {
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static partial class Time
    {
        public static float timeSinceLevelLoad { get { return time; } }
    }
}
