// Stand-in for the Unity engine (not Unity itself): an object's hide flags, the scene a GameObject
// belongs to (every live object is in the loaded scene) and FindObjectsOfType<T>(includeInactive).
using System.Linq;

namespace UnityEngine
{
    [System.Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        public HideFlags hideFlags;

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsByType<T>(includeInactive ? FindObjectsInactive.Include : FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        }
    }

    public partial class GameObject
    {
        public SceneManagement.Scene scene { get { return destroyed ? default(SceneManagement.Scene) : SceneManagement.SceneManager.GetActiveScene().Loaded(); } }
    }

}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        bool loaded;
        internal Scene Loaded() { var s = this; s.loaded = true; return s; }
        public bool IsValid() { return loaded; }
    }
}
