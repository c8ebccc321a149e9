/*
 * Places plan-view dimensions around one zone polygon, and prepares per-zone data that is later
 * merged into shared dimension rows and columns. Both per-zone methods build the same local frame
 * first: an origin, a primary polygon axis U, its perpendicular V (both passed through
 * SnapToPlanAxes), and the polygon's bounds along U and V. TryCreateZoneDimensions then creates
 * corner and grid helper references and draws overall width and height dimensions plus
 * grid-to-zone dimensions. It returns the new dimension ids and hands the helper ids back through
 * an out list. BuildDimensionPlacementInfo records the same frame, bounds and line offsets without
 * creating elements, and the two grouping methods cluster those records into runs of adjacent
 * zones whose dimension lines nearly coincide. Diagnostics are written to _window's log only when
 * a window is attached.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SmartRebar.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Null doc, viewPlan or clippedPolygon throws ArgumentNullException. A polygon with fewer
        /// than 3 points, no selected dimension type, or zero width or height returns an empty
        /// list, and helperElementIds is then empty too. A selected type id that does not resolve
        /// to a DimensionType throws. Otherwise the size and grid-to-zone dimensions allowed by the
        /// two flags are created. All helper ids created along the way go into helperElementIds,
        /// whichever dimensions are actually drawn.
        /// </summary>
        private IList<ElementId> TryCreateZoneDimensions(
            Document doc,
            ViewPlan viewPlan,
            string zoneId,
            IList<UV> clippedPolygon,
            double elevation,
            out List<ElementId> helperElementIds,
            bool createWidthDimensions,
            bool createHeightDimensions)
        {
            List<ElementId> result = new List<ElementId>();
            // The out list is assigned before any check, so every early return hands back an empty
            // helper list rather than an unassigned one.
            helperElementIds = new List<ElementId>();

            if (doc == null)
                throw new ArgumentNullException("doc");

            if (viewPlan == null)
                throw new ArgumentNullException("viewPlan");

            if (clippedPolygon == null)
                throw new ArgumentNullException("clippedPolygon");

            // The placeholder id is used in every log line and is also passed to
            // TryCreateLinearDimension.
            if (String.IsNullOrWhiteSpace(zoneId))
                zoneId = "<null>";

            if (clippedPolygon.Count < 3)
            {
                if (_window != null)
                    _window.AppendLog("[DIM][" + zoneId + "] Пропуск: у полигона меньше 3 точек.");
                return result;
            }

            // A missing selection is only logged and skipped; an id that no longer resolves
            // (below) is treated as a hard error instead.
            if (_state.SelectedDimensionTypeId == null || _state.SelectedDimensionTypeId == ElementId.InvalidElementId)
            {
                if (_window != null)
                    _window.AppendLog("[DIM][" + zoneId + "] Пропуск: тип размеров не выбран.");
                return result;
            }

            DimensionType dimensionType = doc.GetElement(_state.SelectedDimensionTypeId) as DimensionType;
            if (dimensionType == null)
            {
                throw new InvalidOperationException("Выбранный тип размеров не найден в документе Revit.");
            }

            // The frame's origin is the polygon centroid at the given elevation. V is U turned a
            // quarter turn in XY, (x, y) → (−y, x); for example, U = (1, 0, 0) gives V = (0, 1,
            // 0). A zero-length result falls back to BasisY, and the snap may then adjust both
            // axes.
            XYZ localOrigin = BuildPolygonCentroidPoint(clippedPolygon, elevation);
            XYZ axisU = DeterminePrimaryPolygonAxis(clippedPolygon);
            XYZ axisV = new XYZ(-axisU.Y, axisU.X, 0.0);
            if (axisV.GetLength() < 1e-9)
                axisV = XYZ.BasisY;
            else
                axisV = axisV.Normalize();
            SnapToPlanAxes(doc, viewPlan, ref axisU, ref axisV);

            double minU;
            double minV;
            double maxU;
            double maxV;
            // The bounds are coordinates in feet, measured along U and V from localOrigin. All
            // later levels, spans and grid offsets in this method are expressed in these same
            // coordinates.
            GetPolygonBoundsLocal(clippedPolygon, localOrigin, axisU, axisV, out minU, out minV, out maxU, out maxV);

            double width = maxU - minU;
            double height = maxV - minV;
            // A degenerate polygon returns here, before any helper element has been created.
            if (width < 1e-6 || height < 1e-6)
                return result;

            if (_window != null)
                _window.AppendLog(string.Format(
                    "[DIM][{0}] Полигон: pts={1}, width={2:F0}мм, height={3:F0}мм, center=({4:F3}; {5:F3}; {6:F3}), axisU=({7:F4}; {8:F4}), axisV=({9:F4}; {10:F4}).",
                    zoneId,
                    clippedPolygon.Count,
                    FtToMm(width),
                    FtToMm(height),
                    localOrigin.X,
                    localOrigin.Y,
                    localOrigin.Z,
                    axisU.X,
                    axisU.Y,
                    axisV.X,
                    axisV.Y));

            // Later code compares gridAlongV.SignedOffset with minU and maxU, and
            // gridAlongU.SignedOffset with minV and maxV. Each offset is therefore used as a
            // coordinate along the other axis, measured from localOrigin. Either grid may be null.
            GridReferenceInfo gridAlongV = FindNearestGridReference(doc, viewPlan, axisV, localOrigin, axisU);
            GridReferenceInfo gridAlongU = FindNearestGridReference(doc, viewPlan, axisU, localOrigin, axisV);
            if (_window != null)
            {
                _window.AppendLog("[DIM][" + zoneId + "] GridAlongV=" + (gridAlongV == null ? "null" :
                    (DescribeReference(doc, gridAlongV.Reference) + string.Format(", offset={0:F0}мм", FtToMm(gridAlongV.SignedOffset)))) +
                    "; GridAlongU=" + (gridAlongU == null ? "null" :
                    (DescribeReference(doc, gridAlongU.Reference) + string.Format(", offset={0:F0}мм", FtToMm(gridAlongU.SignedOffset)))) + ".");
            }

            // The names are used as they stand. isWidthBig means width ≤ 1800 mm and isWidthSmall
            // means width ≤ 1200 mm. Each margin is 260 mm up to 1200 mm, 220 mm up to 1800 mm,
            // and 130 mm above that.
            bool isWidthBig = width <= MmToFt(1800.0);
            bool isHeightBig = height <= MmToFt(1800.0);
            bool isWidthSmall = width <= MmToFt(1200.0);
            double smallHeightMargin;
            double smallWidthMargin;
            if (height <= MmToFt(1200.0))
            {
                smallHeightMargin = MmToFt(260.0);
            }
            else if (isHeightBig)
            {
                smallHeightMargin = MmToFt(220.0);
            }
            else
            {
                smallHeightMargin = MmToFt(130.0);
            }

            double heightOffsetFactor;
            if (isWidthSmall)
            {
                smallWidthMargin = MmToFt(260.0);
            }
            else if (isWidthBig)
            {
                smallWidthMargin = MmToFt(220.0);
            }
            else
            {
                smallWidthMargin = MmToFt(130.0);
            }

            // Each offset depends on one size only: the width line's offset comes from the height
            // and the height line's offset comes from the width. Worked values: height 1000 mm
            // gives 260 × 2.0 = 520 mm, height 1500 mm gives 220 × 2.0 = 440 mm, and height 2500
            // mm gives 130 × 1.35 = 175.5 mm.
            double widthOffsetFactor = isHeightBig ? 2.0 : 1.35;
            heightOffsetFactor = isWidthBig ? 2.0 : 1.35;
            double widthDimOffset = smallHeightMargin * widthOffsetFactor;
            double heightDimOffset = smallWidthMargin * heightOffsetFactor;

            double axisTickDeck = MmToFt(140.0);
            double helperSpan = MmToFt(120.0);
            double axisDimensionOffset = MmToFt(1200.0);

            // Each size dimension goes on the side facing its grid. The width line goes on top
            // only if the grid along U has a positive offset, and the height line goes left only
            // if the grid along V has a negative offset. With no grid, or an offset of exactly
            // zero, the lines go bottom and right.
            bool placeWidthOnTop = gridAlongU != null && gridAlongU.SignedOffset > 0.0;
            bool placeHeightOnLeft = gridAlongV != null && gridAlongV.SignedOffset < 0.0;

            // widthDimLevel is a V coordinate and heightDimLevel is a U coordinate. For example,
            // maxV = 1.5 ft on top with a 440 mm (≈1.444 ft) offset gives a level of ≈2.944 ft.
            double widthDimLevel = placeWidthOnTop
                ? (maxV + widthDimOffset)
                : (minV - widthDimOffset);
            double heightDimLevel = placeHeightOnLeft
                ? (minU - heightDimOffset)
                : (maxU + heightDimOffset);

            // The four helpers with the U suffix get axisV as their direction argument and later
            // serve as width references. The four with the V suffix get axisU and later serve as
            // height references. All eight are created before a side is chosen.
            HelperReferenceInfo bottomLeftU = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, minU, minV, axisV, helperSpan, elevation);
            HelperReferenceInfo bottomRightU = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, maxU, minV, axisV, helperSpan, elevation);
            HelperReferenceInfo topLeftU = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, minU, maxV, axisV, helperSpan, elevation);
            HelperReferenceInfo topRightU = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, maxU, maxV, axisV, helperSpan, elevation);
            HelperReferenceInfo bottomLeftV = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, minU, minV, axisU, helperSpan, elevation);
            HelperReferenceInfo bottomRightV = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, maxU, minV, axisU, helperSpan, elevation);
            HelperReferenceInfo topLeftV = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, minU, maxV, axisU, helperSpan, elevation);
            HelperReferenceInfo topRightV = CreateCornerReferenceHelper(doc, viewPlan, localOrigin, axisU, axisV, maxU, maxV, axisU, helperSpan, elevation);

            // Every corner helper is recorded, including those on the side not used, so the caller
            // receives all of them.
            AddHelperId(helperElementIds, bottomLeftU);
            AddHelperId(helperElementIds, bottomRightU);
            AddHelperId(helperElementIds, topLeftU);
            AddHelperId(helperElementIds, topRightU);
            AddHelperId(helperElementIds, bottomLeftV);
            AddHelperId(helperElementIds, bottomRightV);
            AddHelperId(helperElementIds, topLeftV);
            AddHelperId(helperElementIds, topRightV);

            // Only the corner references on the chosen sides are dimensioned; the other four are
            // unused here.
            HelperReferenceInfo widthSideLeft = placeWidthOnTop ? topLeftU : bottomLeftU;
            HelperReferenceInfo widthSideRight = placeWidthOnTop ? topRightU : bottomRightU;
            HelperReferenceInfo heightSideBottom = placeHeightOnLeft ? bottomLeftV : bottomRightV;
            HelperReferenceInfo heightSideTop = placeHeightOnLeft ? topLeftV : topRightV;

            // The grid helper's origin is the width-side corner facing the grid: the left (minU)
            // corner when the offset is ≤ 0, otherwise the right one. Without a grid it is
            // localOrigin.
            XYZ verticalGridOrigin = null;
            if (gridAlongV != null)
                verticalGridOrigin = (gridAlongV.SignedOffset <= 0.0 ? widthSideLeft.AnchorPoint : widthSideRight.AnchorPoint);
            if (verticalGridOrigin == null)
                verticalGridOrigin = localOrigin;

            XYZ horizontalGridOrigin = null;
            if (gridAlongU != null)
                horizontalGridOrigin = (gridAlongU.SignedOffset <= 0.0 ? heightSideBottom.AnchorPoint : heightSideTop.AnchorPoint);
            if (horizontalGridOrigin == null)
                horizontalGridOrigin = localOrigin;

            // These calls are made even when a grid is null, and their results are added to the
            // helper list alongside the corner helpers.
            HelperReferenceInfo gridWidthHelper = CreateGridReferenceHelper(doc, viewPlan, gridAlongV, verticalGridOrigin, axisDimensionOffset);
            HelperReferenceInfo gridHeightHelper = CreateGridReferenceHelper(doc, viewPlan, gridAlongU, horizontalGridOrigin, axisDimensionOffset);
            AddHelperId(helperElementIds, gridWidthHelper);
            AddHelperId(helperElementIds, gridHeightHelper);

            if (_window != null)
            {
                _window.AppendLog(string.Format(
                    "[DIM][{0}] Placement: widthSide={1}, heightSide={2}, widthOffset={3:F0}мм, heightOffset={4:F0}мм, createWidth={5}, createHeight={6}.",
                    zoneId,
                    placeWidthOnTop ? "Top" : "Bottom",
                    placeHeightOnLeft ? "Left" : "Right",
                    FtToMm(widthDimOffset),
                    FtToMm(heightDimOffset),
                    createWidthDimensions,
                    createHeightDimensions));
                _window.AppendLog(
                    "[DIM][" + zoneId + "] ZoneHelpers: bottomLeftU=" + DescribeHelper(doc, bottomLeftU) +
                    ", bottomRightU=" + DescribeHelper(doc, bottomRightU) +
                    ", topLeftU=" + DescribeHelper(doc, topLeftU) +
                    ", topRightU=" + DescribeHelper(doc, topRightU) +
                    ", bottomLeftV=" + DescribeHelper(doc, bottomLeftV) +
                    ", bottomRightV=" + DescribeHelper(doc, bottomRightV) +
                    ", topLeftV=" + DescribeHelper(doc, topLeftV) +
                    ", topRightV=" + DescribeHelper(doc, topRightV) + ".");
                _window.AppendLog(
                    "[DIM][" + zoneId + "] GridHelpers: alongV=" + DescribeHelper(doc, gridWidthHelper) +
                    ", alongU=" + DescribeHelper(doc, gridHeightHelper) + ".");
            }

            // This check runs after the helper descriptions are logged, so the log already shows
            // which corner failed before the exception is raised.
            if (widthSideLeft == null || widthSideRight == null || heightSideBottom == null || heightSideTop == null)
                throw new InvalidOperationException("Не удалось создать угловые опоры зоны для размеров.");

            if (createWidthDimensions)
            {
                // The width dimension line runs along U from minU − 140 mm to maxU + 140 mm at
                // widthDimLevel, measured between the two chosen corner references.
                Dimension widthDim = TryCreateLinearDimension(
                    doc,
                    viewPlan,
                    dimensionType,
                    BuildDimensionLineAlongU(localOrigin, axisU, axisV, minU - axisTickDeck, maxU + axisTickDeck, widthDimLevel, elevation),
                    widthSideLeft.Reference,
                    widthSideRight.Reference,
                    zoneId,
                    "SizeWidth");
                TryAppendDimension(result, widthDim);
            }

            if (createHeightDimensions)
            {
                // The height dimension line runs along V from minV − 140 mm to maxV + 140 mm at
                // heightDimLevel.
                Dimension heightDim = TryCreateLinearDimension(
                    doc,
                    viewPlan,
                    dimensionType,
                    BuildDimensionLineAlongV(localOrigin, axisU, axisV, heightDimLevel, minV - axisTickDeck, maxV + axisTickDeck, elevation),
                    heightSideBottom.Reference,
                    heightSideTop.Reference,
                    zoneId,
                    "SizeHeight");
                TryAppendDimension(result, heightDim);
            }

            // An error in this grid-to-zone dimension is caught and logged. The size dimensions
            // already in result are kept, and the height-axis dimension and the visibility step
            // still run.
            if (createWidthDimensions && gridAlongV != null && gridWidthHelper != null && gridWidthHelper.Reference != null)
            {
                try
                {
                    // The zone side nearer the grid is chosen by the offset's sign; it is the left
                    // (minU) side when the offset is ≤ 0.
                    bool bottomIsCloserToVerticalGrid = gridAlongV.SignedOffset <= 0.0;
                    HelperReferenceInfo verticalAnchorHelper = bottomIsCloserToVerticalGrid ? widthSideLeft : widthSideRight;
                    double verticalSegmentStart = bottomIsCloserToVerticalGrid ? minU : maxU;
                    // The span covers both the chosen side and the grid. For example, minU = −2 ft
                    // with an offset of −5 ft runs from −5 − 0.459 ft to −2 + 0.459 ft. It shares
                    // widthDimLevel with the size dimension, so both fall on one line.
                    double axisDimMinU = Math.Min(verticalSegmentStart, gridAlongV.SignedOffset) - axisTickDeck;
                    double axisDimMaxU = Math.Max(verticalSegmentStart, gridAlongV.SignedOffset) + axisTickDeck;
                    Dimension axisWidthDim = TryCreateLinearDimension(
                        doc,
                        viewPlan,
                        dimensionType,
                        BuildDimensionLineAlongU(localOrigin, axisU, axisV, axisDimMinU, axisDimMaxU, widthDimLevel, elevation),
                        gridWidthHelper.Reference,
                        verticalAnchorHelper.Reference,
                        zoneId,
                        "AxisWidth");
                    TryAppendDimension(result, axisWidthDim);
                }
                catch (Exception ex)
                {
                    if (_window != null)
                        _window.AppendLog("[DIM][" + zoneId + "][AxisWidth] Пропуск после ошибки: " + ex.Message);
                }
            }
            else if (_window != null)
            {
                _window.AppendLog("[DIM][" + zoneId + "][AxisWidth] Пропуск: не удалось создать helper-опору оси V.");
            }

            if (createHeightDimensions && gridAlongU != null && gridHeightHelper != null && gridHeightHelper.Reference != null)
            {
                try
                {
                    // This mirrors the width case: an offset ≤ 0 selects the bottom (minV)
                    // reference, otherwise the top one, and the line reuses heightDimLevel.
                    bool leftIsCloserToHorizontalGrid = gridAlongU.SignedOffset <= 0.0;
                    HelperReferenceInfo horizontalAnchorHelper = leftIsCloserToHorizontalGrid ? heightSideBottom : heightSideTop;
                    double horizontalSegmentStart = leftIsCloserToHorizontalGrid ? minV : maxV;
                    double axisDimMinV = Math.Min(horizontalSegmentStart, gridAlongU.SignedOffset) - axisTickDeck;
                    double axisDimMaxV = Math.Max(horizontalSegmentStart, gridAlongU.SignedOffset) + axisTickDeck;
                    Dimension axisHeightDim = TryCreateLinearDimension(
                        doc,
                        viewPlan,
                        dimensionType,
                        BuildDimensionLineAlongV(localOrigin, axisU, axisV, heightDimLevel, axisDimMinV, axisDimMaxV, elevation),
                        gridHeightHelper.Reference,
                        horizontalAnchorHelper.Reference,
                        zoneId,
                        "AxisHeight");
                    TryAppendDimension(result, axisHeightDim);
                }
                catch (Exception ex)
                {
                    if (_window != null)
                        _window.AppendLog("[DIM][" + zoneId + "][AxisHeight] Пропуск после ошибки: " + ex.Message);
                }
            }
            else if (_window != null)
            {
                _window.AppendLog("[DIM][" + zoneId + "][AxisHeight] Пропуск: не удалось создать helper-опору оси U.");
            }

            // Visibility is applied to every dimension appended, including any size dimensions
            // kept after a grid-to-zone dimension failed.
            EnsureDimensionsVisibleInView(doc, viewPlan, result);
            return result;
        }

        /// <summary>
        /// This creates no elements, does not check the dimension type and writes no log. Invalid
        /// or degenerate input returns null instead of throwing.
        /// </summary>
        private DimensionPlacementInfo BuildDimensionPlacementInfo(
            Document doc,
            ViewPlan viewPlan,
            DimensionRequestInfo request)
        {
            if (doc == null || viewPlan == null || request == null || request.Polygon == null || request.Polygon.Count < 3)
                return null;

            // The frame is built exactly as in TryCreateZoneDimensions: a centroid origin, the
            // primary axis, its perpendicular with the BasisY fallback, and the same snap.
            XYZ localOrigin = BuildPolygonCentroidPoint(request.Polygon, request.Elevation);
            XYZ axisU = DeterminePrimaryPolygonAxis(request.Polygon);
            XYZ axisV = new XYZ(-axisU.Y, axisU.X, 0.0);
            if (axisV.GetLength() < 1e-9)
                axisV = XYZ.BasisY;
            else
                axisV = axisV.Normalize();
            SnapToPlanAxes(doc, viewPlan, ref axisU, ref axisV);

            // Grouping and chains compare these bounds across zones, so they are measured from one
            // origin shared by every zone (the plan origin at the zone elevation), not from each
            // zone's centroid. The grids are still searched from the centroid.
            XYZ sharedOrigin = new XYZ(0.0, 0.0, request.Elevation);
            double minU;
            double minV;
            double maxU;
            double maxV;
            GetPolygonBoundsLocal(request.Polygon, sharedOrigin, axisU, axisV, out minU, out minV, out maxU, out maxV);

            double width = maxU - minU;
            double height = maxV - minV;
            // A zero width or height yields null, so callers must skip null placements.
            if (width < 1e-6 || height < 1e-6)
                return null;

            // Both grids are searched from the centroid, while the bounds above are measured from
            // sharedOrigin.
            GridReferenceInfo gridAlongV = FindNearestGridReference(doc, viewPlan, axisV, localOrigin, axisU);
            GridReferenceInfo gridAlongU = FindNearestGridReference(doc, viewPlan, axisU, localOrigin, axisV);

            // These are the same thresholds and factors as in TryCreateZoneDimensions, written as
            // conditionals, so a polygon of a given size gets the same offsets in both methods.
            bool isWidthBig = width <= MmToFt(1800.0);
            bool isHeightBig = height <= MmToFt(1800.0);
            bool isWidthSmall = width <= MmToFt(1200.0);
            double smallHeightMargin = height <= MmToFt(1200.0)
                ? MmToFt(260.0)
                : (isHeightBig ? MmToFt(220.0) : MmToFt(130.0));
            double smallWidthMargin = isWidthSmall
                ? MmToFt(260.0)
                : (isWidthBig ? MmToFt(220.0) : MmToFt(130.0));

            double widthOffsetFactor = isHeightBig ? 2.0 : 1.35;
            double heightOffsetFactor = isWidthBig ? 2.0 : 1.35;
            double widthDimOffset = smallHeightMargin * widthOffsetFactor;
            double heightDimOffset = smallWidthMargin * heightOffsetFactor;

            // LocalOrigin holds the shared origin, not the centroid, so the stored bounds and
            // centres are relative to the plan origin. CenterU and CenterV are bounding-box
            // midpoints. The side flags follow the same sign rules as TryCreateZoneDimensions.
            return new DimensionPlacementInfo
            {
                RequestIndex = request.RequestIndex,
                ZoneId = request.ZoneId,
                Polygon = request.Polygon,
                Elevation = request.Elevation,
                LocalOrigin = sharedOrigin,
                AxisU = axisU,
                AxisV = axisV,
                MinU = minU,
                MinV = minV,
                MaxU = maxU,
                MaxV = maxV,
                Width = width,
                Height = height,
                CenterU = 0.5 * (minU + maxU),
                CenterV = 0.5 * (minV + maxV),
                GridAlongV = gridAlongV,
                GridAlongU = gridAlongU,
                PlaceWidthOnTop = gridAlongU != null ? gridAlongU.SignedOffset > 0.0 : false,
                PlaceHeightOnLeft = gridAlongV != null ? gridAlongV.SignedOffset < 0.0 : false,
                WidthDimOffset = widthDimOffset,
                HeightDimOffset = heightDimOffset
            };
        }

        /// <summary>
        /// Groups placements whose width lines can share one horizontal row. Each group has at
        /// least two members, sorted by MinU and mutually adjacent in sequence, and a placement
        /// belongs to at most one group. Identity is RequestIndex, so two placements with equal
        /// indices count as one. Placements that join no group do not appear in the result at all.
        /// </summary>
        private List<List<DimensionPlacementInfo>> BuildHorizontalDimensionGroups(IList<DimensionPlacementInfo> placements)
        {
            List<List<DimensionPlacementInfo>> groups = new List<List<DimensionPlacementInfo>>();
            if (placements == null || placements.Count == 0)
                return groups;

            HashSet<int> used = new HashSet<int>();
            // In feet, these tolerances are ≈1.476 (centre spread), ≈0.591 (adjacency gap) and
            // ≈0.722 (dimension-line spread).
            double centerTol = MmToFt(450.0);
            double adjacencyTol = MmToFt(180.0);
            double lineTol = MmToFt(220.0);

            // Seeds are visited from the lowest CenterV upward, left to right within equal
            // centres.
            foreach (DimensionPlacementInfo seed in placements
                .OrderBy(x => x.CenterV)
                .ThenBy(x => x.MinU))
            {
                // A seed already placed in a group is skipped. A null entry is also skipped here,
                // and the candidate filter excludes null entries as well.
                if (seed == null || used.Contains(seed.RequestIndex))
                    continue;

                // A candidate must share the seed's side, have a parallel AxisU and the same grid
                // along V, and have its CenterV within 450 mm of the seed's. Zones with no grid
                // compare as int.MinValue, so they match only other grid-less zones. The final
                // test recomputes each width line level as TryCreateZoneDimensions does and
                // requires the two levels to lie within 220 mm. The seed always passes its own
                // test.
                List<DimensionPlacementInfo> candidates = placements
                    .Where(x =>
                        x != null &&
                        !used.Contains(x.RequestIndex) &&
                        x.PlaceWidthOnTop == seed.PlaceWidthOnTop &&
                        AreDirectionsParallel(x.AxisU, seed.AxisU) &&
                        (x.GridAlongV?.Grid?.Id?.IntegerValue ?? int.MinValue) == (seed.GridAlongV?.Grid?.Id?.IntegerValue ?? int.MinValue) &&
                        Math.Abs(x.CenterV - seed.CenterV) <= centerTol &&
                        Math.Abs(
                            (x.PlaceWidthOnTop ? x.MaxV + x.WidthDimOffset : x.MinV - x.WidthDimOffset) -
                            (seed.PlaceWidthOnTop ? seed.MaxV + seed.WidthDimOffset : seed.MinV - seed.WidthDimOffset)) <= lineTol)
                    .OrderBy(x => x.MinU)
                    .ToList();

                // A seed with no partner stays unused and can still join a group found from a
                // later seed.
                if (candidates.Count < 2)
                    continue;

                // The sorted candidates are cut into runs wherever two neighbours are not adjacent
                // within 180 mm. Each run of two or more becomes a group and its members are
                // marked used.
                List<DimensionPlacementInfo> current = new List<DimensionPlacementInfo>();
                foreach (DimensionPlacementInfo item in candidates)
                {
                    if (current.Count == 0)
                    {
                        current.Add(item);
                        continue;
                    }

                    DimensionPlacementInfo prev = current[current.Count - 1];
                    if (!ArePlacementsAdjacentHorizontally(prev, item, adjacencyTol))
                    {
                        if (current.Count >= 2)
                        {
                            foreach (DimensionPlacementInfo value in current)
                                used.Add(value.RequestIndex);
                            groups.Add(current.ToList());
                        }

                        // The item that broke adjacency starts the next run. A single item left
                        // behind from a broken run is not marked used.
                        current.Clear();
                        current.Add(item);
                        continue;
                    }

                    current.Add(item);
                }

                // The last run is checked here, because the loop only emits a run when a later
                // item breaks it.
                if (current.Count >= 2)
                {
                    foreach (DimensionPlacementInfo value in current)
                        used.Add(value.RequestIndex);
                    groups.Add(current.ToList());
                }
            }

            return groups;
        }

        /// <summary>
        /// Mirrors the horizontal grouping for height lines, grouping zones in a column. Seeds are
        /// visited by CenterU then MinV, and candidates are filtered by PlaceHeightOnLeft, the grid
        /// along U and CenterU. Runs are sorted by MinV and split using
        /// ArePlacementsAdjacentVertically, with the same tolerances and the same two-member
        /// minimum.
        /// </summary>
        private List<List<DimensionPlacementInfo>> BuildVerticalDimensionGroups(IList<DimensionPlacementInfo> placements)
        {
            List<List<DimensionPlacementInfo>> groups = new List<List<DimensionPlacementInfo>>();
            if (placements == null || placements.Count == 0)
                return groups;

            HashSet<int> used = new HashSet<int>();
            double centerTol = MmToFt(450.0);
            double adjacencyTol = MmToFt(180.0);
            double lineTol = MmToFt(220.0);

            foreach (DimensionPlacementInfo seed in placements
                .OrderBy(x => x.CenterU)
                .ThenBy(x => x.MinV))
            {
                if (seed == null || used.Contains(seed.RequestIndex))
                    continue;

                // Parallelism is still tested on AxisU, as in the horizontal version. The line
                // test recomputes each height line level (minU − offset on the left, maxU + offset
                // on the right) and requires a spread within 220 mm.
                List<DimensionPlacementInfo> candidates = placements
                    .Where(x =>
                        x != null &&
                        !used.Contains(x.RequestIndex) &&
                        x.PlaceHeightOnLeft == seed.PlaceHeightOnLeft &&
                        AreDirectionsParallel(x.AxisU, seed.AxisU) &&
                        (x.GridAlongU?.Grid?.Id?.IntegerValue ?? int.MinValue) == (seed.GridAlongU?.Grid?.Id?.IntegerValue ?? int.MinValue) &&
                        Math.Abs(x.CenterU - seed.CenterU) <= centerTol &&
                        Math.Abs(
                            (x.PlaceHeightOnLeft ? x.MinU - x.HeightDimOffset : x.MaxU + x.HeightDimOffset) -
                            (seed.PlaceHeightOnLeft ? seed.MinU - seed.HeightDimOffset : seed.MaxU + seed.HeightDimOffset)) <= lineTol)
                    .OrderBy(x => x.MinV)
                    .ToList();

                if (candidates.Count < 2)
                    continue;

                List<DimensionPlacementInfo> current = new List<DimensionPlacementInfo>();
                foreach (DimensionPlacementInfo item in candidates)
                {
                    if (current.Count == 0)
                    {
                        current.Add(item);
                        continue;
                    }

                    DimensionPlacementInfo prev = current[current.Count - 1];
                    // A gap over the adjacency tolerance between vertically consecutive zones ends
                    // the run; runs of two or more become groups.
                    if (!ArePlacementsAdjacentVertically(prev, item, adjacencyTol))
                    {
                        if (current.Count >= 2)
                        {
                            foreach (DimensionPlacementInfo value in current)
                                used.Add(value.RequestIndex);
                            groups.Add(current.ToList());
                        }

                        current.Clear();
                        current.Add(item);
                        continue;
                    }

                    current.Add(item);
                }

                // The final run is emitted here, since the loop emits a run only when a later item
                // breaks it.
                if (current.Count >= 2)
                {
                    foreach (DimensionPlacementInfo value in current)
                        used.Add(value.RequestIndex);
                    groups.Add(current.ToList());
                }
            }

            return groups;
        }
    }
}
