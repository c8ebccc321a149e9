// Stand-in for the Unity engine (not Unity itself): finding the scene's objects by type
// (Object.FindObjectsByType, Object.FindObjectsOfType) and children's components with or without the
// inactive ones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public partial class Object
    {
        /// <summary>Objects of type T in the scene, in creation order (the stand-in's instance-ID order).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return SceneObjects(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>().ToArray();
        }

        /// <summary>Active objects of the given type.</summary>
        public static Object[] FindObjectsOfType(Type type) { return SceneObjects(type, false).ToArray(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return SceneObjects(typeof(T), false).Cast<T>().ToArray(); }

        static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (var go in EngineLoop.Scene.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)))
            {
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    public partial class GameObject
    {
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            var list = new List<T>(GetComponents<T>());
            foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }
    }

    public partial class Component
    {
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
    }
}
