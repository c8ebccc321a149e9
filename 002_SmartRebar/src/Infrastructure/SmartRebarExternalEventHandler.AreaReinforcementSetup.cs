/*
 * Configures one Revit AreaReinforcement so that exactly one of its four layers (top/bottom ×
 * major/minor) is in use, and provides the planar geometry and logging helpers used while
 * generating it. A LayerGenerationMapping is resolved to a slot flag and then to that slot's
 * built-in parameters. ConfigureAreaReinforcementInstance writes the target slot, regenerates,
 * switches off the other three, regenerates again and stamps the Mark. The polygon helpers build
 * boundary curves, centroids, areas and tag positions from UV zone outlines. The diagnostics
 * methods build text lines only when VerboseGeometryDiagnostics is on and pass them to _window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Structure;
using SmartRebar.Models;
using SmartRebar.UI;

namespace SmartRebar.Infrastructure
{
    /// <summary>
    /// Основной внешний обработчик плагина.
    /// </summary>
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Turns a mapping into four flags, at most one of them true. Any face other than Top is
        /// treated as bottom and any direction other than Major as minor, so a non-null mapping
        /// always sets exactly one flag.
        /// </summary>
        private void ResolveActiveSlot(LayerGenerationMapping mapping, out bool topMajor, out bool topMinor, out bool bottomMajor, out bool bottomMinor)
        {
            // All four start false, so a null mapping returns with no slot chosen.
            topMajor = false; topMinor = false; bottomMajor = false; bottomMinor = false;
            if (mapping == null) return;
            if (mapping.Face == ReinforcementFaceKind.Top)
            {
                if (mapping.Direction == ReinforcementDirectionKind.Major) topMajor = true;
                else topMinor = true;
            }
            else
            {
                if (mapping.Direction == ReinforcementDirectionKind.Major) bottomMajor = true;
                else bottomMinor = true;
            }
        }
        /// <summary>
        /// Sets bar type, spacing and hook for the mapping's slot, turns the other slots off and
        /// appends a slot summary to Mark. The element's Document is used for regeneration, so the
        /// caller must already be inside an open transaction.
        /// </summary>
        private void ConfigureAreaReinforcementInstance(AreaReinforcement area, RebarZone zone, ElementId barTypeId, ElementId hookTypeId, LayerGenerationMapping mapping)
        {
            if (area == null) throw new ArgumentNullException(nameof(area));
            if (zone == null) throw new ArgumentNullException(nameof(zone));
            if (mapping == null) throw new ArgumentNullException(nameof(mapping));

            // Both a null id and InvalidElementId are rejected, because the target slot must get a
            // real bar type.
            if (barTypeId == null || barTypeId == ElementId.InvalidElementId)
                throw new InvalidOperationException("Не задан RebarBarType для AreaReinforcement.");

            // A zero or negative step is rejected before conversion, since spacing is written
            // directly into the slot parameter.
            if (zone.SelectedStepMm <= 0)
            {
                throw new InvalidOperationException(
                    $"Некорректный шаг армирования у зоны {zone.Id ?? "<null>"}: {zone.SelectedStepMm} мм.");
            }

            Document doc = area.Document;
            if (doc == null) throw new InvalidOperationException("AreaReinforcement не принадлежит документу Revit.");

            // The zone step is stored in millimetres and converted with MmToFt before it is
            // written to the spacing parameter.
            double spacingFeet = MmToFt(zone.SelectedStepMm);

            // 1. Определяем целевой слот
            ResolveTargetSlotParameters(mapping, out BuiltInParameter targetActiveBip, out BuiltInParameter targetBarBip, out BuiltInParameter targetSpacingBip, out BuiltInParameter targetHookBip, out string targetSlot);

            // 2. Сначала активируем целевой слот полностью
            ApplyAreaSlot(area, targetActiveBip, targetBarBip, targetSpacingBip, targetHookBip, barTypeId, spacingFeet, hookTypeId);
            
            // The target is switched on before the other slots are switched off, so its layer is
            // already active when the rest are cleared; regenerating here lets any reaction by
            // Revit to the new layer take effect before the element is checked again.
            doc.Regenerate();
            // After regeneration the element may no longer be in the document, so it is looked up
            // again by id and a missing element aborts the whole configuration with a message
            // naming the slot and the zone.
            if (doc.GetElement(area.Id) == null)
            {
                throw new InvalidOperationException("Revit удалил AreaReinforcement после активации целевого слота " + targetSlot + ". Zone=" + (zone.Id ?? "<null>") + ".");
            }

            // 3. Отключаем остальные слоты
            foreach (var otherBip in GetOtherActiveSlotParameters(targetActiveBip))
            {
                // Only the active flag of each other slot is set to 0; their bar type, spacing and
                // hook values stay untouched.
                ClearAreaSlot(area, otherBip, BuiltInParameter.INVALID, BuiltInParameter.INVALID, BuiltInParameter.INVALID);
            }
            
            // A second regeneration and existence check cover the case where switching layers off
            // removes the element.
            doc.Regenerate();
            if (doc.GetElement(area.Id) == null)
            {
                throw new InvalidOperationException(
                    "Revit удалил AreaReinforcement после отключения неактивных слотов. Zone=" + (zone.Id ?? "<null>") + "; Slot=" + targetSlot + ".");
            }

            // 4. Подпишем Mark
            Parameter markParam = area.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
            // Mark is only written when the parameter exists and is editable; otherwise
            // configuration still counts as done.
            if (markParam != null && !markParam.IsReadOnly)
            {
                string prev = markParam.AsString() ?? string.Empty;
                string append = $" | Slot={targetSlot} | Ø{zone.SelectedDiameterMm} | Step={zone.SelectedStepMm} | Config=TargetSlotActive_OthersOff";
                // An empty Mark gets a fresh "SmartRebar" prefix. A non-empty Mark gets the
                // summary only if it does not already contain the Config marker, so repeated calls
                // on the same element do not keep appending.
                if (string.IsNullOrWhiteSpace(prev))
                    markParam.Set($"SmartRebar{append}");
                else if (!prev.Contains("Config=TargetSlotActive_OthersOff"))
                    markParam.Set(prev + append);
            }
        }
        /// <summary>
        /// Maps the single flag from ResolveActiveSlot to the four parameter ids of that slot:
        /// active flag, bar type, spacing and hook type. The slot name is returned for messages and
        /// the Mark.
        /// </summary>
        private void ResolveTargetSlotParameters(LayerGenerationMapping mapping, out BuiltInParameter activeBip, out BuiltInParameter barTypeBip, out BuiltInParameter spacingBip, out BuiltInParameter hookTypeBip, out string slotName)
        {
            if (mapping == null) throw new ArgumentNullException(nameof(mapping));
            // The final else throws only if no flag is set; with the null check above that cannot
            // come from ResolveActiveSlot, whose non-null result always picks one slot.
            ResolveActiveSlot(mapping, out bool t1, out bool t2, out bool b1, out bool b2);
            if (t1)
            {
                activeBip = BuiltInParameter.REBAR_ARRAY_USE_TOP_MAJOR_RE;
                barTypeBip = BuiltInParameter.REBAR_ARRAY_TOP_MAJOR_REBAR_BAR_TYPE;
                spacingBip = BuiltInParameter.REBAR_ARRAY_TOP_MAJOR_SPACING;
                hookTypeBip = BuiltInParameter.REBAR_ARRAY_TOP_MAJOR_HOOK_TYPE;
                slotName = "TopMajor";
            }
            else if (t2)
            {
                activeBip = BuiltInParameter.REBAR_ARRAY_USE_TOP_MINOR_RE;
                barTypeBip = BuiltInParameter.REBAR_ARRAY_TOP_MINOR_REBAR_BAR_TYPE;
                spacingBip = BuiltInParameter.REBAR_ARRAY_TOP_MINOR_SPACING;
                hookTypeBip = BuiltInParameter.REBAR_ARRAY_TOP_MINOR_HOOK_TYPE;
                slotName = "TopMinor";
            }
            else if (b1)
            {
                activeBip = BuiltInParameter.REBAR_ARRAY_USE_BOTTOM_MAJOR_RE;
                barTypeBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MAJOR_REBAR_BAR_TYPE;
                spacingBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MAJOR_SPACING;
                hookTypeBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MAJOR_HOOK_TYPE;
                slotName = "BottomMajor";
            }
            else if (b2)
            {
                activeBip = BuiltInParameter.REBAR_ARRAY_USE_BOTTOM_MINOR_RE;
                barTypeBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MINOR_REBAR_BAR_TYPE;
                spacingBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MINOR_SPACING;
                hookTypeBip = BuiltInParameter.REBAR_ARRAY_BOTTOM_MINOR_HOOK_TYPE;
                slotName = "BottomMinor";
            }
            else throw new InvalidOperationException("Не удалось определить целевой слот армирования.");
        }

        /// <summary>
        /// Yields the active-flag parameters of the three slots other than the target, in the fixed
        /// order top major, top minor, bottom major, bottom minor.
        /// </summary>
        private IEnumerable<BuiltInParameter> GetOtherActiveSlotParameters(BuiltInParameter targetActiveBip)
        {
            var allActiveBips = new[] {
                BuiltInParameter.REBAR_ARRAY_USE_TOP_MAJOR_RE,
                BuiltInParameter.REBAR_ARRAY_USE_TOP_MINOR_RE,
                BuiltInParameter.REBAR_ARRAY_USE_BOTTOM_MAJOR_RE,
                BuiltInParameter.REBAR_ARRAY_USE_BOTTOM_MINOR_RE
            };
            foreach (var bip in allActiveBips)
            {
                if (bip != targetActiveBip) yield return bip;
            }
        }
        private int BoolToRevitInt(bool value) => value ? 1 : 0;
        /// <summary>
        /// Switches a slot off through its active flag alone; the other parameter arguments are
        /// accepted but not written.
        /// </summary>
        private void ClearAreaSlot(Element area, BuiltInParameter activeBip, BuiltInParameter barTypeBip, BuiltInParameter spacingBip, BuiltInParameter hookTypeBip)
        {
            if (area == null) return;
            SetIntParam(area, activeBip, 0);
        }
        /// <summary>
        /// Writes a whole slot; each setter quietly skips a parameter that is missing, read-only or
        /// of another storage type, so a partly written slot raises no error here.
        /// </summary>
        private void ApplyAreaSlot(Element area, BuiltInParameter activeBip, BuiltInParameter barTypeBip, BuiltInParameter spacingBip, BuiltInParameter hookTypeBip, ElementId barTypeId, double spacingFeet, ElementId hookTypeId)
        {
            SetIntParam(area, activeBip, 1);
            SetElementIdParam(area, barTypeBip, barTypeId);
            SetDoubleParam(area, spacingBip, spacingFeet);
            // Without a usable hook id the hook parameter is explicitly reset to InvalidElementId,
            // so a hook left from an earlier run is cleared.
            if (hookTypeId != null && hookTypeId != ElementId.InvalidElementId)
                SetElementIdParam(area, hookTypeBip, hookTypeId);
            else
                SetElementIdParam(area, hookTypeBip, ElementId.InvalidElementId);
        }
        /// <summary>
        /// Each setter checks StorageType before Set, so a parameter id pointing at another kind of
        /// value is ignored rather than written with the wrong type.
        /// </summary>
        private void SetIntParam(Element e, BuiltInParameter bip, int value)
        {
            if (e == null) return; Parameter p = e.get_Parameter(bip);
            if (p != null && !p.IsReadOnly && p.StorageType == StorageType.Integer) p.Set(value);
        }
        private void SetDoubleParam(Element e, BuiltInParameter bip, double value)
        {
            if (e == null) return; Parameter p = e.get_Parameter(bip);
            if (p != null && !p.IsReadOnly && p.StorageType == StorageType.Double) p.Set(value);
        }
        private void SetElementIdParam(Element e, BuiltInParameter bip, ElementId value)
        {
            if (e == null) return; Parameter p = e.get_Parameter(bip);
            if (p != null && !p.IsReadOnly && p.StorageType == StorageType.ElementId) p.Set(value ?? ElementId.InvalidElementId);
        }
        /// <summary>
        /// Computes a unit direction in the XY plane for the layer's bars. The zone angle takes
        /// priority over the layer angle.
        /// </summary>
        private XYZ BuildMajorDirection(RebarLayer layer, RebarZone zone, double previewRotationRad, LayerGenerationMapping mapping)
        {
            double angleDeg = 0.0;
            if (zone != null) angleDeg = zone.AngleDeg;
            else if (layer != null) angleDeg = layer.AngleDeg;

            // Minor bars run perpendicular to major ones: a zone at 30° with a Minor mapping gives
            // 120°, then the preview rotation in radians is added.
            if (mapping != null && mapping.Direction == ReinforcementDirectionKind.Minor)
            {
                angleDeg += 90.0;
            }

            double angleRad = angleDeg * Math.PI / 180.0 + previewRotationRad;
            var dir = new XYZ(Math.Cos(angleRad), Math.Sin(angleRad), 0.0);
            // If the computed vector has near-zero length, global X is returned instead of
            // normalising it.
            if (dir.GetLength() < 1e-9) return XYZ.BasisX;
            return dir.Normalize();
        }

        /// <summary>
        /// Builds a flat closed loop of lines at the given elevation from a UV outline; fewer than
        /// three points give an empty list.
        /// </summary>
        private IList<Curve> BuildClosedCurvesFromPolygon(List<UV> poly, double elevation)
        {
            var result = new List<Curve>();
            if (poly == null || poly.Count < 3) return result;

            // Works on a copy so the caller's list is not changed by the vertex removal below.
            var pts = new List<UV>(poly);

            // !!! КРИТИЧНО: если полигон уже замкнут (первая == последняя), удаляем последнюю
            if (pts.Count > 1)
            {
                // A repeated closing point would produce a zero-length segment when the loop wraps
                // from the last point back to the first.
                UV first = pts[0];
                UV last = pts[pts.Count - 1];
                double dist = Math.Sqrt((first.U - last.U) * (first.U - last.U) + (first.V - last.V) * (first.V - last.V));
                if (dist < 1e-9)
                {
                    pts.RemoveAt(pts.Count - 1);
                }
            }

            // Removing the closing point can leave fewer than three points, which cannot form an
            // area.
            if (pts.Count < 3) return result;

            // The modulo index wraps the last point back to the first, so n points give n segments
            // and the loop closes without a stored duplicate.
            for (int i = 0; i < pts.Count; i++)
            {
                UV a = pts[i];
                UV b = pts[(i + 1) % pts.Count];

                var p1 = new XYZ(a.U, a.V, elevation);
                var p2 = new XYZ(b.U, b.V, elevation);

                // Consecutive coincident points are skipped because a bound line needs two
                // distinct ends.
                if (p1.DistanceTo(p2) < 1e-9) continue;
                result.Add(Line.CreateBound(p1, p2));
            }

            return result;
        }
        /// <summary>
        /// Returns the area centroid by the shoelace formula. For the square
        /// (0,0),(1,0),(1,1),(0,1) the cross terms sum to 2 and cx, cy to 3, giving 3/(3·2) = 0.5
        /// on both axes.
        /// </summary>
        private XYZ BuildPolygonCentroidPoint(IList<UV> poly, double elevation)
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            if (poly.Count < 3) throw new InvalidOperationException("Недостаточно точек для размещения метки.");

            double cross = 0.0;
            double cx = 0.0;
            double cy = 0.0;

            // cross accumulates twice the signed area. Its sign follows the winding, and because
            // the same sign also appears in cx and cy it cancels in the division, so clockwise and
            // counter-clockwise outlines give the same point.
            for (int i = 0; i < poly.Count; i++)
            {
                UV a = poly[i];
                UV b = poly[(i + 1) % poly.Count];
                double cr = a.U * b.V - b.U * a.V;
                cross += cr;
                cx += (a.U + b.U) * cr;
                cy += (a.V + b.V) * cr;
            }

            // For a degenerate outline (collinear points or zero area) the division would blow up,
            // so the plain vertex average is used instead.
            if (Math.Abs(cross) < 1e-9)
            {
                double avgX = poly.Average(p => p.U);
                double avgY = poly.Average(p => p.V);
                return new XYZ(avgX, avgY, elevation);
            }

            double x = cx / (3.0 * cross);
            double y = cy / (3.0 * cross);
            return new XYZ(x, y, elevation);
        }
        /// <summary>
        /// Axis-aligned bounds over all vertices; an empty polygon throws rather than returning
        /// meaningless values.
        /// </summary>
        private void GetPolygonBounds(IList<UV> poly, out double minX, out double minY, out double maxX, out double maxY)
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            if (poly.Count == 0) throw new InvalidOperationException("Пустой полигон зоны.");
            minX = poly.Min(p => p.U);
            minY = poly.Min(p => p.V);
            maxX = poly.Max(p => p.U);
            maxY = poly.Max(p => p.V);
        }
        /// <summary>
        /// Unsigned area from the same shoelace sum, halved; the unit square gives |2|·0.5 = 1.
        /// </summary>
        private double GetPolygonAreaAbs(IList<UV> poly)
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            if (poly.Count < 3) return 0.0;

            double cross = 0.0;
            for (int i = 0; i < poly.Count; i++)
            {
                UV a = poly[i];
                UV b = poly[(i + 1) % poly.Count];
                cross += a.U * b.V - b.U * a.V;
            }
            return Math.Abs(cross) * 0.5;
        }
        /// <summary>
        /// Returns the index of the largest piece with at least three points, or -1 when none
        /// qualifies. On equal areas the first piece wins because the comparison is strict.
        /// </summary>
        private int GetLargestPolygonIndex(IList<List<UV>> clippedPolygons)
        {
            if (clippedPolygons == null) throw new ArgumentNullException(nameof(clippedPolygons));

            int bestIndex = -1;
            double bestArea = -1.0;

            for (int i = 0; i < clippedPolygons.Count; i++)
            {
                List<UV> p = clippedPolygons[i];
                if (p == null || p.Count < 3) continue;

                double area = GetPolygonAreaAbs(p);
                if (area > bestArea)
                {
                    bestArea = area;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }
        /// <summary>
        /// Chooses which clipped piece of a zone to use. A piece containing the source zone's
        /// centroid wins, largest first; otherwise the piece whose centroid lies nearest that
        /// centroid; otherwise the largest piece.
        /// </summary>
        private int GetCenterPreferredPolygonIndex(IList<List<UV>> clippedPolygons, IList<UV> sourceZonePolygon)
        {
            if (clippedPolygons == null) throw new ArgumentNullException(nameof(clippedPolygons));
            if (sourceZonePolygon == null) throw new ArgumentNullException(nameof(sourceZonePolygon));

            // Only X and Y of the centroid matter here, so elevation is passed as zero.
            XYZ sourceCenter = BuildPolygonCentroidPoint(sourceZonePolygon, 0.0);

            int bestInsideIndex = -1;
            double bestInsideArea = -1.0;

            int bestNearestIndex = -1;
            double bestNearestDist = double.MaxValue;
            double bestNearestArea = -1.0;

            for (int i = 0; i < clippedPolygons.Count; i++)
            {
                List<UV> p = clippedPolygons[i];
                if (p == null || p.Count < 3) continue;

                double area = GetPolygonAreaAbs(p);
                // Pieces with practically no area are skipped, so slivers left by clipping cannot
                // be chosen by either rule.
                if (area <= 1e-09) continue;

                // Containing pieces end their iteration here and are never considered for the
                // nearest rule.
                if (IsPointInsidePolygon(p, new UV(sourceCenter.X, sourceCenter.Y)))
                {
                    if (area > bestInsideArea)
                    {
                        bestInsideArea = area;
                        bestInsideIndex = i;
                    }

                    continue;
                }

                XYZ c = BuildPolygonCentroidPoint(p, 0.0);

                double dx = c.X - sourceCenter.X;
                double dy = c.Y - sourceCenter.Y;
                double dist = Math.Sqrt(dx * dx + dy * dy);

                // Distances within 1e-9 count as a tie, and a tie goes to the larger piece; for
                // example two pieces both 2.0 away, of area 3 and 5, resolve to the area-5 piece.
                bool better =
                    dist < bestNearestDist - 1e-9 ||
                    (Math.Abs(dist - bestNearestDist) <= 1e-9 && area > bestNearestArea);

                if (better)
                {
                    bestNearestDist = dist;
                    bestNearestArea = area;
                    bestNearestIndex = i;
                }
            }

            if (bestInsideIndex >= 0)
                return bestInsideIndex;

            if (bestNearestIndex >= 0)
                return bestNearestIndex;

            // Reached only when every piece was skipped as null, short or near-zero area; it then
            // returns a small piece if any has three points, otherwise -1.
            return GetLargestPolygonIndex(clippedPolygons);
        }
        /// <summary>
        /// Even-odd ray test: a ray from the point towards +U flips the inside flag on each edge it
        /// crosses. For the unit square and point (0.5,0.5) only the edge at U=1 lies to the right,
        /// so the flag flips once and the result is true.
        /// </summary>
        private bool IsPointInsidePolygon(IList<UV> polygon, UV point)
        {
            if (polygon == null) throw new ArgumentNullException(nameof(polygon));
            if (point == null) throw new ArgumentNullException(nameof(point));
            if (polygon.Count < 3) return false;

            bool inside = false;

            // j trails i by one, starting at the last vertex, so the pair (last, first) closes the
            // polygon without a duplicated point.
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                UV pi = polygon[i];
                UV pj = polygon[j];

                // The first test takes only edges that straddle the point's V, with one end
                // strictly above and one not, so a vertex lying exactly on the ray is counted
                // once. The second test checks that the crossing's U lies right of the point.
                bool intersects =
                    ((pi.V > point.V) != (pj.V > point.V)) &&
                    (point.U < (pj.U - pi.U) * (point.V - pi.V) / ((pj.V - pi.V) + 1e-12) + pi.U);

                if (intersects)
                    inside = !inside;
            }

            return inside;
        }
        /// <summary>
        /// Limits value to the range [minValue, maxValue]; a value below the minimum returns the
        /// minimum, one above the maximum returns the maximum.
        /// </summary>
        private double Clamp(double value, double minValue, double maxValue)
        {
            if (value < minValue) return minValue;
            if (value > maxValue) return maxValue;
            return value;
        }
        /// <summary>
        /// Picks the tag head position to the right of the zone and above or below it. The source
        /// outline is preferred over the clipped one so the tag follows the zone as drawn.
        /// </summary>
        private XYZ BuildAreaTagHeadPoint(
            IList<UV> clippedPolygon,
            IList<UV> sourceZonePolygon,
            double elevation,
            bool placeAbove)
        {
            if (clippedPolygon == null) throw new ArgumentNullException(nameof(clippedPolygon));

            IList<UV> poly = sourceZonePolygon ?? clippedPolygon;

            GetPolygonBounds(poly, out double minX, out double minY, out double maxX, out double maxY);

            double w = Math.Max(0.0, maxX - minX);
            double h = Math.Max(0.0, maxY - minY);

            XYZ center = BuildPolygonCentroidPoint(poly, elevation);

            // A configured offset of zero or less falls back to 900 mm.
            int tagOffsetMm = _state.AreaTagRightOffsetMm > 0 ? _state.AreaTagRightOffsetMm : 900;
            double minHorizontalOffset = MmToFt(tagOffsetMm);
            
            // Vertical lift is 12% of the zone height, held between 90 and 220 mm: a 1000 mm tall
            // zone lifts 120 mm, a 3000 mm one is capped at 220 mm.
            double lift = Clamp(h * 0.12, MmToFt(90), MmToFt(220));
            // With the default 900 mm offset this gives 585 mm, never less than 250 mm.
            double horizontalOffset = Math.Max(minHorizontalOffset * 0.65, MmToFt(250));
            double anchoredInset = MmToFt(110);

            // The tag sits at least the full offset beyond the right edge, and also at least
            // horizontalOffset right of the centroid, whichever is further.
            double x = Math.Max(maxX + minHorizontalOffset, center.X + horizontalOffset);

            // Above places it past the top edge plus lift and at least 110 mm above the centroid,
            // whichever is higher; below mirrors this beneath the bottom edge.
            double y = placeAbove
                ? Math.Max(maxY + lift, center.Y + anchoredInset)
                : Math.Min(minY - lift, center.Y - anchoredInset);

            return new XYZ(x, y, elevation);
        }
        /// <summary>
        /// Sends a summary line and, when present, the JSON contour, source points and each clipped
        /// piece's points to the window log. Nothing is logged unless VerboseGeometryDiagnostics is
        /// on.
        /// </summary>
        private void AppendDetailedZoneLogs(
            string stage,
            RebarLayer layer,
            RebarZone zone,
            RebarZoneContour contour,
            IList<UV> sourceZonePolygon,
            IList<List<UV>> clippedPolys,
            double rotation,
            SlabPlanarGeometry slabGeom,
            string extra)
        {
            if (!VerboseGeometryDiagnostics) return;

            _window?.AppendLog(BuildZoneDiagnosticsLine(
                stage,
                layer,
                zone,
                sourceZonePolygon,
                clippedPolys,
                rotation,
                slabGeom,
                extra));

            // The JSON contour line is skipped when the contour has no corners.
            if (contour?.CornersXZ != null && contour.CornersXZ.Length > 0)
            {
                _window?.AppendLog(BuildJsonContourDiagnosticsLine(stage + "-JSON", layer, zone, contour.CornersXZ));
            }

            if (sourceZonePolygon != null && sourceZonePolygon.Count > 0)
            {
                _window?.AppendLog(
                    $"DIAG {stage}-SRC-PTS | layer={layer?.Layer ?? layer?.ModelLayerName ?? "?"} | zone={zone?.Id ?? "?"} | pts={FormatUvPoints(sourceZonePolygon)}");
            }

            if (clippedPolys != null && clippedPolys.Count > 0)
            {
                // Each clipped piece gets its own line with its index, so a single piece can be
                // matched to the summary's clippedCount.
                for (int i = 0; i < clippedPolys.Count; i++)
                {
                    List<UV> p = clippedPolys[i];
                    _window?.AppendLog(
                        $"DIAG {stage}-CLIP-PTS | layer={layer?.Layer ?? layer?.ModelLayerName ?? "?"} | zone={zone?.Id ?? "?"} | clip#{i}={FormatUvPoints(p)}");
                }
            }
        }
        /// <summary>
        /// Builds one summary line for a zone: angle, rotation, source and clipped statistics, cut
        /// percentage, slab loop counts and an extra note.
        /// </summary>
        private string BuildZoneDiagnosticsLine(
            string stage,
            RebarLayer layer,
            RebarZone zone,
            IList<UV> sourceZonePolygon,
            IList<List<UV>> clippedPolys,
            double rotation,
            SlabPlanarGeometry slabGeom,
            string extra)
        {
            // Any exception while formatting is caught and turned into a "failed" line, so
            // diagnostics cannot interrupt generation.
            try
            {
                var sb = new StringBuilder();

                string layerToken = layer?.Layer ?? layer?.ModelLayerName ?? "?";
                string zoneToken = zone?.Id ?? "?";
                double zoneAngleDeg = zone != null ? zone.AngleDeg : 0.0;

                sb.Append(
                    $"DIAG {stage} | layer={layerToken} | zone={zoneToken} | angle={zoneAngleDeg:F2}° | rot={RadToDeg(rotation):F2}°");

                if (sourceZonePolygon != null && sourceZonePolygon.Count >= 3)
                    sb.Append(" | src=" + BuildPolygonStats(sourceZonePolygon));

                if (clippedPolys != null)
                {
                    sb.Append($" | clippedCount={clippedPolys.Count}");
                    sb.Append(" | clipped=" + BuildPolygonsStats(clippedPolys));

                    // Cut percentage is the share of source area lost to clipping, held between 0
                    // and 100: source 10 and clipped 7.5 give 25%, and a clipped total larger than
                    // the source gives 0%.
                    double srcArea = (sourceZonePolygon != null && sourceZonePolygon.Count >= 3)
                        ? GetPolygonAreaAbs(sourceZonePolygon)
                        : 0.0;
                    double clipArea = GetTotalPolygonAreaAbs(clippedPolys);
                    // A source with no area reports 0% instead of dividing by zero.
                    double cutPct = srcArea <= 1e-9
                        ? 0.0
                        : Math.Max(0.0, Math.Min(100.0, ((srcArea - clipArea) / srcArea) * 100.0));

                    sb.Append($" | cut={cutPct:F2}%");
                }

                if (slabGeom != null)
                {
                    // Point totals sum every loop, counting null loops or point lists as zero.
                    int outerPtsCount = slabGeom.OuterLoops?.Sum(loop => loop?.Points?.Count ?? 0) ?? 0;
                    int holePtsCount = slabGeom.HoleLoops?.Sum(loop => loop?.Points?.Count ?? 0) ?? 0;

                    sb.Append(
                        $" | slabOuterLoops={slabGeom.OuterLoops?.Count ?? 0} | slabOuterPts={outerPtsCount} | slabHoles={slabGeom.HoleLoops?.Count ?? 0} | slabHolePts={holePtsCount}");

                    // The extra centroid analysis is added only when clipping produced no pieces
                    // at all, where it shows whether the zone lies outside the slab or inside an
                    // opening.
                    if (clippedPolys == null || clippedPolys.Count == 0)
                    {
                        string emptyClipDiag = BuildEmptyClipDiagnostics(sourceZonePolygon, slabGeom);
                        if (!string.IsNullOrWhiteSpace(emptyClipDiag))
                            sb.Append(" | " + emptyClipDiag);
                    }
                }

                if (!string.IsNullOrWhiteSpace(extra))
                    sb.Append(" | " + extra);

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "DIAG " + stage + " failed: " + ex.Message;
            }
        }
        /// <summary>
        /// Reports where the source zone's centroid falls relative to the slab: inside any outer
        /// loop, inside any hole, and how many holes contain it, plus the source bounds.
        /// Coordinates are converted with FtToM and labelled in metres.
        /// </summary>
        private string BuildEmptyClipDiagnostics(IList<UV> sourceZonePolygon, SlabPlanarGeometry slabGeom)
        {
            try
            {
                if (sourceZonePolygon == null || sourceZonePolygon.Count < 3 || slabGeom == null)
                    return string.Empty;

                XYZ sourceCenter = BuildPolygonCentroidPoint(sourceZonePolygon, 0.0);
                UV sourceCenterUv = new UV(sourceCenter.X, sourceCenter.Y);

                // Loops that are null or have fewer than three points are skipped before the
                // point-in-polygon test, which would otherwise throw on null.
                int outerContainCount = slabGeom.OuterLoops?.Count(loop =>
                    loop != null &&
                    loop.Points != null &&
                    loop.Points.Count >= 3 &&
                    IsPointInsidePolygon(loop.Points, sourceCenterUv)) ?? 0;

                int holeContainCount = slabGeom.HoleLoops?.Count(loop =>
                    loop != null &&
                    loop.Points != null &&
                    loop.Points.Count >= 3 &&
                    IsPointInsidePolygon(loop.Points, sourceCenterUv)) ?? 0;

                GetPolygonBounds(sourceZonePolygon, out double minX, out double minY, out double maxX, out double maxY);

                // holeContainCount above 1 means the centroid lies in overlapping hole loops; the
                // yes/no fields only say whether the count is non-zero.
                return string.Format(
                    "srcCenter=({0:F3},{1:F3})m | srcCenterInOuter={2} | srcCenterInHole={3} | holeContainCount={4} | srcBbox=({5:F3},{6:F3})-({7:F3},{8:F3})m",
                    FtToM(sourceCenter.X),
                    FtToM(sourceCenter.Y),
                    outerContainCount > 0 ? "yes" : "no",
                    holeContainCount > 0 ? "yes" : "no",
                    holeContainCount,
                    FtToM(minX), FtToM(minY), FtToM(maxX), FtToM(maxY));
            }
            catch (Exception ex)
            {
                // Errors are returned as a tagged fragment so the calling summary line still
                // prints.
                return "emptyClipDiagFailed=" + ex.Message;
            }
        }
    }
}
