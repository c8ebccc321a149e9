/*
 * Generates reinforcement in the active plan view from zones loaded from JSON. It validates the
 * handler state first. It then works out one placement transform from the JSON centroid and reads
 * the slab's top-face geometry. Inside one transaction it walks the enabled layers and their
 * zones. Each zone contour is transformed into plan coordinates and clipped by the slab. The zone
 * then becomes either a single PathReinforcement or one AreaReinforcement per clipped part, each
 * built in its own SubTransaction so a failing zone rolls back alone. Dimension requests gathered
 * along the way are drawn in a second transaction. Last, the surviving element ids are filtered,
 * deduplicated and written into _state, and a summary goes to the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using SmartRebar.Models;
using SmartRebar.Services;
using SmartRebar.UI;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Entry point for generation. Every guard before ExecuteDeleteGeneratedAreaReinforcement
        /// only logs and returns, so a rejected call leaves the model and the _state id lists as
        /// they were.
        /// </summary>
        private void ExecuteGenerateAreaReinforcement(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            // A missing active UI document and a UI document without a Document are rejected the
            // same way.
            if (uidoc == null || uidoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uidoc.Document;
            View activeView = uidoc.ActiveView;
            // Only a ViewPlan is accepted, because every tag, span symbol, highlight and dimension
            // below is created in viewPlan, and the zone geometry is handled as plan XY
            // coordinates.
            ViewPlan viewPlan = activeView as ViewPlan;

            if (viewPlan == null)
            {
                _window?.AppendLog("Создавать армирование нужно из 2D плана.");
                return;
            }

            if (_state.LoadedDocument == null)
            {
                _window?.AppendLog("Сначала загрузите JSON.");
                return;
            }

            // An empty Layers array is treated exactly like a null one, since there would be no
            // zones to walk.
            if (_state.LoadedDocument.Layers == null || _state.LoadedDocument.Layers.Length == 0)
            {
                _window?.AppendLog("В JSON нет слоёв с зонами.");
                return;
            }

            if (_state.SelectedFloorId == ElementId.InvalidElementId)
            {
                _window?.AppendLog("Сначала выберите плиту.");
                return;
            }

            // The status line is set as well as the log, so the user sees why nothing happened.
            if (!HasAnyLayerEnabled())
            {
                _window?.SetGeneratedStatus("Нужно включить хотя бы один слой As1..As4.");
                _window?.AppendLog("Не выбран ни один слой As1..As4.");
                return;
            }

            // Only the area reinforcement type is required here. The path branch passes
            // _state.SelectedPathReinforcementTypeId, and that value is not checked by this
            // method.
            if (_state.SelectedAreaReinforcementTypeId == ElementId.InvalidElementId)
            {
                _window?.SetGeneratedStatus("Не выбран AreaReinforcementType.");
                _window?.AppendLog("Не выбран AreaReinforcementType.");
                return;
            }

            // The "as Floor" cast yields null both when the id no longer resolves and when it
            // resolves to a non-floor element, and both cases stop here.
            Floor floor = doc.GetElement(_state.SelectedFloorId) as Floor;
            if (floor == null)
            {
                _window?.AppendLog("Не удалось получить выбранную плиту.");
                return;
            }

            // The JSON centroid is taken in the JSON X/Z plane. It is handed to both
            // TryGetPlacementForZones and BuildTransformedZonePolygonXY, so every zone is moved
            // and rotated about this one shared point.
            RebarPoint2 jsonCentroid = GetJsonCentroidXZ(_state.LoadedDocument);

            double translateX;
            double translateY;
            double rotationRad;

            // On success translateX and translateY are in feet and rotationRad in radians, as the
            // diagnostic line below shows by converting them with FtToM and RadToDeg.
            if (!TryGetPlacementForZones(doc, viewPlan, jsonCentroid, out translateX, out translateY, out rotationRad))
            {
                _window?.AppendLog("Не удалось определить положение зон.");
                return;
            }

            // The slab serves two roles below: it is the clip boundary for every zone, and
            // slab.Elevation is the Z used for every curve, tag, symbol, highlight and dimension
            // request.
            SlabPlanarGeometry slab = SlabTopFaceService.ExtractTopFaceGeometry(
                floor,
                _state.OpeningsIgnoreThresholdMm);

            // This diagnostic prints internal feet as metres, while the JSON centroid is printed
            // unconverted.
            if (VerboseGeometryDiagnostics)
                _window?.AppendLog(
                           $"DIAG GEN placement(abs-json): origin=({FtToM(translateX):F3}; {FtToM(translateY):F3}) m; rotation={RadToDeg(rotationRad):F3}°; jsonCentroid=({jsonCentroid.X:F3}; {jsonCentroid.Z:F3}) m; slabElev={FtToM(slab.Elevation):F3} m");

            // This call runs before the generation transaction opens, so it is not part of it.
            // Whatever it commits stays even if the generation below is later rejected.
            ExecuteDeleteGeneratedAreaReinforcement(app);

            // These counters feed the final summary. createdContours rises once for each created
            // reinforcement of either kind. The skip counters rise per zone, except
            // skippedOutsideSlab, which also rises for each degenerate clipped part.
            int createdAreaReinforcements = 0;
            int createdPathReinforcements = 0;
            int createdTags = 0;
            int createdSpanSymbols = 0;
            int createdDimensions = 0;
            int createdProblemHighlights = 0;
            int createdContours = 0;
            int skippedNoContour = 0;
            int skippedNoType = 0;
            int skippedOutsideSlab = 0;
            int failed = 0;

            // Ids are added only after their SubTransaction commits and the element is found
            // again. generatedDimensionRelatedIds collects dimensions, chain and zone segment ids,
            // and problem highlights, and it is this list that ends up in
            // _state.GeneratedDimensionIds.
            List<ElementId> generatedReinforcements = new List<ElementId>();
            List<ElementId> generatedTags = new List<ElementId>();
            List<ElementId> generatedSpanSymbols = new List<ElementId>();
            List<ElementId> generatedDimensions = new List<ElementId>();
            List<ElementId> generatedProblemHighlights = new List<ElementId>();
            List<ElementId> generatedDimensionRelatedIds = new List<ElementId>();
            // Dimensions are deferred to a second transaction, after all reinforcement is
            // committed. RequestIndex is set to the list count before Add, so it always equals the
            // request's position in dimensionRequests.
            List<DimensionRequestInfo> dimensionRequests = new List<DimensionRequestInfo>();

            // One outer transaction wraps all reinforcement. Each zone or clipped part gets its
            // own SubTransaction inside it, so a failure undoes only that piece.
            using (Transaction tx = new Transaction(doc, "SmartRebar - Generate Area Reinforcement"))
            {
                tx.Start();

                // Layers are processed in ascending ModelLayerIndex order, with a null layer or
                // index sorting as 0. The order is applied before the IsLayerEnabled filter, so
                // disabled layers never reach the body.
                foreach (RebarLayer layer in _state.LoadedDocument.Layers
                             .OrderBy(x => x?.ModelLayerIndex ?? 0)
                             .Where(IsLayerEnabled))
                {
                    // A null layer, or a layer with no Zones, is skipped without touching any
                    // counter.
                    if (layer?.Zones == null)
                        continue;

                    foreach (RebarZone zone in layer.Zones)
                    {
                        // At least three corners are needed to form a polygon. Missing or shorter
                        // contours count as skippedNoContour.
                        RebarZoneContour contour = GetZoneContour(zone);

                        if (contour == null || contour.CornersXZ == null || contour.CornersXZ.Length < 3)
                        {
                            skippedNoContour++;
                            continue;
                        }

                        ElementId barTypeId;
                        // The bar type is looked up by the zone's selected diameter. A missing key
                        // and a stored InvalidElementId are both counted as skippedNoType, and the
                        // zone is not created.
                        if (!_state.DiameterToBarTypeId.TryGetValue(zone.SelectedDiameterMm, out barTypeId) ||
                            barTypeId == ElementId.InvalidElementId)
                        {
                            skippedNoType++;
                            continue;
                        }

                        // This maps the JSON X/Z corners into plan X/Y, rotated about jsonCentroid
                        // by rotationRad and shifted by translateX and translateY.
                        List<UV> zonePoly = BuildTransformedZonePolygonXY(
                            contour.CornersXZ,
                            jsonCentroid,
                            translateX,
                            translateY,
                            rotationRad);

                        // The transformed polygon is checked again, because the transform can
                        // return fewer than three points. Such zones also count as
                        // skippedNoContour.
                        if (zonePoly.Count < 3)
                        {
                            skippedNoContour++;
                            continue;
                        }

                        // Clipping against the slab returns zero or more polygons in absolute plan
                        // coordinates. There can be several parts, for example when the slab
                        // outline or its openings split the zone.
                        List<List<UV>> clippedPartsAbs = PolygonClipService.ClipZoneBySlab(zonePoly, slab);

                        // A zone lying wholly outside the slab is logged with the GEN-CLIP-EMPTY
                        // tag, passing null for the clipped parts, and counted as
                        // skippedOutsideSlab.
                        if (clippedPartsAbs == null || clippedPartsAbs.Count == 0)
                        {
                            AppendDetailedZoneLogs(
                                "GEN-CLIP-EMPTY",
                                layer,
                                zone,
                                contour,
                                zonePoly,
                                null,
                                rotationRad,
                                slab,
                                null);

                            skippedOutsideSlab++;
                            continue;
                        }

                        AppendDetailedZoneLogs(
                            "GEN",
                            layer,
                            zone,
                            contour,
                            zonePoly,
                            clippedPartsAbs,
                            rotationRad,
                            slab,
                            null);

                        // This check comes after clipping and its logging. A zone whose layer has
                        // no mapping, or a disabled one, is therefore still logged, yet it is
                        // dropped without any counter rising, so it does not appear in the
                        // summary.
                        LayerGenerationMapping mapping = GetLayerMapping(layer);
                        if (mapping == null || !mapping.Enabled)
                            continue;

                        // One major direction per zone is shared by both branches. It is the bar
                        // direction for AreaReinforcement.Create and is also used by the path
                        // placement and bar-length step.
                        XYZ majorDir = BuildMajorDirection(layer, zone, rotationRad, mapping);

                        IList<Curve> pathCurves;
                        List<UV> pathPathPointsUv;
                        string pathPlacementReason;
                        // TryBuildPathPlacement decides which branch is used. On true it supplies
                        // the path curves and the UV points that also anchor the tag, span symbol
                        // and dimension. pathPlacementReason is logged in both outcomes.
                        bool usePathReinforcement = TryBuildPathPlacement(
                            zonePoly,
                            clippedPartsAbs,
                            slab,
                            majorDir,
                            out pathCurves,
                            out pathPathPointsUv,
                            out pathPlacementReason);

                        // The path branch creates a single PathReinforcement for the whole zone,
                        // however many clipped parts there are. The continue at its end skips the
                        // area branch.
                        if (usePathReinforcement)
                        {
                            if (VerboseGeometryDiagnostics)
                            {
                                _window?.AppendLog(
                                           BuildZoneDiagnosticsLine(
                                               "PATH-TRY-OK",
                                               layer,
                                               zone,
                                               zonePoly,
                                               clippedPartsAbs,
                                               rotationRad,
                                               slab,
                                               pathPlacementReason));

                                // The explicit null check is equivalent to ?. here; it only avoids
                                // building the point string when no window exists.
                                if (_window != null)
                                    _window.AppendLog(
                                               "DIAG PATH-VISUAL | layer=" + (layer?.Layer ?? layer?.ModelLayerName ?? "?") +
                                               " | zone=" + (zone?.Id ?? "?") +
                                               " | pts=" + FormatUvPoints(pathPathPointsUv));
                            }

                            // The local ids start invalid, so a failure before an element is made
                            // leaves nothing to record.
                            using (SubTransaction creationSub = new SubTransaction(doc))
                            {
                                ElementId localReinfId = ElementId.InvalidElementId;
                                ElementId localTagId = ElementId.InvalidElementId;
                                ElementId localSpanSymbolId = ElementId.InvalidElementId;

                                try
                                {
                                    creationSub.Start();

                                    // The hook type is normalised so that callees receive
                                    // InvalidElementId rather than null when no hook is chosen.
                                    ElementId hookTypeIdSafe = _state.SelectedHookTypeId;
                                    if (hookTypeIdSafe == null || hookTypeIdSafe == ElementId.InvalidElementId)
                                        hookTypeIdSafe = ElementId.InvalidElementId;

                                    PathReinforcement reinf = TryCreatePathReinforcement(
                                        doc,
                                        viewPlan,
                                        floor,
                                        pathCurves,
                                        pathPathPointsUv,
                                        _state.SelectedPathReinforcementTypeId,
                                        barTypeId,
                                        hookTypeIdSafe);

                                    // A null result is turned into an exception, so it follows the
                                    // same failure path as a thrown error: rollback, a failed
                                    // count and a log line.
                                    if (reinf == null)
                                        throw new InvalidOperationException("PathReinforcement.Create вернул null.");

                                    localReinfId = reinf.Id;
                                    // Regenerate runs before the element is looked up again. If
                                    // Revit removed the new element while regenerating, the zone
                                    // fails here instead of being configured.
                                    doc.Regenerate();

                                    if (doc.GetElement(localReinfId) == null)
                                        throw new InvalidOperationException(
                                            "Revit удалил PathReinforcement сразу после Create/Regenerate. " +
                                            "Zone=" + (zone?.Id ?? "<null>") + ".");

                                    // Configuration and the primary bar length are both applied
                                    // before a single Regenerate. The existence check after it
                                    // catches the element being removed because of the new
                                    // parameter values.
                                    ConfigurePathReinforcementInstance(
                                        reinf,
                                        zone,
                                        barTypeId,
                                        hookTypeIdSafe,
                                        mapping);

                                    TryApplyPathPrimaryBarLength(reinf, pathPathPointsUv, majorDir);
                                    doc.Regenerate();

                                    if (doc.GetElement(localReinfId) == null)
                                        throw new InvalidOperationException(
                                            "Revit удалил PathReinforcement после настройки параметров. " +
                                            "Zone=" + (zone?.Id ?? "<null>") + ".");

                                    // Metadata is written only once the element has survived both
                                    // regenerations.
                                    TryWriteGeneratedMetadata(reinf, layer, zone, mapping);

                                    if (VerboseGeometryDiagnostics)
                                        AppendPathParameterDump(doc, reinf, zone, layer);

                                    // A missing tag or span symbol does not fail the zone. Only
                                    // non-null results set the local ids, which are checked again
                                    // after the commit.
                                    IndependentTag pathTag = TryCreatePathReinforcementTag(
                                        doc,
                                        viewPlan,
                                        reinf,
                                        pathPathPointsUv,
                                        zonePoly,
                                        slab.Elevation,
                                        true);

                                    if (pathTag != null)
                                        localTagId = pathTag.Id;

                                    PathReinSpanSymbol pathSpanSymbol = TryCreatePathReinforcementSpanSymbol(
                                        doc,
                                        viewPlan,
                                        reinf,
                                        pathPathPointsUv,
                                        zonePoly,
                                        slab.Elevation);

                                    if (pathSpanSymbol != null)
                                        localSpanSymbolId = pathSpanSymbol.Id;

                                    // A commit that does not return Committed throws. In the
                                    // catch, the status is then no longer Started, so no second
                                    // rollback is attempted.
                                    TransactionStatus creationSubStatus = creationSub.Commit();
                                    if (creationSubStatus != TransactionStatus.Committed)
                                        throw new InvalidOperationException(
                                            string.Format(
                                                "SubTransaction Path завершилась со статусом {0} для зоны {1}.",
                                                creationSubStatus,
                                                zone?.Id ?? "<null>"));

                                    // The reinforcement is looked up after the commit. Only then
                                    // is it recorded and counted in both the path and contour
                                    // counters.
                                    if (localReinfId != ElementId.InvalidElementId &&
                                        doc.GetElement(localReinfId) != null)
                                    {
                                        generatedReinforcements.Add(localReinfId);
                                        createdPathReinforcements++;
                                        createdContours++;

                                        // The path dimension request uses the path UV points
                                        // rather than a clipped polygon. ToList stores a separate
                                        // copy of that point list.
                                        if (_state.SelectedDimensionTypeId != null &&
                                            _state.SelectedDimensionTypeId != ElementId.InvalidElementId)
                                        {
                                            dimensionRequests.Add(new DimensionRequestInfo
                                            {
                                                RequestIndex = dimensionRequests.Count,
                                                ZoneId = zone?.Id ?? "<null>",
                                                Polygon = pathPathPointsUv.ToList(),
                                                Elevation = slab.Elevation
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // This throw happens after a successful commit. The catch
                                        // sees a status other than Started and skips the rollback,
                                        // so the committed changes stay while the zone still
                                        // counts as failed.
                                        throw new InvalidOperationException(
                                            "PathReinforcement отсутствует после commit для зоны " +
                                            (zone?.Id ?? "<null>") + ".");
                                    }

                                    // The tag and span symbol are each recorded only if they still
                                    // exist after the commit.
                                    if (localTagId != ElementId.InvalidElementId &&
                                        doc.GetElement(localTagId) != null)
                                    {
                                        generatedTags.Add(localTagId);
                                        createdTags++;
                                    }

                                    if (localSpanSymbolId != ElementId.InvalidElementId &&
                                        doc.GetElement(localSpanSymbolId) != null)
                                    {
                                        generatedSpanSymbols.Add(localSpanSymbolId);
                                        createdSpanSymbols++;
                                    }
                                }
                                catch (Exception exPath)
                                {
                                    // In the path branch, failed rises once per zone. In the area
                                    // branch below it rises once per clipped part.
                                    failed++;

                                    // Rollback is attempted only when the SubTransaction is still
                                    // open, that is, when the exception came before Commit.
                                    if (creationSub.GetStatus() == TransactionStatus.Started)
                                        creationSub.RollBack();

                                    _window?.AppendLog(
                                               "Ошибка создания Path-зоны для зоны " + (zone?.Id ?? "<null>") + ": " + exPath.Message);
                                }
                            }

                            // This skips the area branch whether the path creation succeeded or
                            // failed. A failed path zone does not fall back to area reinforcement.
                            continue;
                        }

                        // The path attempt was declined, so the zone falls back to area
                        // reinforcement for each clipped part.
                        if (VerboseGeometryDiagnostics)
                            _window?.AppendLog(
                                       BuildZoneDiagnosticsLine(
                                           "PATH-FALLBACK-AREA",
                                           layer,
                                           zone,
                                           zonePoly,
                                           clippedPartsAbs,
                                           rotationRad,
                                           slab,
                                           pathPlacementReason));

                        // The largest part carries the tag, the problem highlight and the
                        // dimension request. The centre-preferred part carries the span symbol.
                        // These can differ: with parts 0 (largest) and 1 (nearest the zone
                        // centre), part 0 gets the tag and part 1 the span symbol.
                        int largestIndex = GetLargestPolygonIndex(clippedPartsAbs);
                        int centerPreferredIndex = GetCenterPreferredPolygonIndex(clippedPartsAbs, zonePoly);

                        for (int i = 0; i < clippedPartsAbs.Count; i++)
                        {
                            List<UV> polygon = clippedPartsAbs[i];
                            // A degenerate clipped part is skipped on its own, and it counts as
                            // skippedOutsideSlab.
                            if (polygon == null || polygon.Count < 3)
                            {
                                skippedOutsideSlab++;
                                continue;
                            }

                            // Each clipped part gets its own SubTransaction, so one failing part
                            // does not undo its sibling parts of the same zone.
                            using (SubTransaction creationSub = new SubTransaction(doc))
                            {
                                ElementId localReinfId = ElementId.InvalidElementId;
                                ElementId localTagId = ElementId.InvalidElementId;
                                ElementId localSpanSymbolId = ElementId.InvalidElementId;
                                ElementId localProblemHighlightId = ElementId.InvalidElementId;
                                try
                                {
                                    creationSub.Start();

                                    // The polygon is turned into a closed loop of curves at slab
                                    // elevation. Fewer than three curves cannot bound an area, so
                                    // the part fails.
                                    IList<Curve> curves = BuildClosedCurvesFromPolygon(polygon, slab.Elevation);
                                    if (curves == null || curves.Count < 3)
                                        throw new InvalidOperationException(
                                            "Недостаточно кривых для создания AreaReinforcement.");

                                    ElementId hookTypeIdSafe = _state.SelectedHookTypeId;
                                    if (hookTypeIdSafe == null ||
                                        hookTypeIdSafe == ElementId.InvalidElementId)
                                        hookTypeIdSafe = ElementId.InvalidElementId;

                                    // The area is hosted on the selected floor. majorDir sets the
                                    // major bar direction, and the type, bar type and hook come
                                    // from the selections checked above.
                                    AreaReinforcement reinf = AreaReinforcement.Create(
                                        doc,
                                        floor,
                                        curves,
                                        majorDir,
                                        _state.SelectedAreaReinforcementTypeId,
                                        barTypeId,
                                        hookTypeIdSafe);

                                    if (reinf == null)
                                        throw new InvalidOperationException(
                                            "AreaReinforcement.Create вернул null.");

                                    localReinfId = reinf.Id;

                                    doc.Regenerate();

                                    if (doc.GetElement(localReinfId) == null)
                                        throw new InvalidOperationException(
                                            "Revit удалил AreaReinforcement сразу после Create/Regenerate. " +
                                            "Zone=" + (zone?.Id ?? "<null>") + ".");

                                    ConfigureAreaReinforcementInstance(
                                        reinf,
                                        zone,
                                        barTypeId,
                                        hookTypeIdSafe,
                                        mapping);
                                    // As in the path branch, the element is looked up again after
                                    // configuration, so removal by Revit is reported as a failure
                                    // for this part.
                                    doc.Regenerate();
                                    if (doc.GetElement(localReinfId) == null)
                                        throw new InvalidOperationException(
                                            "Revit удалил AreaReinforcement после мягкой настройки параметров. " +
                                            "Zone=" + (zone?.Id ?? "<null>") + ".");

                                    TryWriteGeneratedMetadata(reinf, layer, zone, mapping);

                                    // Both flags compare against indexes computed once per zone.
                                    // Exactly one part matches each, unless the chosen part is
                                    // skipped as degenerate or fails.
                                    bool isPrimaryPolygonForZone = (i == largestIndex);
                                    bool isSpanSymbolPolygonForZone = (i == centerPreferredIndex);

                                    if (isPrimaryPolygonForZone)
                                    {
                                        IndependentTag tag = TryCreateAreaReinforcementTag(
                                            doc,
                                            viewPlan,
                                            reinf,
                                            polygon,
                                            zonePoly,
                                            slab.Elevation,
                                            true);

                                        if (tag != null)
                                            localTagId = tag.Id;
                                    }

                                    if (isSpanSymbolPolygonForZone)
                                    {
                                        RebarSystemSpanSymbol spanSymbol = TryCreateAreaReinforcementSpanSymbol(
                                            doc,
                                            viewPlan,
                                            reinf,
                                            polygon,
                                            zonePoly,
                                            slab.Elevation);

                                        if (spanSymbol != null)
                                            localSpanSymbolId = spanSymbol.Id;
                                    }

                                    // The problem highlight is drawn only once per zone, on its
                                    // largest part, and only for zones flagged IsProblem.
                                    if (isPrimaryPolygonForZone && zone.IsProblem)
                                    {
                                        FilledRegion highlight = TryCreateProblemZoneHighlight(
                                            doc,
                                            viewPlan,
                                            polygon,
                                            slab.Elevation);

                                        if (highlight != null)
                                            localProblemHighlightId = highlight.Id;
                                    }

                                    // The decision to dimension is taken before the commit, but
                                    // the request is added only after the reinforcement is
                                    // confirmed to exist.
                                    bool shouldCreateDimension =
                                        isPrimaryPolygonForZone &&
                                        _state.SelectedDimensionTypeId != null &&
                                        _state.SelectedDimensionTypeId != ElementId.InvalidElementId;

                                    TransactionStatus creationSubStatus = creationSub.Commit();
                                    if (creationSubStatus != TransactionStatus.Committed)
                                        throw new InvalidOperationException(
                                            string.Format(
                                                "SubTransaction завершилась со статусом {0} для зоны {1}.",
                                                creationSubStatus,
                                                zone?.Id ?? "<null>"));

                                    if (localReinfId != ElementId.InvalidElementId &&
                                        doc.GetElement(localReinfId) != null)
                                    {
                                        generatedReinforcements.Add(localReinfId);
                                        createdAreaReinforcements++;
                                        createdContours++;

                                        // The request copies the clipped polygon of the largest
                                        // part, not the whole zone outline.
                                        if (shouldCreateDimension)
                                        {
                                            dimensionRequests.Add(new DimensionRequestInfo
                                            {
                                                RequestIndex = dimensionRequests.Count,
                                                ZoneId = zone?.Id ?? "<null>",
                                                Polygon = polygon.ToList(),
                                                Elevation = slab.Elevation
                                            });
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException(
                                            "AreaReinforcement отсутствует после commit для зоны " +
                                            (zone?.Id ?? "<null>") + ".");
                                    }

                                    if (localTagId != ElementId.InvalidElementId &&
                                        doc.GetElement(localTagId) != null)
                                    {
                                        generatedTags.Add(localTagId);
                                        createdTags++;
                                    }

                                    if (localSpanSymbolId != ElementId.InvalidElementId &&
                                        doc.GetElement(localSpanSymbolId) != null)
                                    {
                                        generatedSpanSymbols.Add(localSpanSymbolId);
                                        createdSpanSymbols++;
                                    }

                                    // The highlight is recorded in generatedDimensionRelatedIds as
                                    // well. That list is what ends up in
                                    // _state.GeneratedDimensionIds.
                                    if (localProblemHighlightId != ElementId.InvalidElementId &&
                                        doc.GetElement(localProblemHighlightId) != null)
                                    {
                                        generatedProblemHighlights.Add(localProblemHighlightId);
                                        generatedDimensionRelatedIds.Add(localProblemHighlightId);
                                        createdProblemHighlights++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The part is counted as failed and logged, and the loop
                                    // carries on with the next part.
                                    failed++;

                                    if (creationSub.GetStatus() == TransactionStatus.Started)
                                        creationSub.RollBack();

                                    _window?.AppendLog(
                                               "Ошибка создания зоны армирования для зоны " + (zone?.Id ?? "<null>") + ": " + ex.Message);
                                }
                            }
                        }
                    }
                }

                // If Revit rejects the outer commit, the state id lists are cleared and the method
                // returns. The collected local lists are discarded and no dimension transaction
                // runs.
                var commitStatus = tx.Commit();
                if (commitStatus != TransactionStatus.Committed)
                {
                    _state.GeneratedReinforcementIds.Clear();
                    _state.GeneratedTagIds.Clear();
                    _state.GeneratedSpanSymbolIds.Clear();
                    _state.GeneratedDimensionIds.Clear();
                    _window?.SetGeneratedStatus("Транзакция генерации не была зафиксирована Revit.");
                    _window?.AppendLog(
                               $"Генерация гибридного армирования отклонена Revit. TransactionStatus={commitStatus}.");
                    return;
                }
            }

            // The dimension transaction runs only when a dimension type is selected and at least
            // one reinforcement produced a request. It begins after reinforcement is committed, so
            // a dimension failure cannot undo reinforcement.
            if (_state.SelectedDimensionTypeId != null &&
                _state.SelectedDimensionTypeId != ElementId.InvalidElementId &&
                dimensionRequests.Count > 0)
            {
                using (Transaction dimTx = new Transaction(doc, "SmartRebar - Generate Dimensions"))
                {
                    dimTx.Start();

                    // Requests for which BuildDimensionPlacementInfo returns null are left out of
                    // chaining. They are still processed by the per-zone loop further down,
                    // because that loop walks dimensionRequests.
                    List<DimensionPlacementInfo> placementItems = dimensionRequests
                        .Select(request => BuildDimensionPlacementInfo(doc, viewPlan, request))
                        .Where(x => x != null)
                        .ToList();

                    // These sets hold the RequestIndex of every request whose horizontal or
                    // vertical dimension is already covered by a chain. The per-zone pass then
                    // skips that axis.
                    HashSet<int> chainedHorizontalRequestIndexes = new HashSet<int>();
                    HashSet<int> chainedVerticalRequestIndexes = new HashSet<int>();

                    foreach (List<DimensionPlacementInfo> group in
                             BuildHorizontalDimensionGroups(placementItems))
                    {
                        // Groups of fewer than two are not chained; their single request gets its
                        // own dimensions in the per-zone pass.
                        if (group == null || group.Count < 2)
                            continue;

                        using (SubTransaction dimChainSub = new SubTransaction(doc))
                        {
                            try
                            {
                                dimChainSub.Start();
                                List<ElementId> createdSegmentIdsForChain;
                                IList<ElementId> createdChainIds =
                                    TryCreateHorizontalDimensionChain(doc, viewPlan, group, out createdSegmentIdsForChain);
                                // Group members are marked as chained only when at least one chain
                                // dimension was created. An empty result leaves them to the
                                // per-zone pass.
                                if (createdChainIds != null && createdChainIds.Count > 0)
                                {
                                    foreach (ElementId dimId in createdChainIds)
                                    {
                                        if (dimId != null && dimId != ElementId.InvalidElementId &&
                                            doc.GetElement(dimId) != null)
                                        {
                                            generatedDimensions.Add(dimId);
                                            createdDimensions++;
                                            generatedDimensionRelatedIds.Add(dimId);
                                        }
                                    }

                                    // Segment ids from the chain are kept only in the related list
                                    // that goes to _state, not in generatedDimensions.
                                    if (createdSegmentIdsForChain != null)
                                    {
                                        foreach (ElementId cleanupId in createdSegmentIdsForChain)
                                        {
                                            if (cleanupId != null && cleanupId != ElementId.InvalidElementId &&
                                                doc.GetElement(cleanupId) != null)
                                            {
                                                generatedDimensionRelatedIds.Add(cleanupId);
                                            }
                                        }
                                    }

                                    foreach (DimensionPlacementInfo item in group)
                                        chainedHorizontalRequestIndexes.Add(item.RequestIndex);
                                }

                                dimChainSub.Commit();
                            }
                            catch (Exception exChainH)
                            {
                                // A failed chain is rolled back and its members are not marked, so
                                // they fall back to their own horizontal dimensions.
                                if (dimChainSub.GetStatus() == TransactionStatus.Started)
                                    dimChainSub.RollBack();

                                _window?.AppendLog("[DIM][CHAIN][Horizontal] Ошибка групповой цепочки: " + exChainH.Message);
                            }
                        }
                    }

                    // The vertical pass mirrors the horizontal one, using its own groups and its
                    // own set of chained indexes.
                    foreach (List<DimensionPlacementInfo> group in
                             BuildVerticalDimensionGroups(placementItems))
                    {
                        if (group == null || group.Count < 2)
                            continue;

                        using (SubTransaction dimChainSub = new SubTransaction(doc))
                        {
                            try
                            {
                                dimChainSub.Start();
                                List<ElementId> createdSegmentIdsForChain;
                                IList<ElementId> createdChainIds =
                                    TryCreateVerticalDimensionChain(doc, viewPlan, group, out createdSegmentIdsForChain);
                                if (createdChainIds != null && createdChainIds.Count > 0)
                                {
                                    foreach (ElementId dimId in createdChainIds)
                                    {
                                        if (dimId != null && dimId != ElementId.InvalidElementId &&
                                            doc.GetElement(dimId) != null)
                                        {
                                            generatedDimensions.Add(dimId);
                                            createdDimensions++;
                                            generatedDimensionRelatedIds.Add(dimId);
                                        }
                                    }

                                    if (createdSegmentIdsForChain != null)
                                    {
                                        foreach (ElementId cleanupId in createdSegmentIdsForChain)
                                        {
                                            if (cleanupId != null && cleanupId != ElementId.InvalidElementId &&
                                                doc.GetElement(cleanupId) != null)
                                            {
                                                generatedDimensionRelatedIds.Add(cleanupId);
                                            }
                                        }
                                    }

                                    foreach (DimensionPlacementInfo item in group)
                                        chainedVerticalRequestIndexes.Add(item.RequestIndex);
                                }

                                dimChainSub.Commit();
                            }
                            catch (Exception exChainV)
                            {
                                if (dimChainSub.GetStatus() == TransactionStatus.Started)
                                    dimChainSub.RollBack();

                                _window?.AppendLog("[DIM][CHAIN][Vertical] Ошибка групповой цепочки: " + exChainV.Message);
                            }
                        }
                    }

                    // Each request gets one more pass, and the two flags switch off the axes
                    // already chained. Example: request 3 is in a horizontal chain only, so it
                    // receives false for horizontal and true for vertical.
                    foreach (DimensionRequestInfo request in dimensionRequests)
                    {
                        using (SubTransaction dimSub = new SubTransaction(doc))
                        {
                            try
                            {
                                dimSub.Start();
                                List<ElementId> createdSegmentIds;
                                IList<ElementId> createdDimIds = TryCreateZoneDimensions(
                                    doc,
                                    viewPlan,
                                    request.ZoneId,
                                    request.Polygon,
                                    request.Elevation,
                                    out createdSegmentIds,
                                    !chainedHorizontalRequestIndexes.Contains(request.RequestIndex),
                                    !chainedVerticalRequestIndexes.Contains(request.RequestIndex));

                                // Only returned ids that still resolve in the document are counted
                                // as dimensions.
                                if (createdDimIds != null)
                                {
                                    foreach (ElementId dimId in createdDimIds)
                                    {
                                        if (dimId != null && dimId != ElementId.InvalidElementId &&
                                            doc.GetElement(dimId) != null)
                                        {
                                            generatedDimensions.Add(dimId);
                                            createdDimensions++;
                                            generatedDimensionRelatedIds.Add(dimId);
                                        }
                                    }
                                }

                                if (createdSegmentIds != null)
                                {
                                    foreach (ElementId segId in createdSegmentIds)
                                    {
                                        if (segId != null && segId != ElementId.InvalidElementId &&
                                            doc.GetElement(segId) != null)
                                        {
                                            generatedDimensionRelatedIds.Add(segId);
                                        }
                                    }
                                }

                                // A non-committed status throws, so the zone's failure is logged.
                                // The catch's rollback is skipped because the status is no longer
                                // Started.
                                TransactionStatus dimSubStatus = dimSub.Commit();
                                if (dimSubStatus != TransactionStatus.Committed)
                                    throw new InvalidOperationException(
                                        string.Format(
                                            "SubTransaction размеров завершилась со статусом {0} для зоны {1}.",
                                            dimSubStatus,
                                            request.ZoneId));
                            }
                            catch (Exception exDim)
                            {
                                if (dimSub.GetStatus() == TransactionStatus.Started)
                                    dimSub.RollBack();

                                _window?.AppendLog("Размеры для зоны " + request.ZoneId + " не созданы: " + exDim.Message);
                            }
                        }
                    }

                    // If Revit rejects the dimension transaction, only the two dimension lists are
                    // cleared. Reinforcement, tags, span symbols and highlights from the first
                    // transaction stay recorded.
                    TransactionStatus dimStatus = dimTx.Commit();
                    if (dimStatus != TransactionStatus.Committed)
                    {
                        generatedDimensions.Clear();
                        generatedDimensionRelatedIds.Clear();
                        _window?.AppendLog(
                                   $"Транзакция размеров отклонена Revit. TransactionStatus={dimStatus}.");
                    }
                }
            }

            // Each list is reduced to ids that still resolve in the document, deduplicated by
            // IntegerValue, keeping the first occurrence. For example, ids 101, 101 and a deleted
            // 102 become just 101.
            generatedReinforcements = generatedReinforcements
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .GroupBy(id => id.IntegerValue)
                .Select(g => g.First())
                .ToList();

            generatedTags = generatedTags
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .GroupBy(id => id.IntegerValue)
                .Select(g => g.First())
                .ToList();

            generatedSpanSymbols = generatedSpanSymbols
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .GroupBy(id => id.IntegerValue)
                .Select(g => g.First())
                .ToList();

            generatedDimensions = generatedDimensions
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .GroupBy(id => id.IntegerValue)
                .Select(g => g.First())
                .ToList();

            generatedDimensionRelatedIds = generatedDimensionRelatedIds
                .Where(id => id != null && id != ElementId.InvalidElementId && doc.GetElement(id) != null)
                .GroupBy(id => id.IntegerValue)
                .Select(g => g.First())
                .ToList();

            // The state lists are replaced rather than appended to, so they describe only this
            // run's output.
            _state.GeneratedReinforcementIds.Clear();
            _state.GeneratedReinforcementIds.AddRange(generatedReinforcements);

            _state.GeneratedTagIds.Clear();
            _state.GeneratedTagIds.AddRange(generatedTags);

            _state.GeneratedSpanSymbolIds.Clear();
            _state.GeneratedSpanSymbolIds.AddRange(generatedSpanSymbols);

            _state.GeneratedDimensionIds.Clear();
            // GeneratedDimensionIds receives the related list: dimensions, segment ids and problem
            // highlights, not just the dimensions counted in the summary.
            _state.GeneratedDimensionIds.AddRange(generatedDimensionRelatedIds);

            // Element, tag, symbol, highlight and dimension figures come from the filtered lists.
            // The Area/Path split, contours, skips and errors come from the raw counters.
            _window?.SetGeneratedStatus(
                       $"Создано элементов: {generatedReinforcements.Count} " +
                       $"(Area={createdAreaReinforcements}, Path={createdPathReinforcements}); " +
                       $"меток: {generatedTags.Count}; " +
                       $"обозначений: {generatedSpanSymbols.Count}; " +
                       $"подсветок: {generatedProblemHighlights.Count}; " +
                       $"размеров: {generatedDimensions.Count}; " +
                       $"контуров: {createdContours}; " +
                       $"без контура: {skippedNoContour}; " +
                       $"без типа стержня: {skippedNoType}; " +
                       $"вне плиты: {skippedOutsideSlab}; " +
                       $"ошибок: {failed}");

            // The log line repeats the main totals, so the outcome stays in the log after the
            // status line changes.
            _window?.AppendLog(
                       $"Генерация гибридного армирования завершена. " +
                       $"Area={createdAreaReinforcements}, Path={createdPathReinforcements}, меток {generatedTags.Count}, обозначений {generatedSpanSymbols.Count}, подсветок {generatedProblemHighlights.Count}, размеров {generatedDimensions.Count}, ошибок {failed}.");
        }
    }
}
