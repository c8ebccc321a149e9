// Stand-in for the Unity engine (not Unity itself): Shader.Find, Material.HasProperty and Color32.
// It has no shaders: every shader name is found, and every material answers that it has the property.
namespace UnityEngine
{
    public partial class Shader
    {
    }

    public partial class Material
    {
        public bool HasProperty(string name) { return true; }
    }

    public partial struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color32(Color c)
        {
            return new Color32(Channel(c.r), Channel(c.g), Channel(c.b), Channel(c.a));
        }
        static byte Channel(float v) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }
    }
}
