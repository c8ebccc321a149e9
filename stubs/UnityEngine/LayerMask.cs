// Stand-in for the Unity engine (not Unity itself): layer masks and the raycasts that filter by them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int bits) { return new LayerMask { value = bits }; }
    }

    public static partial class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Every enabled collider on the mask's layers that the ray meets within maxDistance.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in EngineLoop.Scene.Where(g => !g.destroyed && g.activeInHierarchy && ((1 << g.layer) & layerMask) != 0).SelectMany(g => g.GetComponents<Collider>()).ToList())
            {
                RaycastHit h;
                if (c.enabled && c.Raycast(ray, maxDistance, out h)) hits.Add(h);
            }
            return hits.ToArray();
        }
    }
}
