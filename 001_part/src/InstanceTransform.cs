/*
 * Holds one instance's position, scale and rotation, and builds a translate-rotate-scale matrix
 * from them each time Matrix is read.
 */
using UnityEngine;

public class InstanceTransform
{
    public Vector3 Position;
    public Vector3 Scale;
    public Quaternion Rotation;

    public Matrix4x4 Matrix { get { return Matrix4x4.TRS(Position, Rotation, Scale); } }

    public InstanceTransform(Vector3 position, Vector3 scale, Quaternion rotation)
    {
        Position = position;
        Scale = scale;
        Rotation = rotation;
    }

}
