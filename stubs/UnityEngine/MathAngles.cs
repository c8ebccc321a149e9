// Stand-in for the Unity engine (not Unity itself): Mathf.Ceil, Mathf.DeltaAngle (the shortest
// signed difference of two angles in degrees), Shader.PropertyToID (one id per name).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public static float Ceil(float f) { return (float)System.Math.Ceiling(f); }
        public static float DeltaAngle(float current, float target)
        {
            float d = (target - current) % 360f;
            if (d < 0f) d += 360f;
            return d > 180f ? d - 360f : d;
        }
    }

    public partial class Shader
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id)) propertyIds[name] = id = propertyIds.Count + 1;
            return id;
        }
    }
}
