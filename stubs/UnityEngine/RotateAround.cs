// Stand-in for the Unity engine (not Unity itself): Transform.RotateAround, turning an object about an
// axis through a world point (its position swings round the point, its rotation turns with it).
namespace UnityEngine
{
    public partial class Transform
    {
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }
}
