// Stand-in for the Unity engine (not Unity itself): the project's layer names (its Tags and Layers
// settings), LayerMask.GetMask/NameToLayer/LayerToName on them, and raycasts from a point along a
// direction filtered by a layer mask.
using System;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        /// <summary>The names of the 32 layers. The engine's own are set; a run or a test names the
        /// project's layers, as its settings do.</summary>
        public static string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(layerNames, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < layerNames.Length ? layerNames[layer] : ""; }

        /// <summary>The mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int layer = NameToLayer(n); if (layer >= 0) mask |= 1 << layer; }
            return mask;
        }
    }

    public static partial class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
    }
}
