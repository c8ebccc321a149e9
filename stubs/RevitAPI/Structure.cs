// Stand-in for the CAD host's API (Revit), not the host itself: area and path reinforcement with
// their boundary curves, bar sets (RebarInSystem), span symbols and the reinforcement types. The
// creation calls check host, curves and types as the host does and keep curves, types and the
// layer parameters the add-in sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class AreaReinforcementType : ElementType
    {
        public AreaReinforcementType(Document document, string name) : base(document, "Area Reinforcement", name) { }
    }

    public class PathReinforcementType : ElementType
    {
        public PathReinforcementType(Document document, string name) : base(document, "Path Reinforcement", name) { }
    }

    public class RebarBarType : ElementType
    {
        public RebarBarType(Document document, string name) : base(document, "Rebar Bar", name) { }
    }

    public class RebarHookType : ElementType
    {
        public RebarHookType(Document document, string name) : base(document, "Rebar Hook", name) { }
    }

    /// <summary>The bars a reinforcement system lays out; deleted with it.</summary>
    public class RebarInSystem : Element
    {
        internal RebarInSystem(Document document, Element system) : base(document)
        {
            Parent = system;
            AddParameter(BuiltInParameter.REBAR_ELEM_LAYOUT_RULE, StorageType.Integer, 0);
            AddParameter(BuiltInParameter.REBAR_ELEM_BAR_SPACING, StorageType.Double, 1.0);
            AddParameter(BuiltInParameter.REBAR_ELEM_HOOK_START_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
            AddParameter(BuiltInParameter.REBAR_ELEM_HOOK_END_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
            AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, string.Empty);
        }
    }

    public class AreaReinforcementCurve : CurveElement
    {
        internal AreaReinforcementCurve(Document document, AreaReinforcement owner, Curve curve) : base(document, curve) { Parent = owner; }
        public Curve Curve { get { return curve; } }
    }

    public class AreaReinforcement : Element
    {
        AreaReinforcement(Document document) : base(document) { }

        public XYZ MajorDirection { get; private set; }

        public IList<ElementId> GetBoundaryCurveIds() { return GetDependentElements(new ElementClassFilter(typeof(AreaReinforcementCurve))); }

        internal override IEnumerable<XYZ> Points()
        {
            return GetBoundaryCurveIds().Select(id => ((AreaReinforcementCurve)Document.GetElement(id)).Curve.GetEndPoint(0));
        }

        /// <summary>
        /// Lays area reinforcement in a host over a closed loop of curves. All four layers start active
        /// with the given bar and hook types.
        /// </summary>
        public static AreaReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, XYZ majorDirection,
            ElementId areaReinforcementTypeId, ElementId rebarBarTypeId, ElementId rebarHookTypeId)
        {
            Rules.Check(document, hostElement, curveArray, true);
            if (majorDirection == null || majorDirection.GetLength() < 1e-9) throw new ArgumentException("majorDirection is zero.");
            Rules.CheckType<AreaReinforcementType>(document, areaReinforcementTypeId, false);
            Rules.CheckType<RebarBarType>(document, rebarBarTypeId, false);
            Rules.CheckType<RebarHookType>(document, rebarHookTypeId, true);

            var area = new AreaReinforcement(document) { MajorDirection = majorDirection.Normalize(), TypeId = areaReinforcementTypeId, Parent = hostElement };
            area.Category = Category.Of(BuiltInCategory.OST_AreaRein);
            foreach (string layer in new[] { "TOP_MAJOR", "TOP_MINOR", "BOTTOM_MAJOR", "BOTTOM_MINOR" })
            {
                area.AddParameter(Rules.Bip("REBAR_ARRAY_USE_" + layer + "_RE"), StorageType.Integer, 1);
                area.AddParameter(Rules.Bip("REBAR_ARRAY_" + layer + "_REBAR_BAR_TYPE"), StorageType.ElementId, rebarBarTypeId);
                area.AddParameter(Rules.Bip("REBAR_ARRAY_" + layer + "_SPACING"), StorageType.Double, 1.0);
                area.AddParameter(Rules.Bip("REBAR_ARRAY_" + layer + "_HOOK_TYPE"), StorageType.ElementId, rebarHookTypeId);
            }
            area.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, string.Empty);
            area.AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, string.Empty);
            foreach (Curve c in curveArray) new AreaReinforcementCurve(document, area, c);
            new RebarInSystem(document, area);
            return area;
        }
    }

    /// <summary>Bars laid across a path, to one side of it, as long as PATH_REIN_LENGTH_1.</summary>
    public class PathReinforcement : Element
    {
        IList<Curve> path;
        bool flip;

        PathReinforcement(Document document) : base(document) { }

        internal override IEnumerable<XYZ> Points()
        {
            // The bars run to the left of the path, or to the right when flipped.
            double length = get_Parameter(BuiltInParameter.PATH_REIN_LENGTH_1).AsDouble();
            foreach (Curve c in path)
            {
                XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                XYZ d = b.Subtract(a).Normalize();
                XYZ side = new XYZ(-d.Y, d.X, 0).Multiply(flip ? -length : length);
                yield return a;
                yield return b;
                yield return a.Add(side);
                yield return b.Add(side);
            }
        }

        public static PathReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, bool flip,
            ElementId pathReinforcementTypeId, ElementId rebarBarTypeId, ElementId startHookTypeId, ElementId endHookTypeId)
        {
            Rules.Check(document, hostElement, curveArray, false);
            Rules.CheckType<PathReinforcementType>(document, pathReinforcementTypeId, false);
            Rules.CheckType<RebarBarType>(document, rebarBarTypeId, false);
            Rules.CheckType<RebarHookType>(document, startHookTypeId, true);
            Rules.CheckType<RebarHookType>(document, endHookTypeId, true);

            var p = new PathReinforcement(document) { path = curveArray.ToList(), flip = flip, TypeId = pathReinforcementTypeId, Parent = hostElement };
            p.Category = Category.Of(BuiltInCategory.OST_PathRein);
            p.AddParameter(BuiltInParameter.PATH_REIN_SPACING, StorageType.Double, 1.0);
            p.AddParameter(BuiltInParameter.PATH_REIN_FACE_SLAB, StorageType.Integer, 0);
            p.AddParameter(BuiltInParameter.PATH_REIN_LENGTH_1, StorageType.Double, 3.0);
            p.AddParameter(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, string.Empty);
            p.AddParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, string.Empty);
            new RebarInSystem(document, p);
            return p;
        }
    }

    public class RebarSystemSpanSymbol : IndependentTag
    {
        RebarSystemSpanSymbol(Document d, ElementId typeId, View view, ElementId host, XYZ origin) : base(d, typeId, view, host, origin) { }

        public static RebarSystemSpanSymbol Create(Document document, ElementId viewId, LinkElementId hostId, XYZ origin, ElementId symbolId)
        {
            return new RebarSystemSpanSymbol(document, CheckSymbol(document, symbolId), CheckView(document, viewId),
                CheckTagged(document, hostId.HostElementId, typeof(AreaReinforcement)), origin);
        }
    }

    public class PathReinSpanSymbol : IndependentTag
    {
        PathReinSpanSymbol(Document d, ElementId typeId, View view, ElementId host, XYZ origin) : base(d, typeId, view, host, origin) { }

        public static PathReinSpanSymbol Create(Document document, ElementId viewId, LinkElementId hostId, XYZ origin, ElementId symbolId)
        {
            return new PathReinSpanSymbol(document, CheckSymbol(document, symbolId), CheckView(document, viewId),
                CheckTagged(document, hostId.HostElementId, typeof(PathReinforcement)), origin);
        }
    }

    static class Rules
    {
        internal static BuiltInParameter Bip(string name) { return (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), name); }

        internal static void Check(Document document, Element host, IList<Curve> curves, bool closed)
        {
            document.RequireTransaction();
            // Only a Floor passes as host in this stub; Revit also accepts walls and foundation
            // slabs as hosts for area and path reinforcement.
            if (!(host is Floor) || document.GetElement(host.Id) != host) throw new ArgumentException("The host is not a floor of the document.");
            if (curves == null || curves.Count < (closed ? 3 : 1)) throw new ArgumentException("Too few curves.");
            for (int i = 0; i + 1 < curves.Count || (closed && i < curves.Count); i++)
            {
                if (curves[i].GetEndPoint(1).DistanceTo(curves[(i + 1) % curves.Count].GetEndPoint(0)) > 1e-6)
                    throw new ArgumentException(closed ? "The curves do not form a closed loop." : "The path curves are not contiguous.");
            }
        }

        internal static void CheckType<T>(Document document, ElementId id, bool optional) where T : Element
        {
            if (optional && (id == null || id == ElementId.InvalidElementId)) return;
            if (!(document.GetElement(id) is T)) throw new ArgumentException("The id is not a " + typeof(T).Name + ".");
        }
    }
}
