// Replacement for the netDxf library (not netDxf itself): points, colours, layers and DXF versions,
// with only the members the program calls.
using System;

namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>A DXF colour: an AutoCAD Color Index (1-255), or a true colour with the nearest basic index.</summary>
    public class AciColor
    {
        // RGB of the basic indices 1-9, used to pick the index written beside a true colour.
        static readonly int[] Basic = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        public AciColor() : this((short)7) { }
        internal AciColor(short index) { Index = index; }
        public AciColor(byte r, byte g, byte b)
        {
            TrueColor = r << 16 | g << 8 | b;
            int best = int.MaxValue;
            for (short i = 0; i < Basic.Length; i++)
            {
                int c = Basic[i], dr = r - (c >> 16), dg = g - (c >> 8 & 255), db = b - (c & 255);
                int d = dr * dr + dg * dg + db * db;
                if (d < best) { best = d; Index = (short)(i + 1); }
            }
        }
        /// <summary>Channels from 0 to 1, as an engine's colours hold them.</summary>
        public AciColor(float r, float g, float b) : this(Channel(r), Channel(g), Channel(b)) { }

        public static AciColor Blue { get { return new AciColor((short)5); } }
        public static AciColor DarkGray { get { return new AciColor((short)8); } }

        internal short Index { get; private set; }
        internal int? TrueColor { get; private set; }

        static byte Channel(float v) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255); }
    }
}

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name) { Name = name; }
        public string Name { get; private set; }
        public AciColor Color { get; set; } = new AciColor();
    }
}

namespace netDxf.Header
{
    /// <summary>The DXF versions this replacement writes ($ACADVER AC1015 to AC1032), oldest first.</summary>
    public enum DxfVersion { Unknown, AutoCad2000, AutoCad2004, AutoCad2007, AutoCad2010, AutoCad2013, AutoCad2018 }
}
