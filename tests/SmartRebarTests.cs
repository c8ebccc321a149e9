/*
 * Tests of a Revit rebar add-in run against a document built in code. The constructor creates a
 * level, a plan view, a floor with an opening, a wall, a grid and one of each type the add-in
 * lists, then wires up a session state, an external event handler and a window. Tests fill the
 * shared state through Prepare from a zones JSON written to a temp folder, call the handler's
 * private request methods by reflection, and read the results back from the document, the state
 * and the window's texts and log. Lengths are written in metres and converted to feet with Ft.
 * Console output is captured so dialog text can be checked, and Dispose restores it and deletes
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using SmartRebar.Commands;
using SmartRebar.Infrastructure;
using SmartRebar.Models;
using SmartRebar.Services;
using SmartRebar.UI;
using Xunit;

/// <summary>
/// The SmartRebar add-in on a stand-in project: a 10 x 6 m floor with a 1 x 1 m opening, its plan
/// view and the types a project holds. The licence gate refuses here, so the requests it guards are
/// called through the handler's own request methods.
/// </summary>
public class SmartRebarTests : IDisposable
{
    /// <summary>
    /// Feet per metre, about 3.2808. Multiply a metre value by it to get the feet the document
    /// uses.
    /// </summary>
    const double Ft = 1 / 0.3048;
    /// <summary>
    /// Each test instance gets a unique folder, so JSON and XML files are never shared between
    /// tests.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "smartrebar-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so Dispose can restore the real console after the captured one.
    /// </summary>
    readonly TextWriter consoleOut = Console.Out;
    readonly StringWriter console = new StringWriter();
    readonly Document doc = new Document();
    readonly UIApplication app;
    readonly ViewPlan plan;
    readonly Floor floor;
    readonly Wall wall;
    readonly SmartRebarSessionState state = new SmartRebarSessionState();
    readonly SmartRebarExternalEventHandler handler;
    readonly MainWindow window = new MainWindow();
    /// <summary>
    /// Ids of the types that Prepare puts into the state and that the type lists are checked
    /// against.
    /// </summary>
    readonly ElementId areaType, pathType, bar12, tagType, spanType, dimType;

    public SmartRebarTests()
    {
        Directory.CreateDirectory(dir);
        Console.SetOut(console);
        // The elevation of 10.0 feet reappears later as the slab elevation and as the preview's z.
        var level = new Level(doc, "L1", 10.0);
        plan = new ViewPlan(doc, "Plan L1", level);
        // The outer loop is 10 x 6 m, and the second loop is the opening from 7 to 8 m in x and
        // 3.5 to 4.5 m in y.
        floor = new Floor(doc, level, new[] { Loop(0, 0, 10, 6), Loop(7, 3.5, 8, 4.5) });
        wall = new Wall(doc);
        // The grid runs along y at x 0 and reaches 1 m past the slab on each side.
        new Grid(doc, "A", Line.CreateBound(new XYZ(0, -1 * Ft, 0), new XYZ(0, 7 * Ft, 0)));
        areaType = new AreaReinforcementType(doc, "Area 1").Id;
        pathType = new PathReinforcementType(doc, "Path 1").Id;
        bar12 = new RebarBarType(doc, "12 A500").Id;
        new RebarHookType(doc, "90");
        tagType = new FamilySymbol(doc, BuiltInCategory.OST_AreaReinTags, "Area Tag", "Standard").Id;
        spanType = new FamilySymbol(doc, BuiltInCategory.OST_AreaReinSpanSymbol, "Span", "Standard").Id;
        new FamilySymbol(doc, BuiltInCategory.OST_PathReinTags, "Path Tag", "Standard");
        dimType = new DimensionType(doc, "Linear 2.5", DimensionStyleType.Linear).Id;
        // The spot dimension type and the filled region type are created without keeping their
        // ids. The filled region type is what previews and highlights draw with, and two tests
        // delete it.
        new DimensionType(doc, "Spot", DimensionStyleType.SpotElevation);
        new FilledRegionType(doc, "Solid red");
        // The handler sees the plan as the active view through this application.
        app = new UIApplication(new UIDocument(doc) { ActiveView = plan });
        handler = new SmartRebarExternalEventHandler(state);
        handler.SetWindow(window);
    }

    public void Dispose()
    {
        Console.SetOut(consoleOut);
        // The recursive delete removes every JSON and XML file a test wrote.
        Directory.Delete(dir, true);
    }

    static CurveLoop Loop(double x0, double z0, double x1, double z1)
    {
        var loop = new CurveLoop();
        // Corners go (x0, z0), (x1, z0), (x1, z1), (x0, z1). The JSON's Z becomes the plan's Y,
        // scaled to feet.
        var p = new[] { new XYZ(x0 * Ft, z0 * Ft, 0), new XYZ(x1 * Ft, z0 * Ft, 0), new XYZ(x1 * Ft, z1 * Ft, 0), new XYZ(x0 * Ft, z1 * Ft, 0) };
        // The edge for i = 3 closes the loop back to the first corner.
        for (int i = 0; i < 4; i++) loop.Append(Line.CreateBound(p[i], p[(i + 1) % 4]));
        return loop;
    }

    static RebarPoint2[] Rect(float x0, float z0, float x1, float z1)
    {
        // Same corner order as Loop, but in metres, for the JSON side.
        return new[] { P(x0, z0), P(x1, z0), P(x1, z1), P(x0, z1) };
    }

    static RebarPoint2 P(float x, float z) { return new RebarPoint2 { X = x, Z = z }; }

    static RebarZone Zone(string id, RebarPoint2[] corners, int diameter = 12, bool problem = false)
    {
        // The centre is the average of the corners: for Z1, Rect(1, 1, 3, 2.5) gives (2, 1.75).
        // The step is always 200 mm.
        return new RebarZone
        {
            Id = id, SelectedDiameterMm = diameter, SelectedStepMm = 200, IsProblem = problem,
            CenterXZ = P(corners.Average(c => c.X), corners.Average(c => c.Z)),
            VisualContour = new RebarZoneContour { CornersXZ = corners }
        };
    }

    /// <summary>The zones file as the first part exports it: Z1 and Z2 side by side, Z3 over the
    /// opening, Z4 over the slab edge (a problem zone), Z5 with a diameter that has no bar type.</summary>
    string WriteZonesJson()
    {
        // Z4 spans x 9 to 11, so 1 m of it lies past the slab edge at 10. Z3 spans 7.5 to 9.5 by 3
        // to 5, so it covers the part of the opening from x 7.5 to 8. Z5 asks for diameter 16, but
        // Prepare maps only 12.
        var file = new RebarZonesDocument
        {
            SchemaVersion = 1, ApplicationName = "QuaveZo", LengthUnit = "m",
            Slab = new RebarSlabGeometry
            {
                CentroidXZ = P(5, 3),
                OuterContour = new RebarSlabContourLoop { PointsXZ = Rect(0, 0, 10, 6) },
                Holes = new[] { new RebarSlabContourLoop { PointsXZ = Rect(7, 3.5f, 8, 4.5f) } }
            },
            Layers = new[]
            {
                new RebarLayer
                {
                    // ZoneCount matches the five zones below.
                    Layer = "As1", ModelLayerIndex = 1, ModelLayerName = "As1", ZoneCount = 5,
                    Zones = new[]
                    {
                        Zone("Z1", Rect(1, 1, 3, 2.5f)), Zone("Z2", Rect(3, 1, 5, 2.5f)), Zone("Z3", Rect(7.5f, 3, 9.5f, 5)),
                        Zone("Z4", Rect(9, 0.5f, 11, 2), problem: true), Zone("Z5", Rect(1, 4, 2, 5), diameter: 16)
                    }
                }
            }
        };
        string path = Path.Combine(dir, "rebar_zones_export.json");
        File.WriteAllText(path, JsonConvert.SerializeObject(file, Formatting.Indented));
        return path;
    }

    void Request(string method)
    {
        // Invoke wraps anything thrown inside in TargetInvocationException. Rethrowing the inner
        // exception lets a test assert the real type, as the pick test does with
        // OperationCanceledException.
        try { typeof(SmartRebarExternalEventHandler).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, new object[] { app }); }
        catch (TargetInvocationException ex) { throw ex.InnerException; }
    }

    /// <summary>
    /// Fills the session state the way the window would after a JSON load and type choices. The
    /// path type stays invalid unless withPath is set, and only diameter 12 has a bar type.
    /// </summary>
    void Prepare(bool withPath = false)
    {
        state.LoadedDocument = JsonLoader.LoadFromFile(WriteZonesJson());
        state.SelectedFloorId = floor.Id;
        state.As1Mapping.Enabled = true;
        state.SelectedAreaReinforcementTypeId = areaType;
        state.SelectedPathReinforcementTypeId = withPath ? pathType : ElementId.InvalidElementId;
        state.DiameterToBarTypeId[12] = bar12;
        state.SelectedAreaReinforcementTagTypeId = tagType;
        state.SelectedAreaReinforcementSpanSymbolTypeId = spanType;
        state.SelectedDimensionTypeId = dimType;
    }

    /// <summary>
    /// Collects every document element of exact class T.
    /// </summary>
    IEnumerable<T> All<T>() where T : Element { return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>(); }

    /// <summary>
    /// Reads a built-in parameter as a string. Used for the comment and mark texts of generated
    /// elements.
    /// </summary>
    static string Text(Element e, BuiltInParameter p) { return e.get_Parameter(p).AsString(); }

    [Fact]
    public void Command_IsRefusedByTheLicenceGate_AndTheGateDropsRequests()
    {
        string message = null;
        Result result = new SmartRebarCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet());

        Assert.Equal(Result.Cancelled, result);
        Assert.Contains("QuaveZo", message);
        // The refusal dialog's text must show up in the captured console output with this prefix.
        Assert.Contains("[TaskDialog] SmartRebar: " + message, console.ToString());

        app.ActiveUIDocument.Selection.UserClicks.Enqueue(floor);
        handler.MakeRequest(SmartRebarRequestId.PickSlab);
        // Going through MakeRequest and Execute, the request is dropped. No floor is selected, the
        // queued click is never consumed, and the refusal message reaches the window log.
        handler.Execute(app);
        Assert.Equal(ElementId.InvalidElementId, state.SelectedFloorId);
        Assert.Single(app.ActiveUIDocument.Selection.UserClicks);
        Assert.Contains(message, window.Log);
    }

    [Fact]
    public void ZonesJson_LoadsWithItsSummary_AndBadFilesGiveTheirError()
    {
        string path = WriteZonesJson();
        RebarZonesDocument loaded = JsonLoader.LoadFromFile(path);
        string summary = SummaryBuilder.Build(loaded, path);

        Assert.Equal(5, loaded.Layers[0].Zones.Length);
        Assert.Equal(3f, loaded.Layers[0].Zones[1].VisualContour.CornersXZ[0].X);
        Assert.Contains("Файл: " + path, summary);
        Assert.Contains("OuterContour points: 4", summary);
        Assert.Contains("Holes count: 1", summary);
        // The layer line shows an empty direction, angle 0, background 0/0 and five zones.
        Assert.Contains("As1 | Layer=As1 | Dir= | Angle=0 | Bg=0/0 | Zones=5", summary);

        // A truncated document fails JSON parsing, and ThrowsAny accepts any subtype of
        // JsonException.
        File.WriteAllText(path, "{ \"SchemaVersion\": ");
        Assert.ThrowsAny<JsonException>(() => JsonLoader.LoadFromFile(path));
        // The literal null parses to no document, which the loader rejects with
        // InvalidDataException.
        File.WriteAllText(path, "null");
        Assert.Throws<InvalidDataException>(() => JsonLoader.LoadFromFile(path));
        Assert.Throws<FileNotFoundException>(() => JsonLoader.LoadFromFile(Path.Combine(dir, "none.json")));
    }

    [Fact]
    public void ValidateView_PickSlab_AndLoadTypes()
    {
        // For a plan view the text starts with the view's name and its integer id.
        Request("ExecuteValidateActiveView");
        Assert.StartsWith("Plan L1 | Id=" + plan.Id.IntegerValue, window.Texts["ActiveView"]);
        app.ActiveUIDocument.ActiveView = new View3D(doc, "{3D}");
        Request("ExecuteValidateActiveView");
        Assert.Equal("Не 2D план: {3D}", window.Texts["ActiveView"]);

        // Only floors can be picked: the click on the wall does not pick.
        app.ActiveUIDocument.Selection.UserClicks.Enqueue(wall);
        app.ActiveUIDocument.Selection.UserClicks.Enqueue(floor);
        // The wall click is skipped, the next click picks the floor, and its id goes into the
        // state.
        Request("ExecutePickSlab");
        Assert.Equal(floor.Id, state.SelectedFloorId);
        app.ActiveUIDocument.Selection.UserClicks.Enqueue(wall);
        // With only the wall click queued, picking ends cancelled and the earlier selection is
        // kept.
        Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => Request("ExecutePickSlab"));
        Assert.Equal(floor.Id, state.SelectedFloorId);

        Request("ExecuteLoadGenerationTypes");
        RevitOptionItem[][] types = window.GenerationTypes;
        // Nine lists, each holding the single matching type made in the constructor. Tags are
        // shown as "family: type". List 7 stays empty even though a spot dimension type and a
        // filled region type exist.
        Assert.Equal(9, types.Length);
        Assert.Equal(areaType, types[0].Single().Id);
        Assert.Equal(pathType, types[1].Single().Id);
        Assert.Equal("90", types[2].Single().DisplayName);
        Assert.Equal(bar12, types[3].Single().Id);
        Assert.Equal("Area Tag: Standard", types[4].Single().DisplayName);
        Assert.Equal(spanType, types[5].Single().Id);
        Assert.Equal("Path Tag: Standard", types[6].Single().DisplayName);
        Assert.Empty(types[7]);
        Assert.Equal(dimType, types[8].Single().Id);
    }

    [Fact]
    public void PlacementPreview_IsCreatedFromTheJsonOutline_ReadBackAfterAMove_AndDeleted()
    {
        Prepare();
        Request("ExecuteCreatePreviewContour");
        var region = (FilledRegion)doc.GetElement(state.PreviewFilledRegionId);
        BoundingBoxXYZ box = region.get_BoundingBox(plan);
        // The box's maximum is 10 by 6 m in feet, and the region sits at the level's elevation of
        // 10 feet.
        Assert.Equal(10 * Ft, box.Max.X, 6);
        Assert.Equal(6 * Ft, box.Max.Y, 6);
        Assert.Equal(10.0, box.Min.Z, 6);
        // Dividing the line count by four gives two four-sided loops: the outline and the opening.
        Assert.Equal(2, region.get_Geometry(new Options()).OfType<Line>().Count() / 4);
        Assert.IsType<Group>(doc.GetElement(state.PreviewGroupId));

        // The user moves the group 1 m along X and turns it by 90 degrees.
        var anchorX = (DetailCurve)doc.GetElement(state.PreviewAnchorXId);
        using (var t = new Transaction(doc, "move"))
        {
            t.Start();
            // The anchor now starts at x 6 m and runs along +y. Applying the change therefore
            // reads origin x 6 m, dX 1 m from the slab centroid's x of 5, and a rotation of pi /
            // 2.
            anchorX.GeometryCurve = Line.CreateBound(new XYZ(6 * Ft, 3 * Ft, 10), new XYZ(6 * Ft, 4 * Ft, 10));
            t.Commit();
        }
        Request("ExecuteApplyPreviewTransform");
        Assert.True(state.HasAppliedTransform);
        Assert.Equal(6 * Ft, state.AppliedOriginX, 6);
        Assert.Equal(Math.PI / 2, state.AppliedRotationRad, 6);
        // Commas become dots so the check holds under cultures that use a comma as the decimal
        // separator.
        Assert.Equal("Положение применено: dX=1.000 м; dY=0.000 м; Angle=90.00°", window.Texts["Preview"].Replace(',', '.'));

        // Deleting removes the region and its detail curves and resets the group id.
        Request("ExecuteDeletePreviewContour");
        Assert.Empty(All<FilledRegion>());
        Assert.Empty(All<DetailCurve>());
        Assert.Equal(ElementId.InvalidElementId, state.PreviewGroupId);
    }

    [Fact]
    public void PlacementPreview_WithoutAFilledRegionType_IsReportedAndNotStarted()
    {
        Prepare();
        using (var t = new Transaction(doc, "purge"))
        {
            t.Start();
            // Once every filled region type is deleted, the preview has nothing to draw with.
            doc.Delete(All<FilledRegionType>().Select(x => x.Id).ToList());
            t.Commit();
        }
        Request("ExecuteCreatePreviewContour");
        Assert.Contains("В документе не найден ни один Filled Region Type.", window.Log);
        Assert.Empty(All<FilledRegion>());
    }

    [Fact]
    public void ZonesPreview_ClipsZonesBySlabAndOpening_CrossesProblemZones_AndIsDeleted()
    {
        Prepare();
        Request("ExecuteCreateZonesPreview");

        // All five zones are shown and clipped, one is a problem zone, and none is skipped.
        Assert.Equal("Показано зон: 5; подрезанных контуров: 5; проблемных: 1; пропущено: 0", window.Texts["Zones"]);
        List<Line> lines = state.ZonesPreviewElementIds.Select(id => (Line)((DetailCurve)doc.GetElement(id)).GeometryCurve).ToList();
        // Z1, Z2, Z4 and Z5 are four-sided; Z3 loses a notch to the opening; Z4 gets a cross.
        Assert.Equal(4 * 4 + 8 + 2, lines.Count);
        // Lines are ordered Z1 (0-3), Z2 (4-7), Z3 (8-15), Z4 (16-19), Z4's cross (20-21) and Z5
        // (22-25). Apart from the cross, every line ends at or inside the slab edge at 10 m.
        Assert.Equal(10 * Ft, lines.Where((l, i) => i < 20 || i > 21).SelectMany(l => l.Tessellate()).Max(p => p.X), 5);
        // The cross reaches 0.25 m past the 10 m edge.
        Assert.Equal(10 * Ft + 0.25 / 0.3048, lines[20].Tessellate().Max(p => p.X), 5);

        Request("ExecuteDeleteZonesPreview");
        Assert.Empty(All<DetailCurve>());
        Assert.Empty(state.ZonesPreviewElementIds);
    }

    [Fact]
    public void ClipService_KeepsTheZoneInsideTheSlabAndOutsideItsOpenings()
    {
        // With 300 the 1 m opening is kept as a hole. With 2000, in the last call below, it is
        // dropped. The elevation comes from the level.
        var slab = SlabTopFaceService.ExtractTopFaceGeometry(floor, 300);
        Assert.Single(slab.HoleLoops);
        Assert.Equal(10.0, slab.Elevation);

        List<UV> zone = new[] { new UV(7.5 * Ft, 3 * Ft), new UV(11 * Ft, 3 * Ft), new UV(11 * Ft, 5 * Ft), new UV(7.5 * Ft, 5 * Ft) }.ToList();
        List<List<UV>> parts = PolygonClipService.ClipZoneBySlab(zone, slab);
        // Shoelace formula: half the absolute sum of the cross products of consecutive vertices
        // gives the area in square feet.
        double Area(List<UV> p) { return Math.Abs(p.Select((a, i) => a.U * p[(i + 1) % p.Count].V - p[(i + 1) % p.Count].U * a.V).Sum()) / 2; }
        // The zone spans 7.5 to 11 by 3 to 5. Clipping at the edge x 10 leaves 2.5 x 2 = 5 m², and
        // the opening's 0.5 x 1 m overlap takes away 0.5, giving 4.5 m² scaled by Ft squared.
        Assert.Equal((2.5 * 2 - 0.5) * Ft * Ft, parts.Sum(Area), 4);

        // A zone around the whole opening keeps its outline: the opening is no part of its own.
        List<UV> around = new[] { new UV(6.5 * Ft, 3 * Ft), new UV(8.5 * Ft, 3 * Ft), new UV(8.5 * Ft, 5 * Ft), new UV(6.5 * Ft, 5 * Ft) }.ToList();
        // The area stays 2 x 2 = 4 m².
        Assert.Equal(4 * Ft * Ft, Area(Assert.Single(PolygonClipService.ClipZoneBySlab(around, slab))), 4);

        // These raw feet values lie past the slab's 6 m edge in y, about 19.7 ft, so nothing is
        // left.
        Assert.Empty(PolygonClipService.ClipZoneBySlab(new[] { new UV(20, 20), new UV(21, 20), new UV(21, 21) }.ToList(), slab));
        Assert.Empty(SlabTopFaceService.ExtractTopFaceGeometry(floor, 2000).HoleLoops);
    }

    [Fact]
    public void Generate_MakesReinforcementTagsSymbolsHighlightsAndDimensions_ThenDeletesAndDiagnoses()
    {
        Prepare();
        Request("ExecuteGenerateAreaReinforcement");

        // Z1 to Z4 get area elements. Z5 has no bar type for 16, so the run makes 4 elements, 4
        // tags, 4 span symbols and 4 contours, plus 1 highlight for the problem zone Z4. The
        // dimension count is read from the document rather than fixed.
        Assert.Equal("Создано элементов: 4 (Area=4, Path=0); меток: 4; обозначений: 4; подсветок: 1; размеров: " +
            All<Dimension>().Count() + "; контуров: 4; без контура: 0; без типа стержня: 1; вне плиты: 0; ошибок: 0", window.Texts["Generated"]);
        var z1 = state.GeneratedReinforcementIds.Select(doc.GetElement).Cast<AreaReinforcement>()
            .Single(a => Text(a, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Contains("Zone=Z1 "));
        Assert.Equal("SmartRebar | Mode=Area | Layer=As1 | Zone=Z1 | Ø12 шаг 200 | Target=Bottom/Major", Text(z1, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS));
        Assert.StartsWith("SmartRebar | Slot=BottomMajor | Ø12 | Step=200", Text(z1, BuiltInParameter.ALL_MODEL_MARK));
        // Only the bottom major layer is on, with the 12 mm bar and a spacing of 200 mm, which is
        // 0.2 m in feet.
        Assert.Equal(1, z1.get_Parameter(BuiltInParameter.REBAR_ARRAY_USE_BOTTOM_MAJOR_RE).AsInteger());
        Assert.Equal(0, z1.get_Parameter(BuiltInParameter.REBAR_ARRAY_USE_TOP_MAJOR_RE).AsInteger());
        Assert.Equal(bar12, z1.get_Parameter(BuiltInParameter.REBAR_ARRAY_BOTTOM_MAJOR_REBAR_BAR_TYPE).AsElementId());
        Assert.Equal(0.2 * Ft, z1.get_Parameter(BuiltInParameter.REBAR_ARRAY_BOTTOM_MAJOR_SPACING).AsDouble(), 9);
        Assert.Equal(4, z1.GetBoundaryCurveIds().Count);
        // Z1 and Z2 touch and share one width chain; the zone-local frames once kept them apart.
        Assert.Contains(window.Log, l => l.StartsWith("[DIM][Z1,Z2][ChainWidth] OK."));
        // The single filled region is Z4's highlight.
        Assert.Single(All<FilledRegion>());

        // The first run's ids are kept to check that regenerating deletes them.
        List<ElementId> first = state.GeneratedReinforcementIds.Concat(state.GeneratedTagIds).Concat(state.GeneratedDimensionIds).ToList();
        state.SelectedPathReinforcementTypeId = pathType;
        // With a path type chosen, regenerating replaces the first run with 1 area element and 3
        // path elements.
        Request("ExecuteGenerateAreaReinforcement");
        Assert.All(first, id => Assert.Null(doc.GetElement(id)));
        Assert.Contains("(Area=1, Path=3)", window.Texts["Generated"]);
        var path = All<PathReinforcement>().Single(p => Text(p, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Contains("Zone=Z1 "));
        // Z1's path length of 2 m is its x span from 1 to 3. The box's minimum x of 1 m and
        // maximum y of 2.5 m match Z1's corners.
        Assert.Equal(2 * Ft, path.get_Parameter(BuiltInParameter.PATH_REIN_LENGTH_1).AsDouble(), 6);
        Assert.Equal(1, path.get_Parameter(BuiltInParameter.PATH_REIN_FACE_SLAB).AsInteger());
        BoundingBoxXYZ box = path.get_BoundingBox(plan);
        Assert.Equal(1 * Ft, box.Min.X, 6);
        Assert.Equal(2.5 * Ft, box.Max.Y, 6);

        Request("ExecuteDiagnoseGeneratedAreaReinforcement");
        Assert.Contains("=== ДИАГНОСТИКА ARMING ELEMENT ===", window.Log);
        // Diagnosis logs one line per parameter: access, storage type, parameter names and value.
        Assert.Contains(window.Log, l => l.StartsWith("REINF | RW | String | ALL_MODEL_INSTANCE_COMMENTS | ALL_MODEL_INSTANCE_COMMENTS | SmartRebar | Mode=Path"));

        // Deleting removes every generated element, tag, dimension and detail curve, and empties
        // the state's id lists.
        Request("ExecuteDeleteGeneratedAreaReinforcement");
        Assert.Empty(All<PathReinforcement>());
        Assert.Empty(All<AreaReinforcement>());
        Assert.Empty(All<IndependentTag>());
        Assert.Empty(All<Dimension>());
        Assert.Empty(All<DetailCurve>());
        Assert.Empty(state.GeneratedReinforcementIds.Concat(state.GeneratedDimensionIds));
    }

    [Fact]
    public void Generate_WithoutLayersKeepsTheOldOutput_AndNullLayersOrNoFilledRegionTypeDoNotFail()
    {
        Prepare();
        using (var t = new Transaction(doc, "purge"))
        {
            t.Start();
            doc.Delete(All<FilledRegionType>().Select(x => x.Id).ToList());
            t.Commit();
        }
        // A null layer placed before the real one is skipped. With no filled region type the
        // highlight count is 0, and the rest of the output is unchanged.
        state.LoadedDocument.Layers = new[] { null, state.LoadedDocument.Layers[0] };
        Request("ExecuteGenerateAreaReinforcement");
        Assert.Contains("(Area=4, Path=0)", window.Texts["Generated"]);
        Assert.EndsWith("подсветок: 0; размеров: " + All<Dimension>().Count() + "; контуров: 4; без контура: 0; без типа стержня: 1; вне плиты: 0; ошибок: 0", window.Texts["Generated"]);

        state.LoadedDocument.Layers = null;
        // With no layers, generation stops with this message and leaves the previous run's four
        // area elements in place.
        Request("ExecuteGenerateAreaReinforcement");
        Assert.Equal("В JSON нет слоёв с зонами.", window.Log.Last());
        Assert.Equal(4, All<AreaReinforcement>().Count());
    }

    [Fact]
    public void UiSettings_RoundTripThroughXml_AndMissingValuesKeepTheirDefaults()
    {
        var serializer = new XmlSerializer(typeof(PersistedUiSettings));
        var saved = new PersistedUiSettings { As2Enabled = true, As2FaceTag = "Top", SelectedAreaTypeDisplayName = "Area 1", PathCutAreaThresholdSqM = 0.35 };
        saved.DiameterMappings.Add(new PersistedDiameterMapping { DiameterMm = 12, BarTypeDisplayName = "12 A500" });
        string path = Path.Combine(dir, "ui-settings.xml");
        using (var stream = File.Create(path)) serializer.Serialize(stream, saved);

        PersistedUiSettings read;
        using (var stream = File.OpenRead(path)) read = (PersistedUiSettings)serializer.Deserialize(stream);
        // Each mapping is written as a Mapping element with attributes.
        Assert.Contains("<Mapping DiameterMm=\"12\" BarTypeDisplayName=\"12 A500\" />", File.ReadAllText(path));
        Assert.True(read.As2Enabled);
        Assert.Equal("Top", read.As2FaceTag);
        Assert.Equal("Area 1", read.SelectedAreaTypeDisplayName);
        Assert.Equal(0.35, read.PathCutAreaThresholdSqM);
        Assert.Equal("12 A500", read.DiameterMappings.Single().BarTypeDisplayName);

        // An empty root element leaves every member at its default: 300, true and an empty mapping
        // list.
        var old = (PersistedUiSettings)serializer.Deserialize(new StringReader("<PersistedUiSettings />"));
        Assert.Equal(300, old.OpeningsIgnoreThresholdMm);
        Assert.True(old.DetailedLogEnabled);
        Assert.Empty(old.DiameterMappings);
    }
}
