// Stand-in for the Unity engine (not Unity itself): Mathf.Log with a base, and Transform.Rotate by
// Euler angles in the object's own frame or in world space.
namespace UnityEngine
{
    public static partial class Mathf
    {
        public static float Log(float f, float p) { return (float)System.Math.Log(f, p); }
    }

    public partial class Transform
    {
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            var turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }
    }
}
