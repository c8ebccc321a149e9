using UnityEngine;

/// <summary>
/// One piece of a shattered object: its centre and the impulse it is pushed with. Two Vector3
/// values, 24 bytes, the stride of ShatterableRenderer's compute buffer.
/// </summary>
public struct CubeData
{
    public Vector3 position;
    public Vector3 impulse;
}
