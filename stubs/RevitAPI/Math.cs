// Stand-in for the CAD host's API (Revit), not the host itself: points, vectors, plan coordinates,
// boxes and colours, in feet as the host keeps them.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        /// <summary>
        /// Only part of Revit's XYZ: it has no CrossProduct or IsAlmostEqualTo, which Revit's XYZ
        /// offers.
        /// </summary>
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        public double DistanceTo(XYZ p) { return Subtract(p).GetLength(); }
        public double DotProduct(XYZ v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public XYZ Add(XYZ v) { return new XYZ(X + v.X, Y + v.Y, Z + v.Z); }
        public XYZ Subtract(XYZ v) { return new XYZ(X - v.X, Y - v.Y, Z - v.Z); }
        public XYZ Multiply(double k) { return new XYZ(X * k, Y * k, Z * k); }
        public XYZ Negate() { return Multiply(-1); }

        public XYZ Normalize()
        {
            double len = GetLength();
            return len < 1e-12 ? Zero : Multiply(1.0 / len);
        }

        public static XYZ operator +(XYZ a, XYZ b) { return a.Add(b); }
        public static XYZ operator -(XYZ a, XYZ b) { return a.Subtract(b); }
        public static XYZ operator *(XYZ a, double k) { return a.Multiply(k); }
        public static XYZ operator *(double k, XYZ a) { return a.Multiply(k); }
        public static XYZ operator /(XYZ a, double k) { return a.Multiply(1.0 / k); }

        public override string ToString() { return FormattableString.Invariant($"({X:0.######}, {Y:0.######}, {Z:0.######})"); }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }
}
