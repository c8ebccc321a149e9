/*
 * Geometry and unit helpers of the external event handler, plus the session state it shares with
 * the command and window. Zone contours are stored in meters in an XZ plane. They are shifted so
 * their JSON centroid lands on a placement origin, rotated by the angle of the preview X-anchor
 * detail line, and set at a fixed elevation as plan points in feet. Those points become red
 * detail-curve outlines, and two-line crosses can mark a point. Each new element id is added to a
 * list the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using SmartRebar.Models;
using SmartRebar.UI;



namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Takes the placement from the preview X anchor: the origin is the line's start point and
        /// the rotation is its direction angle from the X axis. For example, a line from (10,5) to
        /// (10,8) gives origin (10,5) and rotation atan2(1,0) = π/2. Returns false with all outputs
        /// zero when the anchor id is unset, the element is not a detail curve, or its curve is not
        /// a straight line.
        /// </summary>
        private bool TryGetCurrentPlacement(Document doc, out double originX, out double originY, out double rotation)
        {
            originX = 0;
            originY = 0;
            rotation = 0;

            if (_state.PreviewAnchorXId == ElementId.InvalidElementId)
                return false;

            var anchorX = doc.GetElement(_state.PreviewAnchorXId) as DetailCurve;
            if (anchorX == null)
                return false;

            var lineX = anchorX.GeometryCurve as Line;
            if (lineX == null)
                return false;

            XYZ startX = lineX.GetEndPoint(0);
            XYZ endX = lineX.GetEndPoint(1);

            XYZ dir = (endX - startX).Normalize();

            originX = startX.X;
            originY = startX.Y;
            rotation = Math.Atan2(dir.Y, dir.X);

            return true;
        }



        /// <summary>
        /// Uses the visual contour first and falls back to the Revit boundary contour. A contour
        /// counts only with at least three corners; otherwise the result is null.
        /// </summary>
        private RebarZoneContour GetZoneContour(RebarZone zone)
        {
            if (zone == null)
                return null;

            if (zone.VisualContour != null &&
                zone.VisualContour.CornersXZ != null &&
                zone.VisualContour.CornersXZ.Length >= 3)
            {
                return zone.VisualContour;
            }

            if (zone.RevitBoundaryContour != null &&
                zone.RevitBoundaryContour.CornersXZ != null &&
                zone.RevitBoundaryContour.CornersXZ.Length >= 3)
            {
                return zone.RevitBoundaryContour;
            }

            return null;
        }

        /// <summary>
        /// Maps each source point into plan coordinates and drops a repeated closing point, so the
        /// ring is returned open. A null array yields an empty list.
        /// </summary>
        private List<XYZ> BuildTransformedZonePoints(
    RebarPoint2[] sourcePoints,
    RebarPoint2 jsonCentroid,
    double originX,
    double originY,
    double rotation,
    double elevation)
        {
            List<XYZ> result = new List<XYZ>();

            if (sourcePoints == null)
                return result;

            foreach (RebarPoint2 p in sourcePoints)
            {
                XYZ world = TransformPointXZ(p, jsonCentroid, originX, originY, rotation, elevation);
                result.Add(world);
            }

            // The polygon is kept open because the drawing loop closes it itself by wrapping back
            // to the first point.
            RemoveClosingDuplicate(result);
            return result;
        }

        /// <summary>
        /// Source X gives the local u offset and source Z the local v offset from the centroid,
        /// both converted from meters to feet. The offsets are then rotated and added to the
        /// origin. For example, point (1.3048, 0) m with centroid (1, 0) m gives dx = 1 ft, and
        /// rotation π/2 puts it at (originX, originY + 1). Source Y is not read, and every point
        /// gets the given elevation.
        /// </summary>
        private XYZ TransformPointXZ(
    RebarPoint2 point,
    RebarPoint2 jsonCentroid,
    double originX,
    double originY,
    double rotation,
    double elevation)
        {
            // A null point maps onto the origin itself.
            if (point == null)
                return new XYZ(originX, originY, elevation);

            // With no centroid, offsets are measured from the JSON zero point.
            double cx = jsonCentroid != null ? MToFt(jsonCentroid.X) : 0.0;
            double cz = jsonCentroid != null ? MToFt(jsonCentroid.Z) : 0.0;

            double px = MToFt(point.X);
            double pz = MToFt(point.Z);

            double dx = px - cx;
            double dz = pz - cz;

            double cos = Math.Cos(rotation);
            double sin = Math.Sin(rotation);

            double worldX = originX + dx * cos - dz * sin;
            double worldY = originY + dx * sin + dz * cos;

            return new XYZ(worldX, worldY, elevation);
        }

        /// <summary>
        /// Draws every edge as a detail curve in the view, including the closing edge from the last
        /// point to the first. Each edge is overridden to red at line weight 6. Edges shorter than
        /// Revit's short-curve tolerance are skipped because Line.CreateBound rejects them. With
        /// fewer than three points nothing is drawn.
        /// </summary>
        private void CreatePolygonDetailCurves(
    Document doc,
    ViewPlan viewPlan,
    List<XYZ> pts,
    List<ElementId> createdIds)
        {
            if (pts == null || pts.Count < 3)
                return;

            Color red = new Color(255, 0, 0);
            OverrideGraphicSettings ogs = new OverrideGraphicSettings();
            ogs.SetProjectionLineColor(red);
            ogs.SetProjectionLineWeight(6);

            for (int i = 0; i < pts.Count; i++)
            {
                XYZ p1 = pts[i];
                XYZ p2 = pts[(i + 1) % pts.Count];

                if (p1.DistanceTo(p2) < doc.Application.ShortCurveTolerance)
                    continue;

                Line line = Line.CreateBound(p1, p2);

                DetailCurve dc = doc.Create.NewDetailCurve(viewPlan, line);
                viewPlan.SetElementOverrides(dc.Id, ogs);
                createdIds.Add(dc.Id);
            }
        }

        /// <summary>
        /// Draws two diagonal detail lines through center, each end offset 250 mm along both X and
        /// Y, so the cross fills a 500 mm square. No color override is applied.
        /// </summary>
        private void CreateProblemCross(
    Document doc,
    ViewPlan viewPlan,
    XYZ center,
    List<ElementId> createdIds)
        {
            double d = MmToFt(250.0);

            XYZ a1 = new XYZ(center.X - d, center.Y - d, center.Z);
            XYZ a2 = new XYZ(center.X + d, center.Y + d, center.Z);

            XYZ b1 = new XYZ(center.X - d, center.Y + d, center.Z);
            XYZ b2 = new XYZ(center.X + d, center.Y - d, center.Z);

            DetailCurve c1 = doc.Create.NewDetailCurve(viewPlan, Line.CreateBound(a1, a2));
            DetailCurve c2 = doc.Create.NewDetailCurve(viewPlan, Line.CreateBound(b1, b2));

            createdIds.Add(c1.Id);
            createdIds.Add(c2.Id);
        }

        /// <summary>
        /// Removes the last point only when it coincides with the first within 1e-9 feet. Lists
        /// with fewer than two points are left unchanged.
        /// </summary>
        private void RemoveClosingDuplicate(List<XYZ> pts)
        {
            if (pts == null || pts.Count < 2)
                return;

            XYZ first = pts[0];
            XYZ last = pts[pts.Count - 1];

            if (first.DistanceTo(last) < 1e-9)
                pts.RemoveAt(pts.Count - 1);
        }

        /// <summary>
        /// Uses the shoelace sum, which is twice the signed XY area; a positive sum means
        /// counterclockwise. For example, (0,0),(1,0),(1,1) sums to 0 + 1 + 0 = 1, which is
        /// counterclockwise. The list is reversed in place when its winding differs from the one
        /// wanted. A zero area counts as clockwise.
        /// </summary>
        private void EnsureOrientation(List<XYZ> pts, bool wantCounterClockwise)
        {
            double area = 0.0;

            for (int i = 0; i < pts.Count; i++)
            {
                XYZ a = pts[i];
                XYZ b = pts[(i + 1) % pts.Count];
                area += a.X * b.Y - b.X * a.Y;
            }

            bool isCounterClockwise = area > 0.0;

            if (isCounterClockwise != wantCounterClockwise)
                pts.Reverse();
        }


        /// <summary>
        /// Conversions use the international foot of 0.3048 m, since Revit's internal lengths are
        /// in feet.
        /// </summary>
        private double MToFt(double meters)
        {
            return meters / 0.3048;
        }

        private double FtToM(double feet)
        {
            return feet * 0.3048;
        }

        private double SqFtToSqM(double squareFeet)
        {
            // 0.09290304 is 0.3048 squared.
            return squareFeet * 0.09290304;
        }

        private double FtToMm(double feet)
        {
            return feet * 304.8;
        }
        /// <summary>
        /// For example, 250 mm becomes 0.25 / 0.3048 ≈ 0.820 ft.
        /// </summary>
        private double MmToFt(double mm)
        {
            return mm / 1000.0 / 0.3048;
        }

        private double RadToDeg(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        private static readonly byte[] RuntimeKeySeed = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        private static readonly byte[] RuntimeMacSeed = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        private static readonly string[] RuntimeTimeSources = new[]
        {
            "https://www.google.com/generate_204",
            "https://www.cloudflare.com/",
            "https://www.microsoft.com/"
        };

        /// <summary>
        /// This and the following nested classes only carry data between other handler methods and
        /// contain no logic.
        /// </summary>
        private sealed class BoundaryCurveInfo
        {
            public Reference Reference { get; set; }
            public Line Line { get; set; }
            public XYZ MidPoint { get; set; }
            public double LocalU { get; set; }
            public double LocalV { get; set; }
        }

        private sealed class GridReferenceInfo
        {
            public Grid Grid { get; set; }
            public Reference Reference { get; set; }
            public Line Line { get; set; }
            public double SignedOffset { get; set; }
        }

        private sealed class DimensionRequestInfo
        {
            public int RequestIndex { get; set; }
            public string ZoneId { get; set; }
            public List<UV> Polygon { get; set; }
            public double Elevation { get; set; }
        }

        private sealed class DimensionPlacementInfo
        {
            public int RequestIndex { get; set; }
            public string ZoneId { get; set; }
            public IList<UV> Polygon { get; set; }
            public double Elevation { get; set; }
            public XYZ LocalOrigin { get; set; }
            public XYZ AxisU { get; set; }
            public XYZ AxisV { get; set; }
            public double MinU { get; set; }
            public double MinV { get; set; }
            public double MaxU { get; set; }
            public double MaxV { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public bool PlaceWidthOnTop { get; set; }
            public bool PlaceHeightOnLeft { get; set; }
            public double WidthDimOffset { get; set; }
            public double HeightDimOffset { get; set; }
            public GridReferenceInfo GridAlongV { get; set; }
            public GridReferenceInfo GridAlongU { get; set; }
            public double CenterU { get; set; }
            public double CenterV { get; set; }
        }

        private sealed class HelperReferenceInfo
        {
            public Reference Reference { get; set; }
            public ElementId ElementId { get; set; }
            public XYZ AnchorPoint { get; set; }
        }

        /// <summary>
        /// Compares ElementIds by IntegerValue, so separately fetched ids for the same element
        /// match in sets and dictionaries. Two nulls are equal because both map to int.MinValue,
        /// and a null hashes to 0.
        /// </summary>
        private sealed class ElementIdEqualityComparer : IEqualityComparer<ElementId>
        {
            public bool Equals(ElementId x, ElementId y)
            {
                int a = x?.IntegerValue ?? int.MinValue;
                int b = y?.IntegerValue ?? int.MinValue;
                return a == b;
            }

            public int GetHashCode(ElementId obj)
            {
                return obj != null ? obj.IntegerValue.GetHashCode() : 0;
            }
        }
    }

    /// <summary>
    /// Mutable state shared by the command, handler and window for one session; the command makes a
    /// new instance each time it opens a new window. ElementId members start as InvalidElementId,
    /// which TryGetCurrentPlacement treats as no anchor.
    /// </summary>
    public class SmartRebarSessionState
    {
        public RebarZonesDocument LoadedDocument { get; set; }
        public string LoadedJsonPath { get; set; }

        public double PreviewInitialOriginX { get; set; }
        public double PreviewInitialOriginY { get; set; }

        public double AppliedOriginX { get; set; }
        public double AppliedOriginY { get; set; }
        public double AppliedRotationRad { get; set; }
        public bool HasAppliedTransform { get; set; }

        public ElementId SelectedFloorId { get; set; } = ElementId.InvalidElementId;
        public ElementId PreviewGroupId { get; set; } = ElementId.InvalidElementId;
        public ElementId PreviewFilledRegionId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// TryGetCurrentPlacement reads this to get the origin and rotation.
        /// </summary>
        public ElementId PreviewAnchorXId { get; set; } = ElementId.InvalidElementId;
        public ElementId PreviewAnchorYId { get; set; } = ElementId.InvalidElementId;
        public ElementId PreviewViewId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Collections have no setter, so they are cleared and refilled in place rather than
        /// replaced.
        /// </summary>
        public List<ElementId> ZonesPreviewElementIds { get; } = new List<ElementId>();
        public ElementId ZonesPreviewViewId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// All four layer mappings start disabled. As1 and As3 default to the bottom face, As2 and
        /// As4 to the top, and all use the major direction.
        /// </summary>
        public LayerGenerationMapping As1Mapping { get; } = new LayerGenerationMapping
        {
            Enabled = false,
            Face = ReinforcementFaceKind.Bottom,
            Direction = ReinforcementDirectionKind.Major
        };

        public LayerGenerationMapping As2Mapping { get; } = new LayerGenerationMapping
        {
            Enabled = false,
            Face = ReinforcementFaceKind.Top,
            Direction = ReinforcementDirectionKind.Major
        };

        public LayerGenerationMapping As3Mapping { get; } = new LayerGenerationMapping
        {
            Enabled = false,
            Face = ReinforcementFaceKind.Bottom,
            Direction = ReinforcementDirectionKind.Major
        };

        public LayerGenerationMapping As4Mapping { get; } = new LayerGenerationMapping
        {
            Enabled = false,
            Face = ReinforcementFaceKind.Top,
            Direction = ReinforcementDirectionKind.Major
        };

        public ElementId SelectedAreaReinforcementTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedPathReinforcementTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedHookTypeId { get; set; } = ElementId.InvalidElementId;
        public Dictionary<int, ElementId> DiameterToBarTypeId { get; } = new Dictionary<int, ElementId>();
        public ElementId SelectedAreaReinforcementTagTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedAreaReinforcementSpanSymbolTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedPathReinforcementTagTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedPathReinforcementSpanSymbolTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId SelectedDimensionTypeId { get; set; } = ElementId.InvalidElementId;

        public List<ElementId> GeneratedTagIds { get; } = new List<ElementId>();
        public List<ElementId> GeneratedSpanSymbolIds { get; } = new List<ElementId>();
        public List<ElementId> GeneratedDimensionIds { get; } = new List<ElementId>();
        public List<ElementId> GeneratedReinforcementIds { get; } = new List<ElementId>();

        /// <summary>
        /// Default thresholds and offsets, with units given by the name suffixes: millimeters,
        /// percent and square meters.
        /// </summary>
        public int OpeningsIgnoreThresholdMm { get; set; } = 300;
        public int PathOpeningsUseThresholdMm { get; set; } = 450;
        public int PathAreaCutoffPercent { get; set; } = 10;
        public double PathCutAreaThresholdSqM { get; set; } = 0.20;
        public int AreaTagRightOffsetMm { get; set; } = 900;
        public bool DetailedLogEnabled { get; set; } = true;
    }
}
