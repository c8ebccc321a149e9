/*
 * Finishes path and area reinforcement that has already been created, working from plan polygons
 * in UV. For path reinforcement it writes spacing, slab face and hook types onto the path and its
 * RebarInSystem bars, and can set the primary bar length from the polygon's extent along a major
 * direction. For both systems it places tags and span symbols from polygon-derived points and
 * stamps a "SmartRebar | ..." comment on the system and every dependent bar. Tag and symbol types
 * and the As1–As4 mappings come from the shared _state, and diagnostics go to _window only when
 * VerboseGeometryDiagnostics is on. Before placing a tag or symbol, its family type is activated
 * and the document regenerated.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using SmartRebar.Infrastructure;
using SmartRebar.Models;
using SmartRebar.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Clipper2Lib;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Converts the zone step from millimetres to internal feet once and uses that value for
        /// both the path spacing and each bar's spacing. The slab face is applied next, and then
        /// every dependent RebarInSystem is given layout rule 2, the same spacing, and one hook
        /// type at both ends. Missing or read-only parameters are skipped silently by the Set
        /// helpers, so this method never fails on a parameter the element lacks.
        /// </summary>
        private void ConfigurePathReinforcementInstance(PathReinforcement path, RebarZone zone, ElementId barTypeId, ElementId hookTypeId, LayerGenerationMapping mapping)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (zone == null) throw new ArgumentNullException(nameof(zone));

            Document doc = path.Document;
            // Dependent bar ids are gathered once, before any parameter is written. Each id is
            // then resolved again inside the loop.
            IList<ElementId> rebarIds = path.GetDependentElements(new ElementClassFilter(typeof(RebarInSystem)));
            double targetSpacingInternal = MmToFt(zone.SelectedStepMm);

            SetDoubleParameter(path.get_Parameter(BuiltInParameter.PATH_REIN_SPACING), targetSpacingInternal);
            TryApplyPathSlabFace(path, mapping);

            foreach (ElementId rebarId in rebarIds)
            {
                // Ids that no longer resolve to a RebarInSystem are skipped instead of aborting
                // the loop.
                if (!(doc.GetElement(rebarId) is RebarInSystem rebar)) continue;

                SetIntegerParameter(rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_LAYOUT_RULE), 2);
                SetDoubleParameter(rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_BAR_SPACING), targetSpacingInternal);
                // A null hookTypeId reaches SetElementIdParameter and is written as
                // InvalidElementId, which clears the hook at both ends.
                SetElementIdParameter(rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_START_TYPE), hookTypeId);
                SetElementIdParameter(rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_HOOK_END_TYPE), hookTypeId);
            }

            if (VerboseGeometryDiagnostics)
            {
                Parameter spacingParam = path.get_Parameter(BuiltInParameter.PATH_REIN_SPACING);
                // The unit-formatted AsValueString is preferred. If it returns null, the raw feet
                // value is converted to millimetres and printed with no decimals.
                string spacingText = spacingParam == null ? "<null>" : spacingParam.AsValueString() ?? FtToMm(spacingParam.AsDouble()).ToString("F0");
                Parameter faceParam = path.get_Parameter(BuiltInParameter.PATH_REIN_FACE_SLAB);
                string faceText = faceParam?.AsInteger().ToString() ?? "<null>";
                _window?.AppendLog($"DIAG PATH-CONFIG | pathId={path.Id.IntegerValue} | targetFace={mapping?.Face.ToString() ?? "?"} | PATH_REIN_FACE_SLAB={faceText} | targetStep={zone.SelectedStepMm}mm | spacing={spacingText}");
            }
        }

        /// <summary>
        /// Writes the computed length into PATH_REIN_LENGTH_1 only when the polygon has at least 3
        /// vertices and the length exceeds 1e-6 ft. Any exception is swallowed and is logged only
        /// in verbose mode, so a failure here never stops generation.
        /// </summary>
        private void TryApplyPathPrimaryBarLength(PathReinforcement path, IList<UV> targetPolygon, XYZ majorDirection)
        {
            if (path == null || targetPolygon == null || targetPolygon.Count < 3) return;

            try
            {
                double primaryLengthInternal = ComputePathPrimaryBarLength(targetPolygon, majorDirection);
                if (primaryLengthInternal <= 1e-6) return;

                Parameter lengthParam = path.get_Parameter(BuiltInParameter.PATH_REIN_LENGTH_1);
                if (lengthParam != null && !lengthParam.IsReadOnly && lengthParam.StorageType == StorageType.Double)
                {
                    lengthParam.Set(primaryLengthInternal);
                    if (VerboseGeometryDiagnostics)
                    {
                        _window?.AppendLog($"DIAG PATH-LENGTH-SET | pathId={path.Id.IntegerValue} | targetLength={FtToMm(primaryLengthInternal):F0}mm | param={BuiltInParameter.PATH_REIN_LENGTH_1}");
                    }
                }
                else if (VerboseGeometryDiagnostics)
                {
                    _window?.AppendLog($"DIAG PATH-LENGTH-SET | pathId={path.Id.IntegerValue} | targetLength={FtToMm(primaryLengthInternal):F0}mm | paramMissingOrReadonly=PATH_REIN_LENGTH_1");
                }
            }
            catch (Exception ex)
            {
                if (VerboseGeometryDiagnostics) _window?.AppendLog($"DIAG PATH-LENGTH-SET failed | pathId={path.Id.IntegerValue} | {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the polygon's extent along the plan major axis as reported by
        /// GetProjectedBounds. If that extent is degenerate, it falls back to the shorter side of
        /// the UV bounding box. Returns 0 for null input or fewer than 3 vertices.
        /// </summary>
        private double ComputePathPrimaryBarLength(IList<UV> polygon, XYZ majorDirection)
        {
            if (polygon == null || polygon.Count < 3) return 0.0;

            // A null result from NormalizePlanDirection, or a zero-length one, falls back to the X
            // axis, so the axes below are always defined.
            XYZ majorAxis = NormalizePlanDirection(majorDirection) ?? XYZ.BasisX;
            if (majorAxis.GetLength() < 1e-9) majorAxis = XYZ.BasisX;
            majorAxis = majorAxis.Normalize();

            // The minor axis is the major axis rotated 90° counterclockwise in plan. For example,
            // major (1,0,0) gives minor (0,1,0), and major (0,1,0) gives minor (-1,0,0). If the
            // major axis has no XY component, the minor axis falls back to the Y axis.
            XYZ minorAxis = new XYZ(-majorAxis.Y, majorAxis.X, 0.0);
            if (minorAxis.GetLength() < 1e-9) minorAxis = XYZ.BasisY;
            minorAxis = minorAxis.Normalize();

            GetProjectedBounds(polygon, minorAxis, majorAxis, out double minMinor, out double minMajor, out double maxMinor, out double maxMajor);
            double major = maxMajor - minMajor;
            // Fallback example: with UV bounds U 0..10 and V 0..4, a near-zero major extent makes
            // the method return Math.Min(10, 4) = 4.
            if (major > 1e-6) return major;

            GetPolygonBounds(polygon, out double minU, out double minV, out double maxU, out double maxV);
            return Math.Min(maxU - minU, maxV - minV);
        }

        /// <summary>
        /// Each of the three Set helpers writes only when the parameter exists, is writable and has
        /// the matching storage type; otherwise it does nothing. This lets callers pass
        /// get_Parameter results straight in without checking them.
        /// </summary>
        private void SetIntegerParameter(Parameter parameter, int value)
        {
            if (parameter != null && !parameter.IsReadOnly && parameter.StorageType == StorageType.Integer)
                parameter.Set(value);
        }

        private void SetDoubleParameter(Parameter parameter, double value)
        {
            if (parameter != null && !parameter.IsReadOnly && parameter.StorageType == StorageType.Double)
                parameter.Set(value);
        }

        private void SetElementIdParameter(Parameter parameter, ElementId value)
        {
            if (parameter != null && !parameter.IsReadOnly && parameter.StorageType == StorageType.ElementId)
                parameter.Set(value ?? ElementId.InvalidElementId);
        }

        /// <summary>
        /// Returns null when no path tag type is selected, and throws when the selected id is not a
        /// FamilySymbol in this document. If IndependentTag.Create returns null, this method also
        /// returns null instead of throwing, unlike the area variant. The tag head is positioned
        /// only when a tag was created.
        /// </summary>
        private IndependentTag TryCreatePathReinforcementTag(Document doc, ViewPlan viewPlan, PathReinforcement path,
            IList<UV> clippedPolygon, IList<UV> sourceZonePolygon, double elevation, bool placeAbove)
        {
            ElementId tagTypeId = _state.SelectedPathReinforcementTagTypeId;
            if (tagTypeId == null || tagTypeId == ElementId.InvalidElementId) return null;
            if (!(doc.GetElement(tagTypeId) is FamilySymbol tagType)) throw new InvalidOperationException("Выбранный тип метки PathReinforcement не найден в документе.");
            if (!tagType.IsActive)
            {
                // An inactive family symbol is activated and the document regenerated before
                // IndependentTag.Create uses it.
                tagType.Activate();
                doc.Regenerate();
            }
            // The anchor is the centroid of the clipped polygon, or of the source zone when the
            // clipped polygon is null. These fallbacks test only for null, not for an empty list.
            XYZ tagPoint = BuildPolygonCentroidPoint(clippedPolygon ?? sourceZonePolygon, elevation);
            IList<UV> headPolygon = sourceZonePolygon ?? clippedPolygon;
            XYZ headPosition = BuildAreaTagHeadPoint(clippedPolygon ?? headPolygon, headPolygon, elevation, placeAbove);
            // Creates the tag with a leader and horizontal orientation. The head position is set
            // afterwards, so the leader runs from the centroid anchor to the head point.
            IndependentTag newTag = IndependentTag.Create(doc, tagType.Id, viewPlan.Id, new Reference(path), true, TagOrientation.Horizontal, tagPoint);
            if (newTag != null) newTag.TagHeadPosition = headPosition;
            return newTag;
        }

        /// <summary>
        /// Places a path span symbol at the UV bounding-box centre of the clipped polygon, or of
        /// the source zone when that is unusable. Returns null when no symbol type is selected,
        /// throws when the selected id is not a FamilySymbol, and activates the type before use.
        /// </summary>
        private PathReinSpanSymbol TryCreatePathReinforcementSpanSymbol(Document doc, ViewPlan viewPlan, PathReinforcement path,
            IList<UV> clippedPolygon, IList<UV> sourceZonePolygon, double elevation)
        {
            ElementId symbolTypeId = _state.SelectedPathReinforcementSpanSymbolTypeId;
            if (symbolTypeId == null || symbolTypeId == ElementId.InvalidElementId) return null;
            if (!(doc.GetElement(symbolTypeId) is FamilySymbol symbolType)) throw new InvalidOperationException("Выбранный тип обозначения PathReinforcement не найден в документе.");
            if (!symbolType.IsActive)
            {
                symbolType.Activate();
                doc.Regenerate();
            }
            // Passing sourceZonePolygon ?? clippedPolygon means a null source zone falls back to
            // the clipped polygon inside BuildSpanSymbolPlacementPoint.
            XYZ symbolPoint = BuildSpanSymbolPlacementPoint(clippedPolygon, sourceZonePolygon ?? clippedPolygon, elevation);
            return PathReinSpanSymbol.Create(doc, viewPlan.Id, new LinkElementId(path.Id), symbolPoint, symbolType.Id);
        }

        /// <summary>
        /// Writes 1 to PATH_REIN_FACE_SLAB for the Bottom face and 0 for any other face, including
        /// a null mapping. Exceptions are swallowed and logged only in verbose mode.
        /// </summary>
        private void TryApplyPathSlabFace(PathReinforcement path, LayerGenerationMapping mapping)
        {
            if (path == null) return;

            try
            {
                int faceValue = mapping != null && mapping.Face == ReinforcementFaceKind.Bottom ? 1 : 0;
                Parameter faceParam = path.get_Parameter(BuiltInParameter.PATH_REIN_FACE_SLAB);
                SetIntegerParameter(faceParam, faceValue);
            }
            catch (Exception ex)
            {
                if (VerboseGeometryDiagnostics) _window?.AppendLog($"DIAG PATH-FACE-SET failed | pathId={path.Id.IntegerValue} | {ex.Message}");
            }
        }

        /// <summary>
        /// Every missing input is rendered as "?". For example, mode "Path", layer As1, zone "Z1",
        /// diameter 12, step 200 and a Bottom mapping give "SmartRebar | Mode=Path | Layer=As1 |
        /// Zone=Z1 | Ø12 шаг 200 | Target=Bottom/" followed by the mapping's direction name.
        /// </summary>
        private string BuildGeneratedReinforcementComment(string mode, RebarLayer layer, RebarZone zone, LayerGenerationMapping mapping)
        {
            string layerLabel = BuildSmartRebarLayerLabel(layer, mapping);
            string zoneId = zone?.Id ?? "?";
            string diameterText = zone != null ? zone.SelectedDiameterMm.ToString() : "?";
            string stepText = zone != null ? zone.SelectedStepMm.ToString() : "?";
            string targetFace = mapping != null ? mapping.Face.ToString() : "?";
            string targetDirection = mapping != null ? mapping.Direction.ToString() : "?";
            return "SmartRebar | Mode=" + mode + " | Layer=" + layerLabel + " | Zone=" + zoneId + " | Ø" + diameterText + " шаг " + stepText + " | Target=" + targetFace + "/" + targetDirection;
        }

        /// <summary>
        /// Resolves the label in priority order: first by reference identity with the four _state
        /// mappings (an equal but separate mapping object does not match), then by a
        /// ModelLayerIndex of 1 to 4, then by the layer name. Anything else yields "?".
        /// </summary>
        private string BuildSmartRebarLayerLabel(RebarLayer layer, LayerGenerationMapping mapping)
        {
            if (ReferenceEquals(mapping, _state.As1Mapping)) return "As1";
            if (ReferenceEquals(mapping, _state.As2Mapping)) return "As2";
            if (ReferenceEquals(mapping, _state.As3Mapping)) return "As3";
            if (ReferenceEquals(mapping, _state.As4Mapping)) return "As4";

            if (layer != null && layer.ModelLayerIndex >= 1 && layer.ModelLayerIndex <= 4)
                return "As" + layer.ModelLayerIndex.ToString();

            // Layer is used whenever it is non-null, even if empty, and ModelLayerName is read
            // only when Layer is null. The comparison ignores case, so "as3" becomes "As3".
            string rawLayer = layer?.Layer ?? layer?.ModelLayerName ?? string.Empty;
            if (rawLayer.Equals("As1", StringComparison.OrdinalIgnoreCase)) return "As1";
            if (rawLayer.Equals("As2", StringComparison.OrdinalIgnoreCase)) return "As2";
            if (rawLayer.Equals("As3", StringComparison.OrdinalIgnoreCase)) return "As3";
            if (rawLayer.Equals("As4", StringComparison.OrdinalIgnoreCase)) return "As4";
            return "?";
        }

        /// <summary>
        /// Writes to the instance Comments parameter only when it is a writable string. Blank
        /// comments are ignored and any exception is swallowed.
        /// </summary>
        private void TryWriteComment(Element element, string comment)
        {
            if (element == null || string.IsNullOrWhiteSpace(comment)) return;
            try
            {
                Parameter commentParam = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                if (commentParam != null && !commentParam.IsReadOnly && commentParam.StorageType == StorageType.String)
                    commentParam.Set(comment);
            }
            catch { }
        }

        /// <summary>
        /// Copies the same comment onto every dependent RebarInSystem, so schedules of individual
        /// bars carry the same tag as their parent system. Errors are swallowed so metadata can
        /// never break generation.
        /// </summary>
        private void TryWriteCommentToRebarInSystemChildren(Element parent, string comment)
        {
            if (parent == null || string.IsNullOrWhiteSpace(comment)) return;
            try
            {
                Document doc = parent.Document;
                if (doc == null) return;
                IList<ElementId> dependentIds = parent.GetDependentElements(new ElementClassFilter(typeof(RebarInSystem)));
                if (dependentIds == null || dependentIds.Count == 0) return;
                foreach (ElementId depId in dependentIds)
                {
                    if (!(doc.GetElement(depId) is RebarInSystem rebar)) continue;
                    TryWriteComment(rebar, comment);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds the comment with mode "Path" and stamps it on the path reinforcement and all of
        /// its dependent bars.
        /// </summary>
        private void TryWriteGeneratedMetadata(PathReinforcement path, RebarLayer layer, RebarZone zone, LayerGenerationMapping mapping)
        {
            if (path == null) return;
            try
            {
                string comment = BuildGeneratedReinforcementComment("Path", layer, zone, mapping);
                TryWriteComment(path, comment);
                TryWriteCommentToRebarInSystemChildren(path, comment);
            }
            catch { }
        }

        /// <summary>
        /// Runs only in verbose mode. It logs every parameter of the path, then the parameters of
        /// only the first dependent bar, both under a shared header naming the layer and zone.
        /// Failures are logged rather than rethrown.
        /// </summary>
        private void AppendPathParameterDump(Document doc, PathReinforcement path, RebarZone zone, RebarLayer layer)
        {
            if (!VerboseGeometryDiagnostics || doc == null || path == null) return;
            try
            {
                string header = "DIAG PATH-PARAMS | layer=" + (layer?.Layer ?? layer?.ModelLayerName ?? "?") + " | zone=" + (zone?.Id ?? "?");
                _window?.AppendLog(header + " | path=" + FormatElementParameters(path));
                IList<ElementId> ids = path.GetDependentElements(new ElementClassFilter(typeof(RebarInSystem)));
                if (ids != null && ids.Count > 0)
                {
                    if (doc.GetElement(ids[0]) is RebarInSystem rebar)
                    {
                        _window?.AppendLog(header + " | firstRebar=" + FormatElementParameters(rebar));
                    }
                }
            }
            catch (Exception ex) { _window?.AppendLog("DIAG PATH-PARAMS failed for zone " + (zone?.Id ?? "?") + ": " + ex.Message); }
        }

        /// <summary>
        /// Produces "name=value" pairs joined with "; ". Sorting the whole pair strings
        /// case-insensitively keeps the output order stable whatever order element.Parameters
        /// enumerates in.
        /// </summary>
        private string FormatElementParameters(Element element)
        {
            if (element == null) return "<null>";
            var items = new List<string>();
            foreach (Parameter p in element.Parameters)
            {
                if (p == null) continue;
                Definition def = p.Definition;
                string name = def != null ? def.Name : "<noname>";
                string valueText = TryGetParameterValueText(p);
                items.Add(name + "=" + valueText);
            }
            items.Sort(StringComparer.OrdinalIgnoreCase);
            return string.Join("; ", items);
        }

        /// <summary>
        /// Prefers the unit-formatted AsValueString. Only when it is blank does it fall back to the
        /// raw stored value: doubles in internal units with six decimals in invariant culture, and
        /// ElementIds as their integer value or "-1" when null. Any exception yields "&lt;err&gt;".
        /// </summary>
        private string TryGetParameterValueText(Parameter p)
        {
            try
            {
                if (p == null) return "<null>";
                string valueString = p.AsValueString();
                if (!string.IsNullOrWhiteSpace(valueString)) return valueString;
                switch (p.StorageType)
                {
                    case StorageType.String:
                        return p.AsString() ?? string.Empty;
                    case StorageType.Double:
                        return p.AsDouble().ToString("F6", CultureInfo.InvariantCulture);
                    case StorageType.Integer:
                        return p.AsInteger().ToString();
                    case StorageType.ElementId:
                        ElementId id = p.AsElementId();
                        return id != null ? id.IntegerValue.ToString() : "-1";
                    default:
                        return string.Empty;
                }
            }
            catch { return "<err>"; }
        }

        /// <summary>
        /// Stricter than the path variant. Null arguments throw, and a tag that Revit fails to
        /// create throws instead of returning null. It still returns null when no area tag type is
        /// selected.
        /// </summary>
        private IndependentTag TryCreateAreaReinforcementTag(Document doc, ViewPlan viewPlan, AreaReinforcement area,
            IList<UV> clippedPolygon, IList<UV> sourceZonePolygon, double elevation, bool placeAbove)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (viewPlan == null) throw new ArgumentNullException(nameof(viewPlan));
            if (area == null) throw new ArgumentNullException(nameof(area));
            if (clippedPolygon == null) throw new ArgumentNullException(nameof(clippedPolygon));

            ElementId tagTypeId = _state.SelectedAreaReinforcementTagTypeId;
            if (tagTypeId == null || tagTypeId == ElementId.InvalidElementId) return null;
            if (!(doc.GetElement(tagTypeId) is FamilySymbol tagType))
            {
                throw new InvalidOperationException("Выбранный тип метки AreaReinforcement не найден в документе.");
            }

            if (!tagType.IsActive)
            {
                tagType.Activate();
                doc.Regenerate();
            }

            // Размещаем узел метки в геометрическом центре зоны (полигона).
            XYZ tagPoint = BuildPolygonCentroidPoint(clippedPolygon, elevation);
            // The head point is derived from both the clipped polygon and the original source
            // zone, while the anchor uses only the clipped polygon.
            XYZ headPosition = BuildAreaTagHeadPoint(clippedPolygon, sourceZonePolygon, elevation, placeAbove);

            IndependentTag newTag = IndependentTag.Create(doc, tagType.Id, viewPlan.Id, new Reference(area), true, TagOrientation.Horizontal, tagPoint);
            if (newTag == null)
                throw new InvalidOperationException("Revit не создал метку AreaReinforcement.");
            newTag.TagHeadPosition = headPosition;
            return newTag;
        }

        /// <summary>
        /// Uses the centre of the UV bounding box, not the centroid, so for an L-shaped polygon the
        /// point can fall outside the area. For example, bounds U 0..6 and V 2..4 give (3, 3,
        /// elevation). The clipped polygon is used only when it has at least 3 vertices; otherwise
        /// the source zone is used.
        /// </summary>
        private XYZ BuildSpanSymbolPlacementPoint(IList<UV> clippedPolygon, IList<UV> sourceZonePolygon, double elevation)
        {
            IList<UV> pts = (clippedPolygon != null && clippedPolygon.Count >= 3) ? clippedPolygon : sourceZonePolygon ?? throw new ArgumentNullException(nameof(clippedPolygon));
            GetPolygonBounds(pts, out double minU, out double minV, out double maxU, out double maxV);
            return new XYZ((minU + maxU) * 0.5, (minV + maxV) * 0.5, elevation);
        }

        /// <summary>
        /// Samples candidate points inside the polygon's bounding box and returns the one nearest
        /// the target among those that pass IsPointInsidePolygon. Both sampling passes always run,
        /// so the grid can beat a quick candidate. If no candidate lies inside, the first polygon
        /// vertex is returned.
        /// </summary>
        private UV FindBestInteriorPointClosestToTarget(IList<UV> polygon, UV target)
        {
            if (polygon == null) throw new ArgumentNullException(nameof(polygon));
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (polygon.Count < 3) throw new InvalidOperationException("Недостаточно точек полигона для поиска внутренней точки.");

            GetPolygonBounds(polygon, out double minU, out double minV, out double maxU, out double maxV);
            // best starts at polygon[0] only as a placeholder. bestDistance staying at MaxValue is
            // the real signal that no candidate was accepted.
            UV best = polygon[0];
            double bestDistance = double.MaxValue;

            // План 1: центр и 4 квадранта.
            List<UV> quickCandidates = new List<UV>
            {
                new UV((minU + maxU) * 0.5, (minV + maxV) * 0.5),
                new UV((minU * 3.0 + maxU) * 0.25, (minV + maxV) * 0.5),
                new UV((minU + maxU * 3.0) * 0.25, (minV + maxV) * 0.5),
                new UV((minU + maxU) * 0.5, (minV * 3.0 + maxV) * 0.25),
                new UV((minU + maxU) * 0.5, (minV + maxV * 3.0) * 0.25)
            };

            foreach (UV candidate in quickCandidates)
                TryAcceptInteriorCandidate(polygon, target, candidate, ref best, ref bestDistance);

            // План 2: равномерная сетка 6×6 внутренних точек bbox.
            for (int iu = 1; iu < 7; iu++)
            {
                // Dividing by 7 with iu from 1 to 6 gives fractions 1/7 to 6/7, so bounding-box
                // edges are never sampled. For U from 0 to 7 the samples are U = 1..6.
                double ut = iu / 7.0;
                double u = minU + (maxU - minU) * ut;
                for (int iv = 1; iv < 7; iv++)
                {
                    double vt = iv / 7.0;
                    double v = minV + (maxV - minV) * vt;
                    TryAcceptInteriorCandidate(polygon, target, new UV(u, v), ref best, ref bestDistance);
                }
            }

            if (bestDistance < double.MaxValue) return best;
            return polygon[0];
        }

        /// <summary>
        /// Compares squared distances, which avoids a square root without changing the order. The
        /// strict less-than keeps the earlier candidate on ties, so the centre and quick candidates
        /// win over equally distant grid points.
        /// </summary>
        private void TryAcceptInteriorCandidate(IList<UV> polygon, UV target, UV candidate, ref UV bestPoint, ref double bestDistance)
        {
            if (!IsPointInsidePolygon(polygon, candidate)) return;
            double distanceU = candidate.U - target.U;
            double distanceV = candidate.V - target.V;
            double distance = (distanceU * distanceU) + (distanceV * distanceV);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestPoint = candidate;
            }
        }

        /// <summary>
        /// Requires both polygons to be non-null, unlike the path symbol. Returns null when no
        /// symbol type is selected and throws when the type is missing or Revit creates no symbol.
        /// </summary>
        private RebarSystemSpanSymbol TryCreateAreaReinforcementSpanSymbol(Document doc, ViewPlan viewPlan, AreaReinforcement area,
            IList<UV> clippedPolygon, IList<UV> sourceZonePolygon, double elevation)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (viewPlan == null) throw new ArgumentNullException(nameof(viewPlan));
            if (area == null) throw new ArgumentNullException(nameof(area));
            if (clippedPolygon == null) throw new ArgumentNullException(nameof(clippedPolygon));
            if (sourceZonePolygon == null) throw new ArgumentNullException(nameof(sourceZonePolygon));

            ElementId symbolTypeId = _state.SelectedAreaReinforcementSpanSymbolTypeId;
            if (symbolTypeId == null || symbolTypeId == ElementId.InvalidElementId) return null;
            if (!(doc.GetElement(symbolTypeId) is FamilySymbol symbolType))
            {
                throw new InvalidOperationException("Выбранный тип обозначения армирования не найден в документе.");
            }

            if (!symbolType.IsActive)
            {
                symbolType.Activate();
                doc.Regenerate();
            }

            XYZ symbolPoint = BuildSpanSymbolPlacementPoint(clippedPolygon, sourceZonePolygon, elevation);
            RebarSystemSpanSymbol symbol = RebarSystemSpanSymbol.Create(doc, viewPlan.Id,
                new LinkElementId(area.Id), symbolPoint, symbolType.Id);
            if (symbol == null) throw new InvalidOperationException("Revit не создал обозначение армирования зоны.");
            return symbol;
        }

        /// <summary>
        /// Same stamping as the path overload, with mode "Area", applied to the area reinforcement
        /// and all of its dependent bars.
        /// </summary>
        private void TryWriteGeneratedMetadata(AreaReinforcement area, RebarLayer layer, RebarZone zone, LayerGenerationMapping mapping)
        {
            if (area == null) return;
            try
            {
                string comment = BuildGeneratedReinforcementComment("Area", layer, zone, mapping);
                TryWriteComment(area, comment);
                TryWriteCommentToRebarInSystemChildren(area, comment);
            }
            catch
            {
            }
        }
    }
}
