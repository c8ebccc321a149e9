// Stand-in for the Unity engine (not Unity itself): a collider's own raycast, the static flag held as a
// value and the integer vector.
using System;

namespace UnityEngine
{
    public partial class GameObject
    {
        public bool isStatic;
    }

    public partial class Collider
    {
        /// <summary>A ray against this collider only.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, maxDistance, out hitInfo); }
    }

    public partial struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }
}
