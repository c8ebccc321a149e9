// Stand-in for the CAD host's API (Revit), not the host itself: the elements SmartRebar reads and
// makes (views and levels, floors with their top face, grids, detail lines, groups, dimensions,
// filled regions, tags, element types and view overrides). Constructors let a host or a test lay
// out a project; the creation calls check their input as the host does and keep what they made.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Empty in this stub, unlike Revit, whose ElementSet holds elements and offers Insert,
    /// Contains, Size and enumeration.
    /// </summary>
    public class ElementSet
    {
    }

    public class Level : Element
    {
        /// <summary>
        /// Revit gives Level no public constructor. A level there comes from Level.Create inside an
        /// open transaction, which this constructor neither needs nor checks.
        /// </summary>
        public Level(Document document, string name, double elevation) : base(document) { Name = name; Elevation = elevation; }
        public double Elevation { get; }
    }

    public abstract class View : Element
    {
        protected View(Document document) : base(document) { }
        internal HashSet<int> Hidden { get; } = new HashSet<int>();
        internal Dictionary<int, OverrideGraphicSettings> Overrides { get; } = new Dictionary<int, OverrideGraphicSettings>();

        /// <summary>
        /// Unlike Revit, which refuses this call outside an open transaction, this stub sets the
        /// override without asking for one.
        /// </summary>
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (Document.GetElement(elementId) == null) throw new ArgumentException("The element does not exist.");
            Overrides[elementId.IntegerValue] = overrideGraphicSettings;
        }

        /// <summary>
        /// No open transaction is required here, whereas Revit refuses to unhide elements outside
        /// one.
        /// </summary>
        public void UnhideElements(ICollection<ElementId> elementIdSet)
        {
            foreach (ElementId id in elementIdSet) Hidden.Remove(id.IntegerValue);
        }
    }

    public class ViewPlan : View
    {
        public ViewPlan(Document document, string name, Level level) : base(document) { Name = name; GenLevel = level; }
        public Level GenLevel { get; }
    }

    /// <summary>A 3D view: not a plan.</summary>
    public class View3D : View
    {
        public View3D(Document document, string name) : base(document) { Name = name; }
    }

    public abstract class HostObject : Element
    {
        protected HostObject(Document document) : base(document) { }
        internal abstract IEnumerable<Face> TopFaces();
    }

    /// <summary>A slab whose top lies at its level: the outer loop and its openings.</summary>
    public class Floor : HostObject
    {
        readonly PlanarFace top;

        public Floor(Document document, Level level, IList<CurveLoop> profile) : base(document)
        {
            Category = Category.Of(BuiltInCategory.OST_Floors);
            var loops = profile
                .Select(loop => loop.Select(c => c.GetEndPoint(0)).Select(p => new XYZ(p.X, p.Y, level.Elevation)).ToList())
                .OrderByDescending(pts => Math.Abs(CurveLoop.Through(pts).SignedArea()))
                .Select((pts, i) =>
                {
                    // The top face runs counter-clockwise round its outline and clockwise round openings.
                    bool ccw = CurveLoop.Through(pts).SignedArea() > 0;
                    if (ccw != (i == 0)) pts.Reverse();
                    return CurveLoop.Through(pts);
                })
                .ToList();
            top = new PlanarFace(loops);
        }

        internal override IEnumerable<Face> TopFaces() { yield return top; }
        internal override IEnumerable<GeometryObject> GeometryObjects() { return top.GetEdgesAsCurveLoops().SelectMany(l => l); }
    }

    /// <summary>Any other model element, e.g. a wall, that a pick may land on.</summary>
    public class Wall : HostObject
    {
        public Wall(Document document) : base(document) { Category = Category.Of(BuiltInCategory.OST_Walls); }
        internal override IEnumerable<Face> TopFaces() { return Enumerable.Empty<Face>(); }
    }

    public abstract class CurveElement : Element
    {
        protected Curve curve;
        protected CurveElement(Document document, Curve curve) : base(document) { this.curve = curve; }

        /// <summary>The element's curve, referencing the element; setting it moves the element.</summary>
        public Curve GeometryCurve
        {
            get { return WithReference(curve); }
            set { Document.RequireTransaction(); curve = value; }
        }

        /// <summary>The line style (a GraphicsStyle of the Lines category).</summary>
        public Element LineStyle { get; set; }

        protected Curve WithReference(Curve c)
        {
            Curve copy = c is Line l ? Line.CreateBound(l.GetEndPoint(0), l.GetEndPoint(1)) : c.CreateReversed().CreateReversed();
            copy.Reference = new Reference(Id, copy);
            return copy;
        }

        internal override IEnumerable<GeometryObject> GeometryObjects() { yield return WithReference(curve); }
        internal override Line MeasuredLine() { return curve as Line; }
    }

    public class DetailCurve : CurveElement
    {
        internal DetailCurve(Document document, View view, Curve curve) : base(document, curve)
        {
            Category = Category.Of(BuiltInCategory.OST_Lines);
            OwnerViewId = view.Id;
        }
    }

    public class Grid : Element
    {
        readonly Line line;
        public Grid(Document document, string name, Line line) : base(document) { Name = name; this.line = line; }

        public Curve Curve
        {
            get
            {
                var copy = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));
                copy.Reference = new Reference(Id, copy);
                return copy;
            }
        }

        internal override IEnumerable<GeometryObject> GeometryObjects() { yield return Curve; }
        internal override Line MeasuredLine() { return line; }
    }

    /// <summary>Elements moved together; deleting the group deletes its members.</summary>
    public class Group : Element
    {
        internal Group(Document document, IEnumerable<Element> members) : base(document)
        {
            foreach (Element m in members) m.Parent = this;
        }

        internal override IEnumerable<XYZ> Points()
        {
            return Document.Elements.Where(e => e.Parent == this).SelectMany(e => e.Points());
        }
    }

    public class Dimension : Element
    {
        readonly Line line;

        internal Dimension(Document document, View view, Line line, ReferenceArray references, IList<double> positions) : base(document)
        {
            this.line = line;
            OwnerViewId = view.Id;
            Segments = positions.Skip(1).Select((p, i) => p - positions[i]).ToList();
        }

        /// <summary>The measured lengths between neighbouring references, in feet.</summary>
        internal IList<double> Segments { get; }
        internal override IEnumerable<XYZ> Points() { return line.Tessellate(); }
    }

    public abstract class ElementType : Element
    {
        protected ElementType(Document document, string familyName, string name) : base(document) { FamilyName = familyName; Name = name; }
        public string FamilyName { get; }
    }

    public enum DimensionStyleType { Linear, Angular, Radial, Diameter, SpotElevation }

    public class DimensionType : ElementType
    {
        public DimensionType(Document document, string name, DimensionStyleType styleType) : base(document, styleType + " Dimension Style", name) { StyleType = styleType; }
        public DimensionStyleType StyleType { get; }
    }

    public class FilledRegionType : ElementType
    {
        public FilledRegionType(Document document, string name) : base(document, "Filled region", name) { }
    }

    /// <summary>A family type: a tag or span-symbol type of a category. Instances need it active.</summary>
    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, BuiltInCategory category, string familyName, string name) : base(document, familyName, name)
        {
            Category = Category.Of(category);
        }

        public bool IsActive { get; private set; }
        public void Activate() { Document.RequireTransaction(); IsActive = true; }
    }

    public class FillPattern
    {
        public FillPattern(bool isSolidFill) { IsSolidFill = isSolidFill; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        readonly FillPattern pattern;
        public FillPatternElement(Document document, string name, FillPattern pattern) : base(document) { Name = name; this.pattern = pattern; }
        public FillPattern GetFillPattern() { return pattern; }
    }

    public class FilledRegion : Element
    {
        readonly IList<CurveLoop> loops;

        FilledRegion(Document document, View view, IList<CurveLoop> loops) : base(document)
        {
            this.loops = loops;
            OwnerViewId = view.Id;
        }

        /// <summary>Like the host, needs a filled-region type, a view and closed, non-empty loops.</summary>
        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            document.RequireTransaction();
            if (!(document.GetElement(typeId) is FilledRegionType)) throw new ArgumentException("typeId is not a FilledRegionType.");
            if (!(document.GetElement(viewId) is View view)) throw new ArgumentException("viewId is not a view.");
            if (boundaries == null || boundaries.Count == 0 || boundaries.Any(l => !l.IsClosed()))
                throw new ArgumentException("The boundaries must be closed curve loops.");
            return new FilledRegion(document, view, boundaries.ToList()) { TypeId = typeId };
        }

        internal override IEnumerable<GeometryObject> GeometryObjects() { return loops.SelectMany(l => l); }
    }

    public enum TagOrientation { Horizontal, Vertical }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
    }

    public class IndependentTag : Element
    {
        protected IndependentTag(Document document, ElementId typeId, View view, ElementId taggedId, XYZ point) : base(document)
        {
            TypeId = typeId;
            OwnerViewId = view.Id;
            TaggedElementId = taggedId;
            TagHeadPosition = point;
        }

        internal ElementId TaggedElementId { get; }
        /// <summary>
        /// Setting the head position here needs no open transaction, unlike Revit, where moving a
        /// tag is a document change.
        /// </summary>
        public XYZ TagHeadPosition { get; set; }
        internal override IEnumerable<XYZ> Points() { yield return TagHeadPosition; }

        /// <summary>Tags the referenced element with an active tag type in a view.</summary>
        public static IndependentTag Create(Document document, ElementId symbolId, ElementId ownerDBViewId, Reference referenceToTag,
            bool addLeader, TagOrientation tagOrientation, XYZ pnt)
        {
            // The stub ignores addLeader and tagOrientation, so no leader or orientation is kept.
            // It also accepts any existing element as the tagged one, unlike Revit, which honours
            // both flags and refuses elements the tag type cannot tag.
            return new IndependentTag(document, CheckSymbol(document, symbolId), CheckView(document, ownerDBViewId),
                CheckTagged(document, referenceToTag?.ElementId, typeof(Element)), pnt);
        }

        internal static ElementId CheckSymbol(Document document, ElementId symbolId)
        {
            document.RequireTransaction();
            if (!(document.GetElement(symbolId) is FamilySymbol symbol)) throw new ArgumentException("The type is not a family symbol.");
            if (!symbol.IsActive) throw new InvalidOperationException("The family symbol is not active.");
            return symbolId;
        }

        internal static View CheckView(Document document, ElementId viewId)
        {
            return document.GetElement(viewId) as View ?? throw new ArgumentException("The view does not exist.");
        }

        internal static ElementId CheckTagged(Document document, ElementId id, Type kind)
        {
            if (!kind.IsInstanceOfType(document.GetElement(id))) throw new ArgumentException("The element cannot be tagged here.");
            return id;
        }
    }

    public class OverrideGraphicSettings
    {
        internal Color ProjectionLineColor { get; private set; }
        internal int ProjectionLineWeight { get; private set; }
        internal int SurfaceTransparency { get; private set; }
        internal ElementId SurfaceForegroundPatternId { get; private set; }
        internal Color SurfaceForegroundPatternColor { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
        /// <summary>
        /// Any weight is stored here, unlike Revit, which refuses line weights outside its pen
        /// range.
        /// </summary>
        public OverrideGraphicSettings SetProjectionLineWeight(int weight) { ProjectionLineWeight = weight; return this; }
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException(nameof(transparency));
            SurfaceTransparency = transparency;
            return this;
        }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId) { SurfaceForegroundPatternId = fillPatternId; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }
    }
}
