// Stand-in for the Unity engine (not Unity itself): planes, screen rectangles, rotations between
// directions, and bounds tests, as the drawing tools use them.
using System;

namespace UnityEngine
{
    public partial struct Plane
    {
        Vector3 n;
        float d;
        public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; d = -Vector3.Dot(n, inPoint); }
        public Plane(Vector3 inNormal, float distance) { n = inNormal.normalized; d = distance; }
        public Vector3 normal { get { return n; } }
        public float distance { get { return d; } }

        /// <summary>True when the ray meets the plane ahead of its origin; enter is the distance.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, n), toPlane = -Vector3.Dot(ray.origin, n) - d;
            if (Math.Abs(along) < 1e-6f) { enter = 0f; return false; }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public partial struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    }

    public partial struct Quaternion
    {
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            var a = fromDirection.normalized; var b = toDirection.normalized;
            if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f) return identity;
            float dot = Vector3.Dot(a, b);
            if (dot < -0.999999f)
            {
                var axis = Vector3.Cross(Vector3.right, a);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
                return AngleAxis(180f, axis);
            }
            var c = Vector3.Cross(a, b);
            var q = new Quaternion(c.x, c.y, c.z, 1f + dot);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public partial struct Vector3
    {
        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < 1e-15f) return 0f;
            return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f)) * Mathf.Rad2Deg;
        }
        public static Vector3 Project(Vector3 vector, Vector3 onNormal)
        {
            float sqr = onNormal.sqrMagnitude;
            return sqr < Mathf.Epsilon ? zero : onNormal * (Dot(vector, onNormal) / sqr);
        }
    }

    public partial struct Color
    {
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
    }

    public partial struct Bounds
    {
        public bool Intersects(Bounds b)
        {
            return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        }
    }

    public partial class Transform
    {
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parent) if (t == parent) return true;
            return false;
        }
    }
}
