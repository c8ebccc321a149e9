// Stand-in for the Unity engine (not Unity itself): a material's shader, its colour properties by
// name, keywords and tags, and per-renderer property blocks. The stand-in material has one colour:
// _Color and _BaseColor both name it. Keywords and tags change nothing, as nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material
    {
        public Shader shader;
        public Color GetColor(string name) { return color; }
        public void SetColor(string name, Color value) { color = value; }
        public void SetOverrideTag(string tag, string value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    /// <summary>Colours by property name that a renderer draws with over its materials' own.</summary>
    public partial class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : default(Color); }
        internal void CopyTo(MaterialPropertyBlock other) { other.colors.Clear(); foreach (var kv in colors) other.colors[kv.Key] = kv.Value; }
    }

    public partial class Renderer
    {
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public void GetPropertyBlock(MaterialPropertyBlock properties) { block.CopyTo(properties); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyTo(block); }
    }
}
