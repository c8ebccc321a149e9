/*
 * Builds chained linear dimensions in a plan view for a group of rectangular placements that share
 * the first item's local U/V frame. Each placement gets two short detail-line stubs at its corners
 * on the chosen side. An optional stub along a grid line can also be added. The stubs' references
 * are sorted along the chain axis, and near-coincident ones are merged. A single dimension is then
 * created along U for widths or along V for heights. The ids of the helper stubs go back through
 * an out list so the caller can deal with them, while the returned list holds only dimension ids.
 * The adjacency predicates test whether two placements touch closely enough to share such a chain.
 * These methods create elements, so they run inside the handler's Revit API context with a
 * transaction open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SmartRebar.Helpers;
using SmartRebar.Models;
using SmartRebar.UI;
using UI = Autodesk.Revit.UI;

namespace SmartRebar.Infrastructure
{
    /// <summary>
    /// External Event handler, выполняющий создание размеров внутри Revit API контекста.
    /// </summary>
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Returns the id of the one width chain it creates, or an empty list when any precondition
        /// fails. Stubs already created stay in the document and remain listed in helperElementIds
        /// even when no dimension is made, for example when too few references survive merging.
        /// </summary>
        private IList<ElementId> TryCreateHorizontalDimensionChain(
            Document doc,
            ViewPlan viewPlan,
            IList<DimensionPlacementInfo> group,
            out List<ElementId> helperElementIds)
        {
            helperElementIds = new List<ElementId>();
            var ids = new List<ElementId>();

            // A chain needs at least two placements here. The later three-reference check still
            // rejects groups whose corners collapse into fewer points.
            if (doc == null || viewPlan == null || group == null || group.Count < 2)
                return ids;

            // The dimension type comes from the shared handler state. If that id does not resolve
            // to a DimensionType, nothing is created, not even helpers.
            var dimType = doc.GetElement(_state.SelectedDimensionTypeId) as DimensionType;
            if (dimType == null)
                return ids;

            // The first placement's axes, origin, elevation and top/bottom choice are used for the
            // whole group. The other placements' values for these are not compared.
            var first = group[0];
            var axisU = first.AxisU;
            var axisV = first.AxisV;
            var origin = first.LocalOrigin;
            var elevation = first.Elevation;
            var placeWidthOnTop = first.PlaceWidthOnTop;

            // widthOffset is the V coordinate of the dimension line. Example: items with MaxV 2.0
            // and offset 0.5, and MaxV 2.2 and offset 0.2, give max(2.5, 2.4) = 2.5 when placed on
            // top. On the bottom, the smallest MinV minus offset is used instead.
            double widthOffset = placeWidthOnTop
                ? group.Max(x => x.MaxV + x.WidthDimOffset)
                : group.Min(x => x.MinV - x.WidthDimOffset);
            // The dimension line runs 140 mm past the outermost corners on both ends. Each corner
            // stub is 120 mm long, centred on its corner.
            double dimLineOffset = MmToFt(140);
            double stubLength = MmToFt(120);
            double minU = group.Min(x => x.MinU);
            double maxU = group.Max(x => x.MaxU);

            var cornerHelpers = new List<HelperReferenceInfo>();
            // Each placement contributes a left and a right corner on the chosen V edge. Stubs
            // point along axisV so they cross the U-direction dimension line. Each corner uses the
            // item's own LocalOrigin but the group's axes.
            foreach (var item in group.OrderBy(x => x.MinU))
            {
                var leftHelper = CreateCornerReferenceHelper(
                    doc,
                    viewPlan,
                    item.LocalOrigin,
                    axisU,
                    axisV,
                    item.MinU,
                    placeWidthOnTop ? item.MaxV : item.MinV,
                    axisV,
                    stubLength,
                    elevation);
                var rightHelper = CreateCornerReferenceHelper(
                    doc,
                    viewPlan,
                    item.LocalOrigin,
                    axisU,
                    axisV,
                    item.MaxU,
                    placeWidthOnTop ? item.MaxV : item.MinV,
                    axisV,
                    stubLength,
                    elevation);

                AddHelperId(helperElementIds, leftHelper);
                AddHelperId(helperElementIds, rightHelper);

                cornerHelpers.Add(leftHelper);
                cornerHelpers.Add(rightHelper);
            }

            // Only the first placement that has a grid running along V is used. Other grids in the
            // group are ignored.
            var gridAlongV = group
                .Select(x => x.GridAlongV)
                .FirstOrDefault(x => x != null);

            HelperReferenceInfo gridHelper = null;
            if (gridAlongV != null)
            {
                // cornerHelpers is in MinU order here. A non-positive SignedOffset anchors the
                // grid stub near the leftmost corner, and a positive one near the rightmost. The
                // grid stub is 1200 mm long.
                var gridAnchorHint = gridAlongV.SignedOffset <= 0
                    ? cornerHelpers.First().AnchorPoint
                    : cornerHelpers.Last().AnchorPoint;

                gridHelper = CreateGridReferenceHelper(doc, viewPlan, gridAlongV, gridAnchorHint, MmToFt(1200));
                AddHelperId(helperElementIds, gridHelper);
            }

            // The grid reference, when present, is added first and is not part of the sort or the
            // 5 mm merge below.
            var refs = new List<Reference>();
            if (gridHelper != null && gridHelper.Reference != null)
                refs.Add(gridHelper.Reference);

            HelperReferenceInfo previous = null;
            foreach (var pointRef in cornerHelpers.OrderBy(
                x => x.AnchorPoint.Subtract(origin).DotProduct(axisU)))
            {
                // A null helper or reference is skipped without ending the chain.
                if (pointRef == null || pointRef.Reference == null)
                    continue;

                // Corners are compared only with the last kept one after sorting, so touching
                // zones share one reference. Example: zones spanning U 0–3 and 3–6 give corners 0,
                // 3, 3, 6, which become the references 0, 3, 6. Because the distance is measured
                // along axisU, corners at different V values are merged when U matches.
                if (previous != null && Math.Abs(pointRef.AnchorPoint.Subtract(previous.AnchorPoint).DotProduct(axisU)) <= MmToFt(5))
                    continue;

                refs.Add(pointRef.Reference);
                previous = pointRef;
            }

            // Fewer than three references would give at most one segment, so no chain is created.
            // The helper stubs are still left in place.
            if (refs.Count < 3)
                return ids;

            // The line spans from minU − 140 mm to maxU + 140 mm at V = widthOffset, at the
            // group's elevation.
            var line = BuildDimensionLineAlongU(
                origin,
                axisU,
                axisV,
                minU - dimLineOffset,
                maxU + dimLineOffset,
                widthOffset,
                elevation);

            // The comma-joined zone ids and the "ChainWidth" label are passed along with the
            // ordered references. A null result leaves ids empty.
            var dim = TryCreateLinearDimensionChain(
                doc,
                viewPlan,
                dimType,
                line,
                refs,
                string.Join(",", group.Select(x => x.ZoneId)),
                "ChainWidth");

            // The dimension id is added only when it is valid. Then any of those dimensions hidden
            // in the view are unhidden.
            TryAppendDimension(ids, dim);
            EnsureDimensionsVisibleInView(doc, viewPlan, ids);

            return ids;
        }
        /// <summary>
        /// Two placements are horizontal neighbours when right starts no more than gapTol after
        /// left ends, or overlaps it by at most 20 mm. Their V spans must also overlap by at least
        /// 55% of the smaller height. Example: heights 1.0 and 0.8 need an overlap of 0.44, so 0.5
        /// passes and 0.4 fails. A zero-height item is never adjacent.
        /// </summary>
        private bool ArePlacementsAdjacentHorizontally(
            DimensionPlacementInfo left,
            DimensionPlacementInfo right,
            double gapTol)
        {
            if (left == null || right == null)
                return false;

            var gap = right.MinU - left.MaxU;
            if (gap < -MmToFt(20))
                return false;
            if (gap > gapTol)
                return false;

            var overlap = GetIntervalOverlap(left.MinV, left.MaxV, right.MinV, right.MaxV);
            var minHeight = Math.Min(left.Height, right.Height);
            if (minHeight <= 1e-6)
                return false;

            return overlap >= minHeight * 0.55;
        }

        /// <summary>
        /// Mirror of the horizontal test with the roles of U and V swapped. The gap is measured
        /// from bottom's MaxV to top's MinV, and U overlap is judged against the smaller width.
        /// </summary>
        private bool ArePlacementsAdjacentVertically(
            DimensionPlacementInfo bottom,
            DimensionPlacementInfo top,
            double gapTol)
        {
            if (bottom == null || top == null)
                return false;

            var gap = top.MinV - bottom.MaxV;
            if (gap < -MmToFt(20))
                return false;
            if (gap > gapTol)
                return false;

            var overlap = GetIntervalOverlap(bottom.MinU, bottom.MaxU, top.MinU, top.MaxU);
            var minWidth = Math.Min(bottom.Width, top.Width);
            if (minWidth <= 1e-6)
                return false;

            return overlap >= minWidth * 0.55;
        }

        /// <summary>
        /// Length of the shared part of two intervals, or 0 when they are disjoint. Example: [0, 3]
        /// and [2, 5] give 3 − 2 = 1, while [0, 1] and [2, 5] give 0.
        /// </summary>
        private double GetIntervalOverlap(double aMin, double aMax, double bMin, double bMax)
        {
            return Math.Max(0.0, Math.Min(aMax, bMax) - Math.Max(aMin, bMin));
        }

        /// <summary>
        /// Height counterpart of the width chain, with the same return and helper-list behaviour.
        /// It uses axisV for ordering and places the line on the left or right side.
        /// </summary>
        private IList<ElementId> TryCreateVerticalDimensionChain(
            Document doc,
            ViewPlan viewPlan,
            IList<DimensionPlacementInfo> group,
            out List<ElementId> helperElementIds)
        {
            helperElementIds = new List<ElementId>();
            var ids = new List<ElementId>();

            if (doc == null || viewPlan == null || group == null || group.Count < 2)
                return ids;

            var dimType = doc.GetElement(_state.SelectedDimensionTypeId) as DimensionType;
            if (dimType == null)
                return ids;

            var first = group[0];
            var axisU = first.AxisU;
            var axisV = first.AxisV;
            var origin = first.LocalOrigin;
            var elevation = first.Elevation;
            // As in the width chain, the first placement decides the side for the whole group.
            var placeHeightOnLeft = first.PlaceHeightOnLeft;

            // heightOffset is the U coordinate of the dimension line. On the left it is the
            // smallest MinU minus that item's offset, otherwise the largest MaxU plus offset.
            double heightOffset = placeHeightOnLeft
                ? group.Min(x => x.MinU - x.HeightDimOffset)
                : group.Max(x => x.MaxU + x.HeightDimOffset);
            double dimLineOffset = MmToFt(140);
            double stubLength = MmToFt(120);
            double minV = group.Min(x => x.MinV);
            double maxV = group.Max(x => x.MaxV);

            // Bottom and top corners sit on the chosen U edge of each placement. Their stubs lie
            // along axisU so they cross the V-direction line.
            var cornerHelpers = new List<HelperReferenceInfo>();
            foreach (var item in group.OrderBy(x => x.MinV))
            {
                var bottomHelper = CreateCornerReferenceHelper(
                    doc,
                    viewPlan,
                    item.LocalOrigin,
                    axisU,
                    axisV,
                    placeHeightOnLeft ? item.MinU : item.MaxU,
                    item.MinV,
                    axisU,
                    stubLength,
                    elevation);
                var topHelper = CreateCornerReferenceHelper(
                    doc,
                    viewPlan,
                    item.LocalOrigin,
                    axisU,
                    axisV,
                    placeHeightOnLeft ? item.MinU : item.MaxU,
                    item.MaxV,
                    axisU,
                    stubLength,
                    elevation);

                AddHelperId(helperElementIds, bottomHelper);
                AddHelperId(helperElementIds, topHelper);

                cornerHelpers.Add(bottomHelper);
                cornerHelpers.Add(topHelper);
            }

            var gridAlongU = group
                .Select(x => x.GridAlongU)
                .FirstOrDefault(x => x != null);

            HelperReferenceInfo gridHelper = null;
            if (gridAlongU != null)
            {
                // cornerHelpers is in MinV order, so the sign of SignedOffset picks the lowest or
                // the highest corner as the hint for the grid stub.
                var gridAnchorHint = gridAlongU.SignedOffset <= 0
                    ? cornerHelpers.First().AnchorPoint
                    : cornerHelpers.Last().AnchorPoint;

                gridHelper = CreateGridReferenceHelper(doc, viewPlan, gridAlongU, gridAnchorHint, MmToFt(1200));
                AddHelperId(helperElementIds, gridHelper);
            }

            var refs = new List<Reference>();
            if (gridHelper != null && gridHelper.Reference != null)
                refs.Add(gridHelper.Reference);

            HelperReferenceInfo previous = null;
            // Mirror of the horizontal case: corners are ordered along axisV, and points within 5
            // mm of the previous kept point along axisV are merged.
            foreach (var pointRef in cornerHelpers.OrderBy(
                x => x.AnchorPoint.Subtract(origin).DotProduct(axisV)))
            {
                if (pointRef == null || pointRef.Reference == null)
                    continue;

                if (previous != null && Math.Abs(pointRef.AnchorPoint.Subtract(previous.AnchorPoint).DotProduct(axisV)) <= MmToFt(5))
                    continue;

                refs.Add(pointRef.Reference);
                previous = pointRef;
            }

            // Same three-reference minimum as the width chain.
            if (refs.Count < 3)
                return ids;

            // The line runs at U = heightOffset from minV − 140 mm to maxV + 140 mm.
            var line = BuildDimensionLineAlongV(
                origin,
                axisU,
                axisV,
                heightOffset,
                minV - dimLineOffset,
                maxV + dimLineOffset,
                elevation);

            var dim = TryCreateLinearDimensionChain(
                doc,
                viewPlan,
                dimType,
                line,
                refs,
                string.Join(",", group.Select(x => x.ZoneId)),
                "ChainHeight");

            TryAppendDimension(ids, dim);
            EnsureDimensionsVisibleInView(doc, viewPlan, ids);

            return ids;
        }
        /// <summary>
        /// Converts the local (cornerU, cornerV) point to world coordinates and draws a stub of
        /// stubLength centred on it along helperDirection. A missing or near-zero direction falls
        /// back to world X. If no reference can be read from the new curve, it throws, and the
        /// curve already created is not removed here.
        /// </summary>
        private HelperReferenceInfo CreateCornerReferenceHelper(
            Document doc,
            ViewPlan viewPlan,
            XYZ origin,
            XYZ axisU,
            XYZ axisV,
            double cornerU,
            double cornerV,
            XYZ helperDirection,
            double stubLength,
            double elevation)
        {
            if (doc == null) throw new ArgumentNullException("doc");
            if (viewPlan == null) throw new ArgumentNullException("viewPlan");
            if (origin == null) throw new ArgumentNullException("origin");

            var anchor = ToWorld(origin, axisU, axisV, cornerU, cornerV, elevation);
            var dir = helperDirection;
            if (dir == null || dir.GetLength() < 1e-9)
                dir = XYZ.BasisX;
            else
                dir = dir.Normalize();

            var half = 0.5 * stubLength;
            var line = Line.CreateBound(
                anchor.Subtract(dir.Multiply(half)),
                anchor.Add(dir.Multiply(half)));

            var curve = CreateHelperDetailCurve(doc, viewPlan, line);

            var reference = GetDetailCurveCurveReference(curve);
            if (reference == null)
                throw new InvalidOperationException("Не удалось получить линейную угловую опору для размера зоны.");

            return new HelperReferenceInfo
            {
                Reference = reference,
                ElementId = curve.Id,
                AnchorPoint = anchor
            };
        }

        /// <summary>
        /// Works like the corner helper, but the anchor is found on the polygon's edge along a
        /// locked U or V line. It returns null, before creating anything, only if that search
        /// yields no point.
        /// </summary>
        private HelperReferenceInfo CreateBoundaryReferenceHelper(
            Document doc,
            ViewPlan viewPlan,
            IList<UV> polygon,
            XYZ origin,
            XYZ axisU,
            XYZ axisV,
            bool lockU,
            double lockedValue,
            double preferredValue,
            XYZ helperDirection,
            double stubLength,
            double elevation)
        {
            if (doc == null) throw new ArgumentNullException("doc");
            if (viewPlan == null) throw new ArgumentNullException("viewPlan");
            if (polygon == null) throw new ArgumentNullException("polygon");

            var anchor = FindPolygonBoundaryAnchorPoint(
                polygon,
                origin,
                axisU,
                axisV,
                lockU,
                lockedValue,
                preferredValue,
                elevation);

            if (anchor == null)
                return null;

            var dir = helperDirection;
            if (dir == null || dir.GetLength() < 1e-9)
                dir = XYZ.BasisX;
            else
                dir = dir.Normalize();

            var half = 0.5 * stubLength;
            var line = Line.CreateBound(
                anchor.Subtract(dir.Multiply(half)),
                anchor.Add(dir.Multiply(half)));

            var curve = CreateHelperDetailCurve(doc, viewPlan, line);

            var reference = GetDetailCurveCurveReference(curve);
            if (reference == null)
                throw new InvalidOperationException("Не удалось получить линейную опору для размера зоны.");

            return new HelperReferenceInfo
            {
                Reference = reference,
                ElementId = curve.Id,
                AnchorPoint = anchor
            };
        }

        /// <summary>
        /// Treats the polygon as closed by wrapping the last vertex to the first. Vertex U/V are
        /// read as world X/Y, shifted by the origin and projected onto the axes. Among edges whose
        /// both ends lie within 10 mm of the locked line, the preferred value is clamped onto each
        /// edge, and the edge needing the smallest shift wins. On ties the earlier edge stays.
        /// Example: with U locked, preferred V = 5, edges spanning V 0–3 and 4–8 score 2 and 0, so
        /// V = 5 on the second edge is chosen.
        /// </summary>
        private XYZ FindPolygonBoundaryAnchorPoint(
            IList<UV> polygon,
            XYZ origin,
            XYZ axisU,
            XYZ axisV,
            bool lockU,
            double lockedValue,
            double preferredValue,
            double elevation)
        {
            if (polygon == null) throw new ArgumentNullException("polygon");

            double tol = MmToFt(10);
            XYZ best = null;
            double bestScore = double.MaxValue;

            for (int i = 0; i < polygon.Count; i++)
            {
                var p1 = polygon[i];
                var p2 = polygon[(i + 1) % polygon.Count];

                var local1 = new XYZ(p1.U - origin.X, p1.V - origin.Y, 0.0);
                var local2 = new XYZ(p2.U - origin.X, p2.V - origin.Y, 0.0);

                double u1 = local1.DotProduct(axisU);
                double v1 = local1.DotProduct(axisV);
                double u2 = local2.DotProduct(axisU);
                double v2 = local2.DotProduct(axisV);

                if (lockU)
                {
                    if (Math.Abs(u1 - lockedValue) <= tol && Math.Abs(u2 - lockedValue) <= tol)
                    {
                        double minV = Math.Min(v1, v2);
                        double maxV = Math.Max(v1, v2);
                        double chosenV = Clamp(preferredValue, minV, maxV);
                        double score = Math.Abs(chosenV - preferredValue);
                        if (score < bestScore)
                        {
                            bestScore = score;
                            best = ToWorld(origin, axisU, axisV, lockedValue, chosenV, elevation);
                        }
                    }
                }
                else
                {
                    if (Math.Abs(v1 - lockedValue) <= tol && Math.Abs(v2 - lockedValue) <= tol)
                    {
                        double minU = Math.Min(u1, u2);
                        double maxU = Math.Max(u1, u2);
                        double chosenU = Clamp(preferredValue, minU, maxU);
                        double score = Math.Abs(chosenU - preferredValue);
                        if (score < bestScore)
                        {
                            bestScore = score;
                            best = ToWorld(origin, axisU, axisV, chosenU, lockedValue, elevation);
                        }
                    }
                }
            }

            // When no edge lies on the locked line, including for an empty polygon, the point on
            // that line at the preferred value is returned unchanged.
            return best ?? (lockU
                ? ToWorld(origin, axisU, axisV, lockedValue, preferredValue, elevation)
                : ToWorld(origin, axisU, axisV, preferredValue, lockedValue, elevation));
        }

        /// <summary>
        /// Every helper stub goes through here. The curve must exist or this throws, while the
        /// invisible style is applied on a best-effort basis.
        /// </summary>
        private DetailCurve CreateHelperDetailCurve(Document doc, ViewPlan viewPlan, Line line)
        {
            if (doc == null) throw new ArgumentNullException("doc");
            if (viewPlan == null) throw new ArgumentNullException("viewPlan");
            if (line == null) throw new ArgumentNullException("line");

            var curve = doc.Create.NewDetailCurve(viewPlan, line);
            if (curve == null)
                throw new InvalidOperationException("Не удалось создать вспомогательную detail-линию для размеров.");

            TryApplyInvisibleHelperLineStyle(doc, curve);
            return curve;
        }

        /// <summary>
        /// Prefers the reference of the curve's geometry. Otherwise it asks
        /// TryGetElementCurveReference, passing the document's active view rather than the plan the
        /// curve was drawn in.
        /// </summary>
        private Reference GetDetailCurveCurveReference(DetailCurve curve)
        {
            if (curve == null)
                return null;

            var geomCurve = curve.GeometryCurve;
            if (geomCurve != null && geomCurve.Reference != null)
                return geomCurve.Reference;

            return TryGetElementCurveReference(curve, curve.Document.ActiveView);
        }

        /// <summary>
        /// Draws a stub of helperLength along the grid's direction, centred where nearPoint
        /// projects onto the grid line. It returns null, creating nothing, when the grid line, its
        /// direction or the hint is missing. Callers then build the chain without a grid reference.
        /// </summary>
        private HelperReferenceInfo CreateGridReferenceHelper(
            Document doc,
            ViewPlan viewPlan,
            GridReferenceInfo gridInfo,
            XYZ nearPoint,
            double helperLength)
        {
            if (doc == null) throw new ArgumentNullException("doc");
            if (viewPlan == null) throw new ArgumentNullException("viewPlan");
            if (gridInfo == null || gridInfo.Line == null || nearPoint == null)
                return null;

            var dir = gridInfo.Line.Direction;
            if (dir == null || dir.GetLength() < 1e-9)
                return null;

            dir = dir.Normalize();

            // Endpoint 0 stays the anchor whenever Project fails or returns no point.
            var anchor = gridInfo.Line.GetEndPoint(0);
            try
            {
                var projection = gridInfo.Line.Project(nearPoint);
                if (projection != null && projection.XYZPoint != null)
                    anchor = projection.XYZPoint;
            }
            catch
            {
                // Если проекция не удалась, используем концевую точку оси.
            }

            var half = 0.5 * helperLength;
            var line = Line.CreateBound(
                anchor.Subtract(dir.Multiply(half)),
                anchor.Add(dir.Multiply(half)));

            var curve = CreateHelperDetailCurve(doc, viewPlan, line);

            var reference = GetDetailCurveCurveReference(curve);
            if (reference == null)
                throw new InvalidOperationException("Не удалось получить линейную helper-опору для оси.");

            return new HelperReferenceInfo
            {
                Reference = reference,
                ElementId = curve.Id,
                AnchorPoint = anchor
            };
        }

        /// <summary>
        /// Only dimensions with a valid id are recorded.
        /// </summary>
        private void TryAppendDimension(ICollection<ElementId> ids, Dimension dimension)
        {
            if (ids == null || dimension == null)
                return;

            if (dimension.Id != null && dimension.Id != ElementId.InvalidElementId)
                ids.Add(dimension.Id);
        }

        /// <summary>
        /// Helpers that are null, or that have a missing or invalid id, are not recorded.
        /// </summary>
        private void AddHelperId(ICollection<ElementId> ids, HelperReferenceInfo pointRef)
        {
            if (ids == null || pointRef == null || pointRef.ElementId == null)
                return;

            if (pointRef.ElementId == ElementId.InvalidElementId)
                return;

            ids.Add(pointRef.ElementId);
        }

        /// <summary>
        /// Removes duplicate ids with ElementIdEqualityComparer and collects those elements hidden
        /// in the view. It then unhides them all in one call. Elements that cannot be found are
        /// skipped, and exceptions from the hidden check or the unhide are swallowed, so this never
        /// throws for those steps.
        /// </summary>
        private void EnsureDimensionsVisibleInView(Document doc, View view, ICollection<ElementId> dimensionIds)
        {
            if (doc == null || view == null || dimensionIds == null || dimensionIds.Count == 0)
                return;

            var hidden = new List<ElementId>();
            foreach (var id in dimensionIds.Where(x => x != null && x != ElementId.InvalidElementId).Distinct(new ElementIdEqualityComparer()))
            {
                var element = doc.GetElement(id);
                if (element == null)
                    continue;

                try
                {
                    if (element.IsHidden(view))
                        hidden.Add(id);
                }
                catch
                {
                    // ignore
                }
            }

            if (hidden.Count == 0)
                return;

            try
            {
                view.UnhideElements(hidden);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// If no invisible style is found or assigning it fails, the stub keeps its default line
        /// style and stays visible.
        /// </summary>
        private void TryApplyInvisibleHelperLineStyle(Document doc, DetailCurve curve)
        {
            if (doc == null || curve == null)
                return;

            var style = FindInvisibleHelperLineStyle(doc);
            if (style == null)
                return;

            try
            {
                curve.LineStyle = style;
            }
            catch
            {
                // ignore
            }
        }
    }
}
