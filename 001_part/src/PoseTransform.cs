/*
 * Holds a position, rotation and scale and combines them on demand into one matrix that applies
 * scale first, then rotation, then translation.
 */
using UnityEngine;

public class PoseTransform
{
    public Vector3 position;
    public Vector3 scale;
    public Quaternion rotation;
    public Matrix4x4 Matrix
    {
        get { return Matrix4x4.TRS(position, rotation, scale); }
    }
    public PoseTransform(Vector3 _positionVector, Vector3 _scailingVector, Quaternion _eulerAngleVector)
    {
        this.position = _positionVector;
        this.scale = _scailingVector;
        this.rotation = _eulerAngleVector;
    }
}
