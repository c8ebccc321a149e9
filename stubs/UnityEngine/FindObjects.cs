// Stand-in for the Unity engine (not Unity itself): finding the scene's objects and components by type.
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public partial class Object
    {
        /// <summary>The scene's game objects, or its components of type T, in scene order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var objects = EngineLoop.Scene.Where(g => !g.destroyed && (findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy));
            if (typeof(T) == typeof(GameObject)) return objects.Cast<T>().ToArray();
            return objects.SelectMany(g => g.GetComponents<T>()).Where(c => !(c is Behaviour b) || b.enabled || findObjectsInactive == FindObjectsInactive.Include).ToArray();
        }
    }
}
