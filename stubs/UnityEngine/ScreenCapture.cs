// Stand-in for the Unity engine (not Unity itself): ScreenCapture.CaptureScreenshot writes a PNG file
// of the screen's size (nothing is rendered, so the image is blank), and ImageConversion.LoadImage
// reads a PNG file (8-bit grey, grey-alpha, RGB or RGBA, not interlaced) into a texture's pixels.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static partial class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once, and CaptureScreenshot returns only after it exists.
            // Unity captures after the current frame has rendered.
            File.WriteAllBytes(filename, ImageConversion.EncodePng(new Texture2D(Screen.width, Screen.height)));
        }
    }

    public partial class Texture2D
    {
        internal void SetImage(int newWidth, int newHeight, Color[] newPixels) { width = newWidth; height = newHeight; pixels = newPixels; }
    }

    public static partial class ImageConversion
    {
        /// <summary>Replaces the texture's size and pixels with the image's; false if the data is not a PNG it can read.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 8 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int width = 0, height = 0, depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = BigEndian(data, at);
                string kind = Encoding.ASCII.GetString(data, at + 4, 4);
                if (kind == "IHDR") { width = BigEndian(data, at + 8); height = BigEndian(data, at + 12); depth = data[at + 16]; type = data[at + 17]; interlace = data[at + 20]; }
                if (kind == "IDAT") idat.Write(data, at + 8, length);
                at += length + 12;
            }
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0) return false;

            // The zlib stream's two header bytes are skipped; the rest is deflate.
            idat.Position = 2;
            var raw = new MemoryStream();
            using (var inflate = new DeflateStream(idat, CompressionMode.Decompress)) inflate.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = width * channels;
            var prior = new byte[stride];
            var pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int start = row * (stride + 1);
                var line = new byte[stride];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prior[i], c = i >= channels ? prior[i - channels] : 0;
                    int predicted = bytes[start] == 1 ? a : bytes[start] == 2 ? b : bytes[start] == 3 ? (a + b) / 2 : bytes[start] == 4 ? Paeth(a, b, c) : 0;
                    line[i] = (byte)(bytes[start + 1 + i] + predicted);
                }
                for (int x = 0; x < width; x++)
                {
                    int p = x * channels;
                    float grey = line[p] / 255f;
                    var colour = channels < 3 ? new Color(grey, grey, grey, channels == 2 ? line[p + 1] / 255f : 1f)
                        : new Color(line[p] / 255f, line[p + 1] / 255f, line[p + 2] / 255f, channels == 4 ? line[p + 3] / 255f : 1f);
                    // PNG rows run from the top; texture rows from the bottom.
                    pixels[(height - 1 - row) * width + x] = colour;
                }
                prior = line;
            }
            tex.SetImage(width, height, pixels);
            return true;
        }

        /// <summary>An RGBA PNG of the texture, rows unfiltered.</summary>
        internal static byte[] EncodePng(Texture2D tex)
        {
            var raw = new MemoryStream();
            for (int row = tex.height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = tex.GetPixel(x, row);
                    raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                }
            }
            byte[] plain = raw.ToArray();
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78); zlib.WriteByte(0x01);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true)) deflate.Write(plain, 0, plain.Length);
            uint s1 = 1, s2 = 0;
            foreach (byte b in plain) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
            zlib.Write(BigEndian((int)(s2 << 16 | s1)), 0, 4);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            header.Write(BigEndian(tex.width), 0, 4); header.Write(BigEndian(tex.height), 0, 4);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string kind, byte[] body)
        {
            byte[] typed = new byte[body.Length + 4];
            Encoding.ASCII.GetBytes(kind).CopyTo(typed, 0);
            body.CopyTo(typed, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(body.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            png.Write(BigEndian((int)~crc), 0, 4);
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static int BigEndian(byte[] data, int at) { return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]; }
        static byte[] BigEndian(int value) { return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }
    }
}
