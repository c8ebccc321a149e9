// Stand-in for the Unity engine (not Unity itself): the arc cosine and the unit 2D directions that
// the procedural mesh kit (MeshSegmentBuilder) uses.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public static float Acos(float f) { return (float)Math.Acos(f); }
    }

    public partial struct Vector2
    {
        public static Vector2 right { get { return new Vector2(1, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 down { get { return new Vector2(0, -1); } }
    }
}
