// Stand-in for the Unity engine (not Unity itself): textures as pixel arrays in memory, and a
// material's main texture. Nothing is uploaded or drawn.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public int width, height;
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>The pixel at (x, y), y counted from the bottom row; outside coordinates clamp to the edge.</summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color; }
    }

    public partial class Material
    {
        public Texture mainTexture;
    }
}
