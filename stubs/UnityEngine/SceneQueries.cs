// Stand-in for the Unity engine (not Unity itself): finding objects in the scene, copying objects
// (Instantiate), the project's Resources folders (files under Resources/<path>/ next to the program
// are loaded as blank assets named after the files) and the viewport conversions of the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public partial class Object
    {
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var objects = EngineLoop.Scene.Where(g => !g.destroyed && (findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy)).ToList();
            if (typeof(T) == typeof(GameObject)) return objects.Cast<T>().ToArray();
            return objects.SelectMany(g => g.components).OfType<T>().Where(c => !c.destroyed).ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(); }

        /// <summary>A copy of the object with its children and components, at the original's place, awake.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var copy = Copy(source, null);
            copy.name = source.name + "(Clone)";
            if (source.activeSelf) copy.SetActive(true);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActive(false);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var target = copy.AddComponent(c.GetType());
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.Name == "awoken" || f.Name == "started") continue;
                        var value = f.GetValue(c);
                        if (value is Array a) value = a.Clone();
                        else if (value is IList && value.GetType().IsGenericType) value = Activator.CreateInstance(value.GetType(), value);
                        f.SetValue(target, value);
                    }
            }
            foreach (Transform child in source.transform)
            {
                var c = Copy(child.gameObject, copy.transform);
                if (child.gameObject.activeSelf) c.SetActive(true);
            }
            return copy;
        }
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
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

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
