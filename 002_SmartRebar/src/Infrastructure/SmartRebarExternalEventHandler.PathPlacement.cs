/*
 * Decides whether a clipped rebar zone can take one Revit path reinforcement, and creates it if
 * so. TryBuildPathPlacement picks the largest clipped polygon and builds a single path line for it
 * with TryBuildPathCurveChain. It then tests that line against size, cut-away, hole and fill-ratio
 * limits read from the shared _state, writing every measured value into one diagnostic string.
 * TryCreatePathReinforcement creates candidates for each curve direction and spacing side, scores
 * their bounding boxes against the target polygon and keeps only the best one in the document. The
 * other methods turn points, polygons and curves into compact diagnostic text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Clipper2Lib;
using SmartRebar.Models;
using SmartRebar.UI;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Builds one diagnostic line for the JSON contour of a zone. RebarPoint2.Z serves as the
        /// second plan coordinate. Coordinates print with an "m" suffix and the size is multiplied
        /// by 1000 for "mm". Any exception is caught, so a logging call never breaks placement.
        /// </summary>
        private string BuildJsonContourDiagnosticsLine(string stage, RebarLayer layer, RebarZone zone, RebarPoint2[] points)
        {
            try
            {
                // Null layer or zone falls back to "?" and does not throw. An empty point array is
                // reported as "null" instead of calling Min/Max, which would throw on an empty
                // sequence.
                if (points == null || points.Length == 0)
                    return $"DIAG {stage} | layer={layer?.Layer ?? layer?.ModelLayerName ?? "?"} | zone={zone?.Id ?? "?"} | jsonPts=null";

                double minX = points.Min(p => p.X);
                double minY = points.Min(p => p.Z);
                double maxX = points.Max(p => p.X);
                double maxY = points.Max(p => p.Z);
                double centerX = points.Average(p => p.X);
                double centerY = points.Average(p => p.Z);

                return $"DIAG {stage} | layer={layer?.Layer ?? layer?.ModelLayerName ?? "?"} | zone={zone?.Id ?? "?"} | jsonPts={points.Length} | jsonBbox=({minX:F3},{minY:F3})-({maxX:F3},{maxY:F3})m | jsonSize={(maxX - minX) * 1000.0:F0}x{(maxY - minY) * 1000.0:F0}mm | jsonCenter=({centerX:F3},{centerY:F3})m | jsonRaw={FormatJsonPoints(points)}";
            }
            catch (Exception ex)
            {
                return $"DIAG {stage} failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Summarises one plan polygon in metres: point count, absolute area, axis-aligned bounds,
        /// size in mm and centroid. Only null or empty input short-circuits, so 1 or 2 points still
        /// reach the helper methods.
        /// </summary>
        private string BuildPolygonStats(IList<UV> polygon)
        {
            if (polygon == null || polygon.Count == 0) return "null";

            GetPolygonBounds(polygon, out var minX, out var minY, out var maxX, out var maxY);
            var centroid = BuildPolygonCentroidPoint(polygon, 0.0);
            var areaAbs = GetPolygonAreaAbs(polygon);

            return
                $"pts={polygon.Count}, " +
                $"area={SqFtToSqM(areaAbs):F3}m2, " +
                $"bbox=({FtToM(minX):F3},{FtToM(minY):F3})-({FtToM(maxX):F3},{FtToM(maxY):F3})m, " +
                $"size={FtToMm(maxX - minX):F0}x{FtToMm(maxY - minY):F0}mm, " +
                $"center=({FtToM(centroid.X):F3},{FtToM(centroid.Y):F3})m";
        }

        /// <summary>
        /// Joins per-polygon summaries as "#index[...]". Entries with fewer than 3 points print
        /// "#i:null" but keep their index, so positions still match clippedPolys.
        /// </summary>
        private string BuildPolygonsStats(IList<List<UV>> polygons)
        {
            if (polygons == null || polygons.Count == 0) return "none";

            var parts = new List<string>();

            for (var i = 0; i < polygons.Count; i++)
            {
                var polygon = polygons[i];

                if (polygon == null || polygon.Count < 3)
                {
                    parts.Add($"#{i}:null");
                    continue;
                }

                GetPolygonBounds(polygon, out var minX, out var minY, out var maxX, out var maxY);
                var areaAbs = GetPolygonAreaAbs(polygon);

                parts.Add(
                    $"#{i}[pts={polygon.Count},area={SqFtToSqM(areaAbs):F3}m2,size={FtToMm(maxX - minX):F0}x{FtToMm(maxY - minY):F0}mm]");
            }

            return string.Join(", ", parts);
        }

        /// <summary>
        /// Prints the raw JSON points as X and Z with three decimals, numbered from #0.
        /// </summary>
        private string FormatJsonPoints(IList<RebarPoint2> points)
        {
            if (points == null || points.Count == 0) return "none";

            return string.Join(
                "; ",
                points.Select((p, i) => $"#{i}({p.X:F3},{p.Z:F3})m"));
        }

        /// <summary>
        /// Prints plan UV points converted to metres, for example "#0(1.250,0.400)m".
        /// </summary>
        private string FormatUvPoints(IList<UV> points)
        {
            if (points == null || points.Count == 0) return "none";

            return string.Join(
                "; ",
                points.Select((p, i) => $"#{i}({FtToM(p.U):F3},{FtToM(p.V):F3})m"));
        }

        /// <summary>
        /// Prints each curve as its start and end X,Y in metres plus the endpoint distance in mm. A
        /// null entry prints "#i:null" and keeps its index.
        /// </summary>
        private string TryFormatCurves(IList<Curve> curves)
        {
            if (curves == null || curves.Count == 0) return "none";

            var parts = new List<string>();

            for (var i = 0; i < curves.Count; i++)
            {
                var curve = curves[i];

                if (curve == null)
                {
                    parts.Add($"#{i}:null");
                    continue;
                }

                // Z is left out of the text. For a Line the endpoint distance equals its length;
                // for any other curve it is the chord.
                var a = curve.GetEndPoint(0);
                var b = curve.GetEndPoint(1);

                // ВАЖНО: длину считаем вручную, не через curve.Length
                var len = a.DistanceTo(b);

                parts.Add(
                    $"#{i}[({FtToM(a.X):F3},{FtToM(a.Y):F3})->({FtToM(b.X):F3},{FtToM(b.Y):F3})m,len={FtToMm(len):F0}mm]");
            }

            return string.Join(", ", parts);
        }


        /// <summary>
        /// Decides whether the largest clipped piece can become a path reinforcement. Gate order:
        /// curve chain must exist, then min side ≥ 250 mm and max side ≥ 600 mm. A rectangle-like
        /// four-sided piece is then accepted at once, skipping the cut, hole and fill checks.
        /// Otherwise it must pass cut percent, cut area, hole crossing and fill ratio ≥ 0.78. The
        /// diagnostic always holds the measured values, followed by a single "reject=" or "accept="
        /// tag.
        /// </summary>
        private bool TryBuildPathPlacement(
            IList<UV> sourceZonePolygon,
            IList<List<UV>> clippedPolys,
            SlabPlanarGeometry slabGeom,
            XYZ majorDirection,
            out IList<Curve> pathCurves,
            out List<UV> visualPolygon,
            out string diagnostic)
        {
            pathCurves = null;
            visualPolygon = null;
            diagnostic = string.Empty;

            // No path reinforcement type chosen means path placement is switched off for every
            // zone.
            if (_state.SelectedPathReinforcementTypeId == null ||
                _state.SelectedPathReinforcementTypeId == ElementId.InvalidElementId)
            {
                diagnostic = "PathType=none";
                return false;
            }

            if (sourceZonePolygon == null || sourceZonePolygon.Count < 3 || slabGeom == null)
            {
                diagnostic = "bad source polygon or slabGeom";
                return false;
            }

            if (clippedPolys == null || clippedPolys.Count == 0)
            {
                diagnostic = "clippedPolys=empty";
                return false;
            }

            // Only the largest clipped piece is used for the path. The other pieces still count
            // toward clippedArea below.
            var largestIndex = GetLargestPolygonIndex(clippedPolys);
            if (largestIndex < 0 || largestIndex >= clippedPolys.Count)
            {
                diagnostic = "largestIndex=invalid";
                return false;
            }

            var primaryPolygon = clippedPolys[largestIndex];
            if (primaryPolygon == null || primaryPolygon.Count < 3)
            {
                diagnostic = "primaryPolygon<3";
                return false;
            }

            var sourceArea = GetPolygonAreaAbs(sourceZonePolygon);
            if (sourceArea <= 1e-9)
            {
                diagnostic = "sourceArea<=0";
                return false;
            }

            var clippedArea = GetTotalPolygonAreaAbs(clippedPolys);
            // Cut area is source minus the summed clipped areas, clamped at 0. Example: source 10
            // ft², pieces totalling 8 ft² give cut 2 ft², which is 20 %. Clipped pieces larger
            // than the source give cut 0 instead of a negative value.
            var cutArea = Math.Max(0.0, sourceArea - clippedArea);
            var cutAreaM2 = SqFtToSqM(cutArea);
            var cutPercent = Math.Max(0.0, Math.Min(100.0, cutArea / sourceArea * 100.0));

            var cutLimitPercent = Math.Max(0, _state.PathAreaCutoffPercent); // сейчас это поле реально % lost
            var cutAreaLimitM2 = Math.Max(0.0, _state.PathCutAreaThresholdSqM);
            // The stricter of the two mm limits applies, since a hole must exceed the larger value
            // to count.
            var holeLimitMm = Math.Max(_state.OpeningsIgnoreThresholdMm, _state.PathOpeningsUseThresholdMm);

            // Holes are tested against the unclipped source polygon, not the clipped piece.
            var hasBigHoleCrossing =
                HasIntersectingHoleLargerThanThreshold(sourceZonePolygon, slabGeom, holeLimitMm);

            // Copied before any gate, so the caller receives the visual polygon even when the
            // method returns false.
            visualPolygon = primaryPolygon.ToList();

            // Runs before any rejection so that fill ratio, side lengths and curves are always
            // available for the diagnostic line.
            var hasCurveChain =
                TryBuildPathCurveChain(
                    primaryPolygon,
                    slabGeom.Elevation,
                    majorDirection,
                    out pathCurves,
                    out var fillRatio,
                    out var minSideFt,
                    out var maxSideFt);

            var isRect4 = IsRectangleLikeFourSided(primaryPolygon, out var rectDiag);

            diagnostic =
                $"srcArea={SqFtToSqM(sourceArea):F3}m2; " +
                $"clippedArea={SqFtToSqM(clippedArea):F3}m2; " +
                $"cutArea={cutAreaM2:F3}m2; " +
                $"cut={cutPercent:F2}%; " +
                $"cutLimit={cutLimitPercent}%; " +
                $"cutAreaLimit={cutAreaLimitM2:F3}m2; " +
                $"holeLimit={holeLimitMm}mm; " +
                $"hasBigHole={(hasBigHoleCrossing ? "yes" : "no")}; " +
                $"fill={fillRatio:F3}; " +
                $"minSide={FtToMm(minSideFt):F0}mm; " +
                $"maxSide={FtToMm(maxSideFt):F0}mm; " +
                $"rect4={(isRect4 ? "yes" : "no")}; " +
                $"rectDiag={rectDiag}; " +
                $"major=({majorDirection?.X ?? 0:F3},{majorDirection?.Y ?? 0:F3}); " +
                $"curves={TryFormatCurves(pathCurves)}";

            // Each rejection appends its reason and returns false. Only the first failing gate is
            // reported.
            if (!hasCurveChain)
            {
                diagnostic += "; reject=curve-chain";
                return false;
            }

            if (FtToMm(minSideFt) < 250.0)
            {
                diagnostic += "; reject=min-side";
                return false;
            }

            if (FtToMm(maxSideFt) < 600.0)
            {
                diagnostic += "; reject=max-side";
                return false;
            }

            // Here the rectangle test overrides the cut-percent, cut-area, big-hole and fill-ratio
            // limits, while the side-length limits above still apply.
            if (isRect4)
            {
                diagnostic += "; override=rect4; accept=path";
                return true;
            }

            if (cutPercent > cutLimitPercent)
            {
                diagnostic += "; reject=cut-percent";
                return false;
            }

            if (cutAreaM2 > cutAreaLimitM2)
            {
                diagnostic += "; reject=cut-area";
                return false;
            }

            if (hasBigHoleCrossing)
            {
                diagnostic += "; reject=big-hole";
                return false;
            }

            // A fill ratio of 1.0 means the polygon fills its bounding box in the major-direction
            // frame. A right triangle gives 0.5 and is rejected.
            if (fillRatio < 0.78)
            {
                diagnostic += "; reject=fill-ratio";
                return false;
            }

            diagnostic += "; accept=path";
            return true;
        }
        /// <summary>
        /// Treats a polygon as a rectangle when, after normalising, it has exactly 4 corners, every
        /// pair of adjacent edges has |cos| ≤ 0.12, and each pair of opposite edges has |cos| ≥
        /// 0.985. That is about 83–97° between neighbours and at most about 10° between opposite
        /// sides. The dot products and edge lengths are returned in the diagnostic.
        /// </summary>
        private bool IsRectangleLikeFourSided(IList<UV> polygon, out string diagnostic)
        {
            diagnostic = string.Empty;

            // Collinear extra vertices are not removed, so a rectangle with a point in the middle
            // of one edge has 5 corners and fails here.
            var corners = NormalizeRectangleCandidatePolygon(polygon);
            if (corners.Count != 4)
            {
                diagnostic = "corners!=" + corners.Count.ToString(CultureInfo.InvariantCulture);
                return false;
            }

            var dirs = new XYZ[4];
            var lens = new double[4];

            for (var i = 0; i < 4; i++)
            {
                var a = corners[i];
                var b = corners[(i + 1) % 4];

                var v = new XYZ(b.U - a.U, b.V - a.V, 0.0);
                var len = v.GetLength();
                // An edge under 1e-6 cannot be turned into a unit direction; this also avoids
                // dividing by zero.
                if (len < 1e-6)
                {
                    diagnostic = "edgeTooShort";
                    return false;
                }

                dirs[i] = v / len;
                lens[i] = len;
            }

            // Absolute values make the test independent of polygon winding and edge direction.
            var d01 = Math.Abs(dirs[0].DotProduct(dirs[1]));
            var d12 = Math.Abs(dirs[1].DotProduct(dirs[2]));
            var d23 = Math.Abs(dirs[2].DotProduct(dirs[3]));
            var d30 = Math.Abs(dirs[3].DotProduct(dirs[0]));

            var d02 = Math.Abs(dirs[0].DotProduct(dirs[2]));
            var d13 = Math.Abs(dirs[1].DotProduct(dirs[3]));

            diagnostic = FormattableString.Invariant(
                $"dotAdj=({d01:F3},{d12:F3},{d23:F3},{d30:F3}); dotOpp=({d02:F3},{d13:F3}); len=({FtToMm(lens[0]):F0},{FtToMm(lens[1]):F0},{FtToMm(lens[2]):F0},{FtToMm(lens[3]):F0})mm");

            var adjacentOk =
                d01 <= 0.12 &&
                d12 <= 0.12 &&
                d23 <= 0.12 &&
                d30 <= 0.12;

            var oppositeOk =
                d02 >= 0.985 &&
                d13 >= 0.985;

            return adjacentOk && oppositeOk;
        }

        /// <summary>
        /// Copies the points and drops nulls, any point within 1e-6 of the one kept before it, and
        /// a closing point that repeats the first. Example: a closed 5-point rectangle loop becomes
        /// 4 corners.
        /// </summary>
        private List<UV> NormalizeRectangleCandidatePolygon(IList<UV> polygon)
        {
            var result = new List<UV>();
            if (polygon == null) return result;

            foreach (var p in polygon)
            {
                if (p == null) continue;

                if (result.Count == 0 ||
                    !AreUvPointsClose(result[result.Count - 1], p, 1e-6))
                {
                    result.Add(new UV(p.U, p.V));
                }
            }

            if (result.Count > 1 && AreUvPointsClose(result[0], result[result.Count - 1], 1e-6))
                result.RemoveAt(result.Count - 1);

            return result;
        }

        /// <summary>
        /// Compares squared distance with squared tolerance, which avoids a square root. A null
        /// point never counts as close.
        /// </summary>
        private bool AreUvPointsClose(UV a, UV b, double tol)
        {
            if (a == null || b == null) return false;

            var du = a.U - b.U;
            var dv = a.V - b.V;
            return (du * du + dv * dv) <= tol * tol;
        }

        /// <summary>
        /// Adds absolute areas, so winding direction does not matter. Entries with fewer than 3
        /// points are skipped.
        /// </summary>
        private double GetTotalPolygonAreaAbs(IList<List<UV>> polygons)
        {
            if (polygons == null || polygons.Count == 0) return 0.0;

            var total = 0.0;

            foreach (var polygon in polygons)
            {
                if (polygon == null || polygon.Count < 3) continue;
                total += GetPolygonAreaAbs(polygon);
            }

            return total;
        }

        /// <summary>
        /// Returns true as soon as one slab hole overlaps the zone and its larger axis-aligned side
        /// exceeds thresholdMm. Holes with fewer than 3 points are ignored.
        /// </summary>
        private bool HasIntersectingHoleLargerThanThreshold(
    IList<UV> zonePolygon,
    SlabPlanarGeometry slabGeom,
    int thresholdMm)
        {
            foreach (var hole in slabGeom.HoleLoops)
            {
                if (hole == null || hole.Points == null || hole.Points.Count < 3) continue;

                var intersects = DoPolygonsIntersect(zonePolygon, hole.Points);
                if (!intersects) continue;

                var maxDimMm = GetLoopMaxDimensionMm(hole.Points);
                if (maxDimMm > thresholdMm) return true;
            }

            return false;
        }

        /// <summary>
        /// Uses Clipper2 intersection with the NonZero fill rule and 6 decimal places of precision.
        /// Any returned path counts as overlap.
        /// </summary>
        private bool DoPolygonsIntersect(IList<UV> a, IList<UV> b)
        {
            var subject = new PathsD { ToPathD(a) };
            var clip = new PathsD { ToPathD(b) };

            var intersection = Clipper.Intersect(
                subject,
                clip,
                FillRule.NonZero,
                6);

            return intersection != null && intersection.Count > 0;
        }

        private PathD ToPathD(IList<UV> pts)
        {
            var path = new PathD();
            foreach (var p in pts)
                path.Add(new PointD(p.U, p.V));
            return path;
        }

        /// <summary>
        /// Larger of the axis-aligned width and height in mm. Example: a 300×800 mm hole gives 800.
        /// </summary>
        private double GetLoopMaxDimensionMm(IList<UV> polygon)
        {
            GetPolygonBounds(polygon, out var minX, out var minY, out var maxX, out var maxY);
            return Math.Max(FtToMm(maxX - minX), FtToMm(maxY - minY));
        }

        /// <summary>
        /// Builds one straight path line at the slab elevation in a frame aligned to the major
        /// direction. Side lengths are assigned before the degenerate check, so they still reach
        /// the diagnostic when the method returns false.
        /// </summary>
        private bool TryBuildPathCurveChain(
    IList<UV> polygon,
    double elevation,
    XYZ majorDirection,
    out IList<Curve> pathCurves,
    out double fillRatio,
    out double minSideFt,
    out double maxSideFt)
        {
            pathCurves = null;
            fillRatio = 0.0;
            minSideFt = 0.0;
            maxSideFt = 0.0;

            // axisX is the major direction in plan, or global X when none is given. axisY is axisX
            // turned 90° counter-clockwise.
            var axisX = NormalizePlanDirection(majorDirection) ?? XYZ.BasisX;
            var axisY = new XYZ(-axisX.Y, axisX.X, 0.0);

            if (axisY.GetLength() < 1e-9)
                axisY = XYZ.BasisY;

            axisY = axisY.Normalize();

            var axisU = axisX;
            if (axisU.GetLength() < 1e-9)
                axisU = XYZ.BasisX;

            axisU = axisU.Normalize();

            // axisY is passed as the first axis, so minU/maxU measure along the perpendicular of
            // the major direction and minV/maxV measure along it. Example: major = X and a 4×2 ft
            // rectangle from the origin give lenU = 2 and lenV = 4.
            GetProjectedBounds(polygon, axisY, axisU, out var minU, out var minV, out var maxU, out var maxV);

            var lenU = maxU - minU;
            var lenV = maxV - minV;

            minSideFt = Math.Min(lenU, lenV);
            maxSideFt = Math.Max(lenU, lenV);

            // A polygon with no width in either direction fails here and leaves fillRatio at 0.
            if (lenU < 1e-6 || lenV < 1e-6)
                return false;

            var bboxArea = lenU * lenV;
            var polygonArea = GetPolygonAreaAbs(polygon);
            fillRatio = bboxArea <= 1e-9 ? 0.0 : polygonArea / bboxArea;

            var vStar = minV;

            // The line runs along the perpendicular axis from minU to maxU at the smallest
            // coordinate on the major axis. In the 4×2 example it goes from (0,0) to (0,2).
            var startUv = ProjectLocal(axisY, axisU, minU, vStar);
            var endUv = ProjectLocal(axisY, axisU, maxU, vStar);

            var start = new XYZ(startUv.U, startUv.V, elevation);
            var end = new XYZ(endUv.U, endUv.V, elevation);

            if (start.DistanceTo(end) < 1e-6)
                return false;

            pathCurves = new List<Curve>
    {
        Line.CreateBound(start, end)
    };

            return true;
        }

        /// <summary>
        /// Takes plan dot products of each point with two axes, ignoring Z. An empty polygon leaves
        /// min at MaxValue and max at MinValue, which makes the lengths in the caller negative.
        /// </summary>
        private void GetProjectedBounds(
            IList<UV> polygon,
            XYZ axisU,
            XYZ axisV,
            out double minU,
            out double minV,
            out double maxU,
            out double maxV)
        {
            minU = double.MaxValue;
            minV = double.MaxValue;
            maxU = double.MinValue;
            maxV = double.MinValue;

            foreach (var p in polygon)
            {
                var u = p.U * axisU.X + p.V * axisU.Y;
                var v = p.U * axisV.X + p.V * axisV.Y;

                if (u < minU) minU = u;
                if (u > maxU) maxU = u;
                if (v < minV) minV = v;
                if (v > maxV) maxV = v;
            }
        }

        /// <summary>
        /// Inverse of the projection: u steps along axisU and v steps along axisV, giving plan X,Y.
        /// </summary>
        private UV ProjectLocal(XYZ axisU, XYZ axisV, double u, double v)
        {
            return new UV(
                (axisU.X * u) + (axisV.X * v),
                (axisU.Y * u) + (axisV.Y * v));
        }

        /// <summary>
        /// Creates path reinforcement for every curve variant and both spacing directions, so up to
        /// 4 candidates. Each is scored and only the lowest score stays in the document. Other
        /// candidates are deleted, and failures while deleting are ignored. The hook type is used
        /// for both hooks. If nothing succeeds, the first exception is thrown, or a generic one
        /// when Create only returned null.
        /// </summary>
        private PathReinforcement TryCreatePathReinforcement(
            Document doc,
            ViewPlan viewPlan,
            Element host,
            IList<Curve> pathCurves,
            IList<UV> targetPolygon,
            ElementId pathTypeId,
            ElementId barTypeId,
            ElementId hookTypeId)
        {
            if (pathCurves == null || pathCurves.Count == 0)
                throw new InvalidOperationException("Недостаточно кривых для создания PathReinforcement.");

            if (viewPlan == null)
                throw new InvalidOperationException("Активный план вида не найден для создания PathReinforcement.");

            Exception lastError = null;
            PathReinforcement bestPath = null;
            var bestScore = double.MaxValue;

            var curveVariants = BuildPathCurveVariants(pathCurves);

            foreach (var curveChain in curveVariants)
            {
                foreach (bool spacingDirection in new[] { false, true })
                {
                    PathReinforcement candidate = null;

                    try
                    {
                        candidate = PathReinforcement.Create(
                            doc,
                            host,
                            curveChain,
                            spacingDirection,
                            pathTypeId,
                            barTypeId,
                            hookTypeId,
                            hookTypeId);

                        if (candidate == null)
                        {
                            continue;
                        }

                        // Regeneration comes before scoring so the bounding box reflects the new
                        // element.
                        doc.Regenerate();
                        var score = EvaluatePathCandidateScore(candidate, viewPlan, targetPolygon);

                        // Strict comparison: on a tie the earlier candidate stays and the new one
                        // is deleted.
                        if (score < bestScore)
                        {
                            if (bestPath != null &&
                                bestPath.Id != candidate.Id)
                            {
                                try
                                {
                                    doc.Delete(bestPath.Id);
                                }
                                catch
                                {
                                }
                            }

                            bestPath = candidate;
                            bestScore = score;
                        }
                        else
                        {
                            try
                            {
                                doc.Delete(candidate.Id);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A candidate that threw during regeneration or scoring is removed so it
                        // does not stay in the model.
                        if (candidate != null)
                        {
                            try
                            {
                                doc.Delete(candidate.Id);
                            }
                            catch
                            {
                            }
                        }

                        if (lastError == null)
                            lastError = ex;
                    }
                }
            }

            if (bestPath != null)
            {
                doc.Regenerate();
                return bestPath;
            }

            throw lastError ?? new InvalidOperationException(
                "PathReinforcement.Create вернул null.");
        }

        /// <summary>
        /// Returns the chain as given, then its reverse: curve order reversed and each curve
        /// flipped. Lines are rebuilt from swapped endpoints; other curves use CreateReversed. The
        /// reverse is added only if its endpoints differ from the original.
        /// </summary>
        private IList<IList<Curve>> BuildPathCurveVariants(IList<Curve> pathCurves)
        {
            var variants = new List<IList<Curve>>
            {
                pathCurves.ToList()
            };

            var reversed = new List<Curve>();

            for (var i = pathCurves.Count - 1; i >= 0; i--)
            {
                var curve = pathCurves[i];
                var line = curve as Line;

                if (line != null)
                {
                    reversed.Add(
                        Line.CreateBound(
                            line.GetEndPoint(1),
                            line.GetEndPoint(0)));
                    continue;
                }

                reversed.Add(curve.CreateReversed());
            }

            if (!AreCurveChainsEquivalent(variants[0], reversed))
                variants.Add(reversed);

            return variants;
        }

        /// <summary>
        /// Chains match when they have the same count and each pair has start and end points within
        /// 1e-6 at the same index.
        /// </summary>
        private bool AreCurveChainsEquivalent(
            IList<Curve> a,
            IList<Curve> b)
        {
            if (a == null || b == null || a.Count != b.Count) return false;

            for (var i = 0; i < a.Count; i++)
            {
                var aStart = a[i].GetEndPoint(0);
                var aEnd = a[i].GetEndPoint(1);
                var bStart = b[i].GetEndPoint(0);
                var bEnd = b[i].GetEndPoint(1);

                if (aStart.DistanceTo(bStart) > 1e-6) return false;
                if (aEnd.DistanceTo(bEnd) > 1e-6) return false;
            }

            return true;
        }

        /// <summary>
        /// Lower is better. The score sums the four corner offsets of the candidate's bounding box
        /// from the target bounds, twice the box area difference, and twice the centre distance.
        /// Example: target 0..4×0..2, box 0..4×0..2.5 gives 0.5 + 2×2 + 2×0.25 = 5.0. Missing input
        /// or no bounding box scores MaxValue.
        /// </summary>
        private double EvaluatePathCandidateScore(
            PathReinforcement candidate,
            ViewPlan viewPlan,
            IList<UV> targetPolygon)
        {
            if (candidate == null || targetPolygon == null || targetPolygon.Count < 3)
                return double.MaxValue;

            // Uses the view-specific box first, then the model box.
            var candidateBox = candidate.get_BoundingBox(viewPlan) ?? candidate.get_BoundingBox(null);
            if (candidateBox == null)
                return double.MaxValue;

            GetPolygonBounds(targetPolygon, out var targetMinX, out var targetMinY, out var targetMaxX, out var targetMaxY);

            var score = 0.0;

            score += Math.Abs(candidateBox.Min.X - targetMinX);
            score += Math.Abs(candidateBox.Min.Y - targetMinY);
            score += Math.Abs(candidateBox.Max.X - targetMaxX);
            score += Math.Abs(candidateBox.Max.Y - targetMaxY);

            // Both areas are floored at 1e-9 so degenerate bounds still produce a finite score.
            var targetArea = Math.Max(1e-9, (targetMaxX - targetMinX) * (targetMaxY - targetMinY));
            var candidateArea = Math.Max(
                1e-9,
                (candidateBox.Max.X - candidateBox.Min.X) * (candidateBox.Max.Y - candidateBox.Min.Y));

            score += Math.Abs(targetArea - candidateArea) * 2.0;

            var targetCenter = new XYZ(
                (targetMinX + targetMaxX) * 0.5,
                (targetMinY + targetMaxY) * 0.5,
                0.0);

            var candidateCenter = new XYZ(
                (candidateBox.Min.X + candidateBox.Max.X) * 0.5,
                (candidateBox.Min.Y + candidateBox.Max.Y) * 0.5,
                0.0);

            score += targetCenter.DistanceTo(candidateCenter) * 2.0;
            return score;
        }
    }
}
