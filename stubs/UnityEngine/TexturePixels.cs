// Stand-in for the Unity engine (not Unity itself): texture formats and filters held as values, all
// pixels of a Texture2D set at once, reading the active render texture's pixels back, and the
// material's texture scale. Nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public partial class Texture
    {
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Sets every pixel, row by row from the bottom; the array must hold width * height colours.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels needs " + pixels.Length + " colours");
            colors.CopyTo(pixels, 0);
        }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void Apply() { }

        /// <summary>Copies the rectangle of the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < rt.width && sy < rt.height) SetPixel(destX + x, destY + y, rt.pixels[sy * rt.width + sx]);
                }
        }
    }

    public partial class Material
    {
        public Vector2 mainTextureScale = Vector2.one;
    }
}
