// Stand-in for the Unity engine (not Unity itself): Resources.Load from the project's Resources folder
// beside the program (Resources/<path>.<extension>), and the RectTransform of a UI graphic. A prefab
// (extension .prefab) is a plain text outline, one object a line: its name and its components' type
// names, children indented two spaces under their parent, `#` starting a comment. A loaded prefab is an
// asset: it is not in the scene, and loading the same path again gives the same object. Any other file
// is a blank asset named after it; a missing one gives null, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!loaded.TryGetValue(path, out asset) || asset == null)
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
                if (file == null) return null;
                if (Path.GetExtension(file) == ".prefab") asset = Prefab(File.ReadAllLines(file));
                else
                {
                    asset = (Object)Activator.CreateInstance(typeof(T), true);
                    asset.name = Path.GetFileNameWithoutExtension(file);
                }
                loaded[path] = asset;
            }
            var go = asset as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : asset as T;
        }

        static GameObject Prefab(string[] lines)
        {
            int before = EngineLoop.Scene.Count;
            var open = new List<GameObject>();
            foreach (var line in lines.Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var go = new GameObject(words[0]);
                foreach (var typeName in words.Skip(1))
                    go.AddComponent(typeof(Object).Assembly.GetTypes().First(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)));
                if (depth > 0) go.transform.SetParent(open[depth - 1].transform, false);
                open.RemoveRange(depth, open.Count - depth);
                open.Add(go);
            }
            // Assets are kept out of the scene: no search finds them and the player loop skips them.
            EngineLoop.Scene.RemoveRange(before, EngineLoop.Scene.Count - before);
            return open.Count > 0 ? open[0] : null;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic
    {
        public RectTransform rectTransform { get { return transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform)); } }
    }
}
