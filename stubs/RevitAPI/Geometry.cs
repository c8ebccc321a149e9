// Stand-in for the CAD host's API (Revit), not the host itself: curves, curve loops, planar faces,
// element geometry and references, doing the plain geometry the add-in asks of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
    }

    /// <summary>What a dimension, tag or pick points at: an element, or one curve or face of it.</summary>
    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        internal Reference(ElementId id, GeometryObject geometry) { ElementId = id; Geometry = geometry; }
        public ElementId ElementId { get; }
        internal GeometryObject Geometry { get; }
    }

    public class ReferenceArray : IEnumerable<Reference>
    {
        readonly List<Reference> items = new List<Reference>();
        public int Size { get { return items.Count; } }
        public void Append(Reference reference) { items.Add(reference); }
        public IEnumerator<Reference> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Only XYZPoint is set in this stub. Revit's result also carries the Parameter and Distance of
    /// the point found.
    /// </summary>
    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public abstract IList<XYZ> Tessellate();
        public abstract Curve CreateReversed();
        /// <summary>Set only on curves taken from an element's geometry.</summary>
        public Reference Reference { get; internal set; }

        public Reference GetEndPointReference(int index)
        {
            if (Reference == null) return null;
            return new Reference(Reference.ElementId, new Line(GetEndPoint(index), GetEndPoint(index), true));
        }
    }

    public class Line : Curve
    {
        /// <summary>The host refuses curves shorter than its short-curve tolerance (1/256 ft).</summary>
        public const double ShortCurveTolerance = 1.0 / 256.0;
        readonly XYZ start, end;

        internal Line(XYZ start, XYZ end, bool point) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
                throw new ArgumentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2, false);
        }

        public override XYZ GetEndPoint(int index) { return index == 0 ? start : end; }
        public override double Length { get { return start.DistanceTo(end); } }
        public XYZ Direction { get { return end.Subtract(start).Normalize(); } }
        public XYZ Origin { get { return start; } }
        public override IList<XYZ> Tessellate() { return new List<XYZ> { start, end }; }
        public override Curve CreateReversed() { return new Line(end, start, false); }

        public XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            return start.Add(end.Subtract(start).Multiply(t));
        }

        /// <summary>The nearest point of the bound line.</summary>
        public IntersectionResult Project(XYZ point)
        {
            double t = Length < 1e-12 ? 0 : point.Subtract(start).DotProduct(Direction) / Length;
            return new IntersectionResult { XYZPoint = Evaluate(Math.Max(0, Math.Min(1, t)), true) };
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();

        /// <summary>Like the host, refuses a curve that does not start where the previous one ended.</summary>
        public void Append(Curve curve)
        {
            if (curves.Count > 0 && curves[curves.Count - 1].GetEndPoint(1).DistanceTo(curve.GetEndPoint(0)) > 1e-6)
                throw new ArgumentException("The curves of a CurveLoop must be contiguous.");
            curves.Add(curve);
        }

        public IEnumerator<Curve> GetEnumerator() { return curves.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal bool IsClosed()
        {
            return curves.Count >= 2 && curves[curves.Count - 1].GetEndPoint(1).DistanceTo(curves[0].GetEndPoint(0)) <= 1e-6;
        }

        /// <summary>Shoelace area in plan; positive when counter-clockwise.</summary>
        internal double SignedArea()
        {
            double acc = 0;
            foreach (Curve c in curves)
            {
                XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                acc += a.X * b.Y - b.X * a.Y;
            }
            return acc * 0.5;
        }

        internal static CurveLoop Through(IList<XYZ> points)
        {
            var loop = new CurveLoop();
            for (int i = 0; i < points.Count; i++)
                loop.Append(Line.CreateBound(points[i], points[(i + 1) % points.Count]));
            return loop;
        }
    }

    public abstract class Face : GeometryObject
    {
        public abstract double Area { get; }
    }

    /// <summary>A horizontal face bounded by its loops: outer counter-clockwise, openings clockwise.</summary>
    public class PlanarFace : Face
    {
        readonly IList<CurveLoop> loops;
        internal PlanarFace(IList<CurveLoop> loops) { this.loops = loops; }
        public XYZ Origin { get { return loops[0].First().GetEndPoint(0); } }
        public override double Area { get { return loops.Sum(l => l.SignedArea()); } }
        public IList<CurveLoop> GetEdgesAsCurveLoops() { return loops.ToList(); }
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement geometry;
        internal GeometryInstance(GeometryElement geometry) { this.geometry = geometry; }
        public GeometryElement GetInstanceGeometry() { return geometry; }
    }

    public static class HostObjectUtils
    {
        /// <summary>References to the faces of the host that face up.</summary>
        public static IList<Reference> GetTopFaces(HostObject hostObject)
        {
            return hostObject.TopFaces().Select(f => new Reference(hostObject.Id, f)).ToList();
        }
    }
}
