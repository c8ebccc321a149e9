// Stand-in for the Unity engine (not Unity itself): Resources.UnloadUnusedAssets, which has nothing
// to unload here, and Quaternion.FromToRotation.
using System;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }

    public static partial class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public partial struct Quaternion
    {
        /// <summary>The shortest rotation that turns the direction from onto the direction to.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            var a = fromDirection.normalized; var b = toDirection.normalized;
            if (a == Vector3.zero || b == Vector3.zero) return identity;
            float d = Mathf.Clamp(Vector3.Dot(a, b), -1f, 1f);
            var axis = Vector3.Cross(a, b);
            if (axis.sqrMagnitude < 1e-12f)
            {
                if (d > 0f) return identity;
                axis = Vector3.Cross(a, Math.Abs(a.x) < 0.9f ? Vector3.right : Vector3.up);
            }
            return AngleAxis((float)Math.Acos(d) * Mathf.Rad2Deg, axis);
        }
    }
}
