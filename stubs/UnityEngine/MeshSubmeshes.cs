// Stand-in for the Unity engine (not Unity itself): texture coordinates from a list, the triangles of
// one sub-mesh, Mathf.Floor and the array forms of Mathf.Min/Max, and log lines with a context object.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Mesh
    {
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds)
        {
            SetIndices(inTriangles, MeshTopology.Triangles, submesh);
        }
    }

    public static partial class Mathf
    {
        public static float Floor(float f) { return (float)System.Math.Floor(f); }
        public static float Min(params float[] values) { return values.Min(); }
        public static float Max(params float[] values) { return values.Max(); }
    }

    public static partial class Debug
    {
        public static void Log(object message, Object context) { Log(message); }
        public static void LogError(object message, Object context) { LogError(message); }
    }
}
