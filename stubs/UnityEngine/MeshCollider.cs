// Stand-in for the Unity engine (not Unity itself): the texture coordinate of a raycast hit (set by
// MeshCollider.Raycast in Colliders.cs from the mesh's uv).
using System;

namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector2 textureCoord;
    }
}
