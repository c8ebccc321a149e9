// Stand-in for the Unity engine (not Unity itself): finding objects in the scene, the project's
// Resources folders (files under Resources/<path>/ next to the program
// are loaded as blank assets named after the files) and the viewport conversions of the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(); }
    }

    public partial class GameObject
    {
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.Scene.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone = true;
    }

    public static partial class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f =>
            {
                var asset = (T)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(f);
                return asset;
            }).ToArray();
        }
    }

    public partial class Material
    {
        Material() : this((Shader)null) { }
    }

    public partial class Camera
    {
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }
        /// <summary>The world point at the screen point, position.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z);
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * hh * aspect, (position.y / Screen.height * 2f - 1f) * hh, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
