// Stand-in for the Unity engine (not Unity itself): layer masks and the project's layer names. The engine's built-in layers are named here; the project's own come
// from its settings file ProjectSettings/Layers.txt next to the program ("index name" a line, '#'
// starts a comment). The raycasts that filter by layer are in Colliders.cs.
using System;
using System.IO;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        int mask;
        static string[] names;

        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { mask = value }; }

        static string[] Names
        {
            get
            {
                if (names != null) return names;
                var table = new string[32];
                table[0] = "Default"; table[1] = "TransparentFX"; table[2] = "Ignore Raycast"; table[4] = "Water"; table[5] = "UI";
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectSettings", "Layers.txt");
                if (File.Exists(file))
                    foreach (var raw in File.ReadAllLines(file))
                    {
                        var line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        var parts = line.Split(new[] { ' ' }, 2);
                        table[int.Parse(parts[0])] = parts[1].Trim();
                    }
                return names = table;
            }
        }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName); }
        public static string LayerToName(int layer) { return layer < 0 || layer > 31 ? "" : Names[layer] ?? ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int layer = NameToLayer(n); if (layer >= 0) m |= 1 << layer; }
            return m;
        }
    }
}
