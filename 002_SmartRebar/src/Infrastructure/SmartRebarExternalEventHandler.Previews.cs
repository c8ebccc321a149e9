/*
 * Draws and manages preview geometry inside Revit for the external-event handler. The slab outline
 * from the loaded JSON becomes a filled region, which is grouped with two anchor detail lines, and
 * the positions of that group are recorded. The zones command draws the contours of each enabled
 * layer, clipped to the selected floor. Every command reads and writes the shared _state object,
 * so element ids, the initial and applied origin and the rotation carry over from one event call
 * to the next. Creating the outline first deletes the old one, applying reads the group's current
 * placement into state, and the zones command reuses that placement or falls back to stored or
 * JSON-derived values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SmartRebar.Models;
using SmartRebar.Services;

namespace SmartRebar.Infrastructure
{
    public partial class SmartRebarExternalEventHandler : IExternalEventHandler
    {
        /// <summary>
        /// Builds the outline preview. Each failed check only logs and returns, so the document is
        /// not touched until every precondition holds. The checks are an active plan view, loaded
        /// JSON, a selected floor that still resolves and a JSON outer contour.
        /// </summary>
        private void ExecuteCreatePreviewContour(UIApplication app)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null || uiDoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uiDoc.Document;
            ViewPlan viewPlan = uiDoc.ActiveView as ViewPlan;
            if (viewPlan == null)
            {
                _window?.AppendLog("Предпросмотр можно создавать только на 2D плане.");
                return;
            }

            if (_state.LoadedDocument == null)
            {
                _window?.AppendLog("Сначала загрузите JSON.");
                return;
            }

            if (_state.SelectedFloorId == ElementId.InvalidElementId)
            {
                _window?.AppendLog("Сначала выберите плиту.");
                return;
            }

            // The floor is only checked for existence here; its geometry is not used for the
            // outline, which comes entirely from the JSON.
            Floor floor = doc.GetElement(_state.SelectedFloorId) as Floor;
            if (floor == null)
            {
                _window?.AppendLog("Не удалось получить выбранную плиту.");
                return;
            }

            if (_state.LoadedDocument.Slab == null || _state.LoadedDocument.Slab.OuterContour == null)
            {
                _window?.AppendLog("В JSON нет контура плиты.");
                return;
            }

            // Сначала удаляем старый preview, чтобы не накапливался мусор
            ExecuteDeletePreviewContour(app);

            // Контур строим строго по абсолютным координатам JSON
            RebarPoint2 jsonCentroid = GetJsonCentroidXZ(_state.LoadedDocument);

            // Центр преобразования = JSON-центр в абсолютных координатах
            XYZ previewCenter = new XYZ(
                MToFt(jsonCentroid.X),
                MToFt(jsonCentroid.Z),
                GetViewElevation(viewPlan));

            // A document without any FilledRegionType gets no preview; this is found before any
            // transaction is started.
            ElementId filledRegionTypeId = GetAnyFilledRegionTypeId(doc);
            // The region type is looked up before any transaction starts, so a document with no
            // type returns here without leaving an empty transaction behind.
            if (filledRegionTypeId == ElementId.InvalidElementId)
            {
                _window?.AppendLog("В документе не найден ни один Filled Region Type.");
                return;
            }

            // Each JSON loop is placed around previewCenter with zero rotation. The outer loop is
            // requested counterclockwise and each hole clockwise. Loops with fewer than three
            // distinct points are dropped, so an empty list means no usable loop was left.
            List<CurveLoop> loops = BuildPreviewLoops(_state.LoadedDocument, jsonCentroid, previewCenter);
            if (loops.Count == 0)
            {
                _window?.AppendLog("Не удалось построить контуры Filled Region.");
                return;
            }

            // If anything inside throws before Commit, disposing the uncommitted Transaction rolls
            // back the region, the anchors and the group together.
            using (Transaction t = new Transaction(doc, "SmartRebar - Create Preview Filled Region"))
            {
                t.Start();

                // All loops go into one FilledRegion, so hole loops are cut out of the outer loop
                // instead of becoming separate regions.
                FilledRegion filledRegion = FilledRegion.Create(
                    doc,
                    filledRegionTypeId,
                    viewPlan.Id,
                    (IList<CurveLoop>)loops);

                if (filledRegion == null)
                    throw new InvalidOperationException("Filled Region не был создан.");

                _state.PreviewFilledRegionId = filledRegion.Id;

                // Две опорные линии по осям X и Y, входящие в группу предпросмотра
                double anchorLength = MmToFt(1000.0);

                // The anchors share the view-level elevation carried in previewCenter, which keeps
                // them in the same plane as the region's loops.
                double z = previewCenter.Z;

                // Both anchors start at previewCenter. For example, with previewCenter at (20,
                // 35), the X anchor ends at (20 + anchorLength, 35) and the Y anchor ends at (20,
                // 35 + anchorLength).
                Line anchorLineX = Line.CreateBound(
                    new XYZ(previewCenter.X, previewCenter.Y, z),
                    new XYZ(previewCenter.X + anchorLength, previewCenter.Y, z));

                Line anchorLineY = Line.CreateBound(
                    new XYZ(previewCenter.X, previewCenter.Y, z),
                    new XYZ(previewCenter.X, previewCenter.Y + anchorLength, z));

                // Detail curves are view-specific, so the anchors exist only in viewPlan, the same
                // view that owns the filled region.
                DetailCurve dcX = doc.Create.NewDetailCurve(viewPlan, anchorLineX);
                DetailCurve dcY = doc.Create.NewDetailCurve(viewPlan, anchorLineY);

                _state.PreviewAnchorXId = dcX.Id;
                _state.PreviewAnchorYId = dcY.Id;

                List<ElementId> groupMembers = new List<ElementId>
                {
                    filledRegion.Id,
                    dcX.Id,
                    dcY.Id
                };

                // The group bundles the region and both anchors, so a move or rotation of the
                // group by the user carries all three together.
                Group group = doc.Create.NewGroup(groupMembers);

                // Both the initial and the applied origins start at previewCenter, with zero
                // rotation. HasAppliedTransform stays false until ExecuteApplyPreviewTransform
                // runs.
                _state.PreviewGroupId = group.Id;
                _state.PreviewViewId = viewPlan.Id;
                _state.PreviewInitialOriginX = previewCenter.X;
                _state.PreviewInitialOriginY = previewCenter.Y;
                _state.AppliedOriginX = previewCenter.X;
                _state.AppliedOriginY = previewCenter.Y;
                _state.AppliedRotationRad = 0.0;
                _state.HasAppliedTransform = false;

                t.Commit();
            }

            _window?.SetPreviewStatus("Контур создан по абсолютным координатам JSON. Можно двигать и вращать.");
            _window?.AppendLog("Filled Region создан по абсолютным координатам JSON.");
        }

        /// <summary>
        /// Stores the preview's current placement as the applied transform. If
        /// TryGetCurrentPlacement fails, nothing in _state changes and only a log line is written.
        /// </summary>
        private void ExecuteApplyPreviewTransform(UIApplication app)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null || uiDoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uiDoc.Document;
            if (!TryGetCurrentPlacement(doc, out double originX, out double originY, out double rotation))
            {
                _window?.AppendLog("Не удалось прочитать текущее положение preview.");
                return;
            }

            _state.AppliedOriginX = originX;
            _state.AppliedOriginY = originY;
            _state.AppliedRotationRad = rotation;
            _state.HasAppliedTransform = true;

            // Offsets are measured from the creation position, not from the previous apply. For
            // example, an initial origin of 10.0 with a current origin of 12.5 gives baseX = 2.5,
            // before FtToM converts it for display.
            double baseX = originX - _state.PreviewInitialOriginX;
            double baseY = originY - _state.PreviewInitialOriginY;

            _window?.SetPreviewStatus(
                $"Положение применено: dX={FtToM(baseX):F3} м; dY={FtToM(baseY):F3} м; Angle={RadToDeg(rotation):F2}°");
            _window?.AppendLog("Положение предпросмотра считано и сохранено.");
        }

        /// <summary>
        /// Removes the outline preview elements listed in state; ExecuteCreatePreviewContour also
        /// calls it first. Without an active document it returns silently and leaves _state
        /// untouched.
        /// </summary>
        private void ExecuteDeletePreviewContour(UIApplication app)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null || uiDoc.Document == null)
                return;

            Document doc = uiDoc.Document;

            List<ElementId> idsToDelete = CollectExistingPreviewIds(doc);

            // When none of the stored ids still resolves in the document, state is reset without
            // opening a transaction or posting a status message.
            if (idsToDelete.Count == 0)
            {
                ResetPreviewState();
                return;
            }

            using (Transaction t = new Transaction(doc, "SmartRebar - Delete Preview"))
            {
                t.Start();
                // Ids were confirmed to exist in this document just above, so the delete list
                // holds only live elements, each one listed once.
                doc.Delete(idsToDelete);
                t.Commit();
            }

            // The reset runs only after Commit. It clears HasAppliedTransform, so the zones
            // command can no longer fall back to a placement applied to a preview that was
            // deleted.
            ResetPreviewState();
            _window?.SetPreviewStatus("Контур удалён.");
            _window?.AppendLog("Контур предпросмотра удалён.");
        }

        /// <summary>
        /// Draws the zone contours of enabled layers on the active plan. Each contour is placed
        /// with the preview's placement, clipped by the selected floor's top face and drawn as
        /// detail curves. A cross marks each problem zone.
        /// </summary>
        private void ExecuteCreateZonesPreview(UIApplication app)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null || uiDoc.Document == null)
            {
                _window?.AppendLog("Нет активного документа Revit.");
                return;
            }

            Document doc = uiDoc.Document;
            ViewPlan viewPlan = uiDoc.ActiveView as ViewPlan;
            if (viewPlan == null)
            {
                _window?.AppendLog("Зоны можно показывать только на 2D плане.");
                return;
            }

            if (_state.LoadedDocument == null)
            {
                _window?.AppendLog("Сначала загрузите JSON.");
                return;
            }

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

            // This checks only the four As switches. A switch can be on while no JSON layer maps
            // to it, and then the loop below draws nothing and reports zero zones.
            if (!HasAnyLayerEnabled())
            {
                _window?.SetZonesStatus("Нужно включить хотя бы один слой As1..As4.");
                _window?.AppendLog("Не выбран ни один слой As1..As4.");
                return;
            }

            Floor floor = doc.GetElement(_state.SelectedFloorId) as Floor;
            if (floor == null)
            {
                _window?.AppendLog("Не удалось получить выбранную плиту.");
                return;
            }

            // The placement comes first from the group's current position, then from the last
            // applied transform, then from the JSON centroid with no rotation.
            RebarPoint2 jsonCentroid = GetJsonCentroidXZ(_state.LoadedDocument);

            // GetJsonCentroidXZ never returns null, so the centroid fallback inside
            // TryGetPlacementForZones always supplies a placement when the first two sources do
            // not.
            if (!TryGetPlacementForZones(doc, viewPlan, jsonCentroid, out double originX, out double originY, out double rotation))
            {
                _window?.AppendLog("Не удалось определить положение зон.");
                return;
            }

            // Old zone curves are deleted in their own transaction only after a placement is
            // known. An earlier failure therefore leaves the previous zones visible.
            ExecuteDeleteZonesPreview(app);

            // Контур плиты
            SlabPlanarGeometry slabGeom = SlabTopFaceService.ExtractTopFaceGeometry(
    floor,
    _state.OpeningsIgnoreThresholdMm);

            // Diagnostic logging only; it reports the placement, the centroid and the slab
            // elevation used by every zone below.
            if (VerboseGeometryDiagnostics)
            {
                _window?.AppendLog(
                    $"DIAG PREVIEW placement(abs-json): origin=({FtToM(originX):F3}; {FtToM(originY):F3}) m; " +
                    $"rotation={RadToDeg(rotation):F3}°; " +
                    $"jsonCentroid=({jsonCentroid.X:F3}; {jsonCentroid.Z:F3}) m; " +
                    $"slabElev={FtToM(slabGeom.Elevation):F3} m");
            }

            // created counts zones that reached drawing, and one zone may add several clipped
            // contours. skipped counts zones with fewer than three points or with nothing left
            // after clipping. problems counts crosses drawn.
            List<ElementId> createdIds = new List<ElementId>();
            int created = 0;
            int skipped = 0;
            int problems = 0;
            int clippedContours = 0;

            using (Transaction t = new Transaction(doc, "SmartRebar - Create Clipped Zones Preview"))
            {
                t.Start();

                // Layers are drawn in ModelLayerIndex order, with null layers keyed as 0.
                // IsLayerEnabled then drops null layers and layers without an enabled mapping. A
                // kept layer can still have null Zones.
                foreach (RebarLayer layer in _state.LoadedDocument.Layers
                    .OrderBy(x => x?.ModelLayerIndex ?? 0)
                    .Where(IsLayerEnabled))
                {
                    if (layer?.Zones == null)
                        continue;

                    foreach (RebarZone zone in layer.Zones)
                    {
                        // A polygon needs at least three corners; shorter or missing contours are
                        // counted as skipped, not as errors.
                        RebarZoneContour contour = GetZoneContour(zone);

                        if (contour == null || contour.CornersXZ == null || contour.CornersXZ.Length < 3)
                        {
                            skipped++;
                            continue;
                        }

                        // Контур зоны строим только по VisualContour из JSON / окна
                        List<UV> transformedZonePolygonXY = BuildTransformedZonePolygonXY(
                            contour.CornersXZ,
                            jsonCentroid,
                            originX,
                            originY,
                            rotation);

                        // The count is checked again because the closing duplicate point is
                        // removed. For example, a triangle listed as four points with the first
                        // repeated keeps three points, while a two-point line listed as three
                        // drops to two.
                        if (transformedZonePolygonXY.Count < 3)
                        {
                            skipped++;
                            continue;
                        }

                        // Подрезка зоны по выбранной плите Revit.
                        // ВАЖНО: зона может распасться на несколько независимых контуров.
                        List<List<UV>> clippedZonePolygons = PolygonClipService.ClipZoneBySlab(
                            transformedZonePolygonXY,
                            slabGeom);

                        // A zone lying fully outside the slab yields a null or empty result; it is
                        // logged under its own tag and skipped.
                        if (clippedZonePolygons == null || clippedZonePolygons.Count == 0)
                        {
                            AppendDetailedZoneLogs(
                                "PREVIEW-CLIP-EMPTY",
                                layer,
                                zone,
                                contour,
                                transformedZonePolygonXY,
                                null,
                                rotation,
                                slabGeom,
                                null);

                            skipped++;
                            continue;
                        }

                        AppendDetailedZoneLogs(
                            "PREVIEW",
                            layer,
                            zone,
                            contour,
                            transformedZonePolygonXY,
                            clippedZonePolygons,
                            rotation,
                            slabGeom,
                            null);

                        // Рисуем каждый подрезанный контур отдельными detail curves.
                        foreach (List<UV> clippedZonePolygon in clippedZonePolygons)
                        {
                            // Clipped polygons are 2D plan coordinates. They are lifted to the
                            // slab's top-face elevation from slabGeom, not to the view level used
                            // by the outline preview.
                            List<XYZ> transformedContourXYZ = clippedZonePolygon
                                .Select(p => new XYZ(p.U, p.V, slabGeom.Elevation))
                                .ToList();

                            CreatePolygonDetailCurves(doc, viewPlan, transformedContourXYZ, createdIds);
                            clippedContours++;
                        }

                        // Проблемная отметка по JSON center.
                        if (zone.IsProblem)
                        {
                            // The cross is placed from the JSON CenterXZ with the same placement
                            // as the contour, so it is drawn even if clipping removed the area
                            // around that point.
                            XYZ jsonCenterXYZ = TransformPointXZ(
                                zone.CenterXZ,
                                jsonCentroid,
                                originX,
                                originY,
                                rotation,
                                slabGeom.Elevation);

                            CreateProblemCross(doc, viewPlan, jsonCenterXYZ, createdIds);
                            problems++;
                        }

                        // Incremented once per zone that produced at least one clipped contour,
                        // however many contours it split into.
                        created++;
                    }
                }

                t.Commit();
            }

            // The ids are recorded only after Commit and replace the previous list, so the next
            // ExecuteDeleteZonesPreview removes exactly these elements.
            _state.ZonesPreviewElementIds.Clear();
            _state.ZonesPreviewElementIds.AddRange(createdIds);
            _state.ZonesPreviewViewId = viewPlan.Id;

            _window?.SetZonesStatus(
                $"Показано зон: {created}; подрезанных контуров: {clippedContours}; проблемных: {problems}; пропущено: {skipped}");

            _window?.AppendLog($"Зоны показаны по VisualContour и подрезаны по выбранной плите Revit. Контуров: {clippedContours}, зон: {created}.");
        }

        /// <summary>
        /// Maps JSON corners into plan coordinates with the given origin and rotation at elevation
        /// 0, keeping only X and Y as UV for clipping.
        /// </summary>
        private List<UV> BuildTransformedZonePolygonXY(
    RebarPoint2[] sourcePoints,
    RebarPoint2 jsonCentroid,
    double originX,
    double originY,
    double rotation)
        {
            List<UV> result = new List<UV>();

            if (sourcePoints == null)
                return result;

            foreach (RebarPoint2 p in sourcePoints)
            {
                XYZ v = TransformPointXZ(p, jsonCentroid, originX, originY, rotation, 0.0);
                result.Add(new UV(v.X, v.Y));
            }

            // убираем замыкающую дубликат-точку
            if (result.Count > 1)
            {
                // An input that repeats its first corner at the end would otherwise produce a
                // zero-length closing edge after transformation.
                UV first = result[0];
                UV last = result[result.Count - 1];

                double dx = first.U - last.U;
                double dy = first.V - last.V;

                // The 1e-9 tolerance is in transformed plan units. For example, a last point 1e-12
                // away from the first is treated as the same point and removed.
                if (Math.Sqrt(dx * dx + dy * dy) < 1e-9)
                    result.RemoveAt(result.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Reports whether any of the four mapping switches is on, regardless of which layers the
        /// JSON contains.
        /// </summary>
        private bool HasAnyLayerEnabled()
        {
            return _state.As1Mapping.Enabled
                || _state.As2Mapping.Enabled
                || _state.As3Mapping.Enabled
                || _state.As4Mapping.Enabled;
        }

        /// <summary>
        /// Resolves a JSON layer to one of the four mappings. Each branch accepts either the index
        /// or the name, and the branches are tested from As1 to As4. For example, ModelLayerIndex 3
        /// with the name "As1" returns As1Mapping, because the name matches in the first test.
        /// </summary>
        private LayerGenerationMapping GetLayerMapping(RebarLayer layer)
        {
            if (layer == null)
                return null;

            // Layer is preferred over ModelLayerName. When both are null the text is empty, which
            // matches no name, so only the index can map the layer.
            string layerText =
                layer.Layer
                ?? layer.ModelLayerName
                ?? string.Empty;

            // Сопоставление по ModelLayerIndex или по имени слоя
            if (layer.ModelLayerIndex == 1 || layerText.Equals("As1", StringComparison.OrdinalIgnoreCase))
                return _state.As1Mapping;

            if (layer.ModelLayerIndex == 2 || layerText.Equals("As2", StringComparison.OrdinalIgnoreCase))
                return _state.As2Mapping;

            if (layer.ModelLayerIndex == 3 || layerText.Equals("As3", StringComparison.OrdinalIgnoreCase))
                return _state.As3Mapping;

            if (layer.ModelLayerIndex == 4 || layerText.Equals("As4", StringComparison.OrdinalIgnoreCase))
                return _state.As4Mapping;

            return null;
        }

        /// <summary>
        /// A null layer, an unmapped layer or a disabled mapping all yield false.
        /// </summary>
        private bool IsLayerEnabled(RebarLayer layer)
        {
            return GetLayerMapping(layer)?.Enabled == true;
        }

        /// <summary>
        /// Removes the zone preview curves recorded in state. Without an active document it returns
        /// silently and leaves the recorded ids in place.
        /// </summary>
        private void ExecuteDeleteZonesPreview(UIApplication app)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null || uiDoc.Document == null)
                return;

            Document doc = uiDoc.Document;

            // Удаляем только элементы, которые действительно лежат в текущем документе.
            List<ElementId> idsToDelete = _state.ZonesPreviewElementIds
                .Where(id => id != null
                    && id != ElementId.InvalidElementId
                    && doc.GetElement(id) != null)
                .ToList();

            // Even with nothing to delete, the id list and view id are cleared and the status is
            // updated. A stale list is therefore never carried forward.
            if (idsToDelete.Count == 0)
            {
                _state.ZonesPreviewElementIds.Clear();
                _state.ZonesPreviewViewId = ElementId.InvalidElementId;
                _window?.SetZonesStatus("Зоны удалены.");
                return;
            }

            using (Transaction t = new Transaction(doc, "SmartRebar - Delete Zones Preview"))
            {
                t.Start();
                // Ids that were null, invalid or already gone from the document were filtered out
                // above, so the delete list holds only live elements.
                doc.Delete(idsToDelete);
                t.Commit();
            }

            _state.ZonesPreviewElementIds.Clear();
            _state.ZonesPreviewViewId = ElementId.InvalidElementId;
            _window?.SetZonesStatus("Зоны удалены.");
            _window?.AppendLog("Контуры зон удалены.");
        }

        /// <summary>
        /// Gathers the stored outline-preview ids that still exist in the document, group first.
        /// The HashSet keyed by IntegerValue keeps an id that appears in more than one state field
        /// from being listed twice.
        /// </summary>
        private List<ElementId> CollectExistingPreviewIds(Document doc)
        {
            List<ElementId> result = new List<ElementId>();
            HashSet<int> uniqueIds = new HashSet<int>();

            void TryAdd(ElementId id)
            {
                if (id == null || id == ElementId.InvalidElementId)
                    return;

                if (doc.GetElement(id) == null)
                    return;

                int key = id.IntegerValue;
                if (uniqueIds.Contains(key))
                    return;

                uniqueIds.Add(key);
                result.Add(id);
            }

            TryAdd(_state.PreviewGroupId);
            TryAdd(_state.PreviewFilledRegionId);
            TryAdd(_state.PreviewAnchorXId);
            TryAdd(_state.PreviewAnchorYId);

            return result;
        }

        /// <summary>
        /// Puts every outline-preview field back to its default. HasAppliedTransform is cleared
        /// along with the ids.
        /// </summary>
        private void ResetPreviewState()
        {
            _state.PreviewGroupId = ElementId.InvalidElementId;
            _state.PreviewFilledRegionId = ElementId.InvalidElementId;
            _state.PreviewAnchorXId = ElementId.InvalidElementId;
            _state.PreviewAnchorYId = ElementId.InvalidElementId;
            _state.PreviewViewId = ElementId.InvalidElementId;
            _state.PreviewInitialOriginX = 0.0;
            _state.PreviewInitialOriginY = 0.0;
            _state.AppliedOriginX = 0.0;
            _state.AppliedOriginY = 0.0;
            _state.AppliedRotationRad = 0.0;
            _state.HasAppliedTransform = false;
        }

        /// <summary>
        /// Returns the plan center of the floor's bounding box. The view-specific box is tried
        /// first, then the model box. Z comes from the view level, not from the floor. It throws
        /// when neither box is available.
        /// </summary>
        private XYZ GetFloorPlanCenter(Floor floor, ViewPlan viewPlan)
        {
            BoundingBoxXYZ bb = floor.get_BoundingBox(viewPlan);
            if (bb == null)
                bb = floor.get_BoundingBox(null);

            if (bb == null)
                throw new InvalidOperationException("Не удалось получить BoundingBox выбранной плиты.");

            double cx = 0.5 * (bb.Min.X + bb.Max.X);
            double cy = 0.5 * (bb.Min.Y + bb.Max.Y);
            double z = GetViewElevation(viewPlan);

            return new XYZ(cx, cy, z);
        }

        /// <summary>
        /// Plans without a generating level get elevation 0.
        /// </summary>
        private double GetViewElevation(ViewPlan viewPlan)
        {
            if (viewPlan?.GenLevel != null)
                return viewPlan.GenLevel.Elevation;
            return 0.0;
        }

        /// <summary>
        /// Создаёт отдельный заметный контур для проблемной зоны.
        /// </summary>
        private FilledRegion TryCreateProblemZoneHighlight(
            Document doc,
            ViewPlan viewPlan,
            IList<UV> polygon,
            double elevation)
        {
            // Null arguments throw, but a degenerate polygon or a missing region type returns
            // null. FilledRegion.Create and the overrides modify the document, so the caller must
            // already have a transaction open.
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (viewPlan == null) throw new ArgumentNullException(nameof(viewPlan));
            if (polygon == null || polygon.Count < 3)
                return null;

            ElementId filledRegionTypeId = GetAnyFilledRegionTypeId(doc);
            if (filledRegionTypeId == null || filledRegionTypeId == ElementId.InvalidElementId)
                return null;

            // The loop is requested counterclockwise; a polygon with fewer than three distinct
            // points gives null and no region is created.
            CurveLoop boundaryLoop = BuildCurveLoopFromUvPolygon(polygon, elevation, wantCounterClockwise: true);
            if (boundaryLoop == null)
                return null;

            FilledRegion filledRegion = FilledRegion.Create(
                doc,
                filledRegionTypeId,
                viewPlan.Id,
                new List<CurveLoop> { boundaryLoop });

            if (filledRegion == null)
                return null;

            // Пытаемся сделать красным. На части шаблонов/локалей override может не сработать,
            // но FilledRegion всё равно уже создан. Поэтому ошибку здесь игнорируем.
            TryApplyProblemHighlightOverrides(doc, viewPlan, filledRegion.Id);

            return filledRegion;
        }

        /// <summary>
        /// Builds a closed loop from UV points at one elevation. The closing duplicate is removed
        /// and the orientation is fixed before edges are added. Edges shorter than 1e-9 are
        /// skipped, because Line.CreateBound rejects curves that are too short.
        /// </summary>
        private CurveLoop BuildCurveLoopFromUvPolygon(IList<UV> polygon, double elevation, bool wantCounterClockwise)
        {
            if (polygon == null)
                return null;

            List<XYZ> pts = polygon
                .Select(p => new XYZ(p.U, p.V, elevation))
                .ToList();

            RemoveClosingDuplicate(pts);
            if (pts.Count < 3)
                return null;

            EnsureOrientation(pts, wantCounterClockwise);

            CurveLoop loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++)
            {
                XYZ a = pts[i];
                // The modulo wraps the last point back to the first, which closes the loop without
                // storing a repeated point.
                XYZ b = pts[(i + 1) % pts.Count];

                if (a.DistanceTo(b) < 1e-9)
                    continue;

                loop.Append(Line.CreateBound(a, b));
            }

            return loop;
        }

        /// <summary>
        /// Invalid arguments return without changing anything; any exception from the override
        /// calls is swallowed, so a failed highlight never cancels the surrounding transaction.
        /// </summary>
        private void TryApplyProblemHighlightOverrides(Document doc, View view, ElementId elementId)
        {
            if (doc == null || view == null || elementId == null || elementId == ElementId.InvalidElementId)
                return;

            try
            {
                OverrideGraphicSettings ogs = new OverrideGraphicSettings();

                // Красный цвет линии и штриховки
                Color red = new Color(255, 80, 80);
                // The colour (255, 80, 80) goes on the projection lines, and surface transparency
                // is set to 65.
                ogs.SetProjectionLineColor(red);
                ogs.SetSurfaceTransparency(65);

                // Если в документе есть сплошной паттерн — применим его
                // Чтобы заметность была надёжной, даже без transparency.
                ElementId solidFillPatternId = FindSolidFillPatternId(doc);
                // The solid foreground pattern is set only when the document contains one;
                // otherwise only the line colour and transparency apply.
                if (solidFillPatternId != null && solidFillPatternId != ElementId.InvalidElementId)
                {
                    ogs.SetSurfaceForegroundPatternId(solidFillPatternId);
                    ogs.SetSurfaceForegroundPatternColor(red);
                }

                // Overrides are per view and per element, so the highlight appears only in this
                // view and on this region.
                view.SetElementOverrides(elementId, ogs);
            }
            catch
            {
                // Override не критичен — контур уже создан.
            }
        }

        /// <summary>
        /// Returns the first FillPatternElement whose pattern reports IsSolidFill, in collector
        /// order. InvalidElementId means none was found or doc is null.
        /// </summary>
        private ElementId FindSolidFillPatternId(Document doc)
        {
            if (doc == null)
                return ElementId.InvalidElementId;

            FillPatternElement fillPattern = new FilteredElementCollector(doc)
                .OfClass(typeof(FillPatternElement))
                .Cast<FillPatternElement>()
                .FirstOrDefault(x => x.GetFillPattern() != null && x.GetFillPattern().IsSolidFill);

            return fillPattern?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Takes the first FilledRegionType in collector order, with no filtering by name or style.
        /// InvalidElementId means the document has none.
        /// </summary>
        private ElementId GetAnyFilledRegionTypeId(Document doc)
        {
            FilledRegionType filledRegionType = new FilteredElementCollector(doc)
                .OfClass(typeof(FilledRegionType))
                .Cast<FilledRegionType>()
                .FirstOrDefault();

            return filledRegionType?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Uses Slab.CentroidXZ when it is present. Otherwise it returns the mean of the outer
        /// contour points, and the origin when there are none. For example, the points (0,0),
        /// (4,0), (4,2), (0,2) give (2, 1).
        /// </summary>
        private RebarPoint2 GetJsonCentroidXZ(RebarZonesDocument document)
        {
            if (document?.Slab?.CentroidXZ != null)
                return document.Slab.CentroidXZ;

            RebarPoint2[] pts = document?.Slab?.OuterContour?.PointsXZ;
            if (pts == null || pts.Length == 0)
                return new RebarPoint2 { X = 0f, Z = 0f };

            double sumX = 0.0;
            double sumZ = 0.0;

            foreach (RebarPoint2 p in pts)
            {
                sumX += p.X;
                sumZ += p.Z;
            }

            return new RebarPoint2
            {
                X = (float)(sumX / pts.Length),
                Z = (float)(sumZ / pts.Length)
            };
        }

        /// <summary>
        /// Builds the outer loop first, then one loop per hole. Holes with fewer than three points,
        /// or whose loop collapses, are skipped without affecting the others.
        /// </summary>
        private List<CurveLoop> BuildPreviewLoops(RebarZonesDocument document, RebarPoint2 jsonCentroid, XYZ previewCenter)
        {
            List<CurveLoop> loops = new List<CurveLoop>();

            RebarSlabContourLoop outer = document.Slab?.OuterContour;
            if (outer?.PointsXZ != null && outer.PointsXZ.Length >= 3)
            {
                CurveLoop outerLoop = BuildCurveLoopFromPointsXZ(
                    outer.PointsXZ,
                    jsonCentroid,
                    previewCenter,
                    wantCounterClockwise: true);

                if (outerLoop != null)
                    loops.Add(outerLoop);
            }

            if (document.Slab?.Holes != null)
            {
                foreach (RebarSlabContourLoop hole in document.Slab.Holes)
                {
                    if (hole?.PointsXZ == null || hole.PointsXZ.Length < 3)
                        continue;

                    CurveLoop holeLoop = BuildCurveLoopFromPointsXZ(
                        hole.PointsXZ,
                        jsonCentroid,
                        previewCenter,
                        wantCounterClockwise: false);

                    if (holeLoop != null)
                        loops.Add(holeLoop);
                }
            }

            return loops;
        }

        /// <summary>
        /// Places each JSON point around previewCenter with zero rotation at previewCenter's
        /// elevation. It then drops the closing duplicate, enforces the requested orientation and
        /// joins consecutive points with lines, wrapping from the last point back to the first.
        /// </summary>
        private CurveLoop BuildCurveLoopFromPointsXZ(RebarPoint2[] pointsXZ, RebarPoint2 jsonCentroid,
            XYZ previewCenter, bool wantCounterClockwise)
        {
            List<XYZ> rotated = new List<XYZ>();

            foreach (RebarPoint2 p in pointsXZ)
            {
                XYZ v = TransformPointXZ(p, jsonCentroid, previewCenter.X, previewCenter.Y, 0.0, previewCenter.Z);
                rotated.Add(v);
            }

            RemoveClosingDuplicate(rotated);
            // Fewer than three points after duplicate removal cannot enclose an area, so null is
            // returned and the caller omits this loop.
            if (rotated.Count < 3)
                return null;

            EnsureOrientation(rotated, wantCounterClockwise);

            CurveLoop loop = new CurveLoop();
            for (int i = 0; i < rotated.Count; i++)
            {
                XYZ a = rotated[i];
                XYZ b = rotated[(i + 1) % rotated.Count];

                // Consecutive points closer than 1e-9 are skipped, so repeated vertices in the
                // JSON do not produce zero-length lines.
                if (a.DistanceTo(b) < 1e-9)
                    continue;

                loop.Append(Line.CreateBound(a, b));
            }

            return loop;
        }

        /// <summary>
        /// Tries three sources in order: the live placement from TryGetCurrentPlacement, then the
        /// last applied transform, then the JSON centroid through MToFt with zero rotation. Zeros
        /// and false come back only when all three fail.
        /// </summary>
        private bool TryGetPlacementForZones(
            Document doc,
            ViewPlan viewPlan,
            RebarPoint2 jsonCentroid,
            out double originX,
            out double originY,
            out double rotation)
        {
            if (TryGetCurrentPlacement(doc, out originX, out originY, out rotation))
                return true;

            if (_state.HasAppliedTransform)
            {
                originX = _state.AppliedOriginX;
                originY = _state.AppliedOriginY;
                rotation = _state.AppliedRotationRad;
                return true;
            }

            if (jsonCentroid != null)
            {
                originX = MToFt(jsonCentroid.X);
                originY = MToFt(jsonCentroid.Z);
                rotation = 0.0;
                return true;
            }

            originX = 0.0;
            originY = 0.0;
            rotation = 0.0;
            return false;
        }

    }
}
