/*
 * These are integration tests for the table importer. It reads node, element and reinforcement
 * tables from text files, builds per-layer grids of required steel, draws bar diagrams and zone
 * markers, and groups cells into zones with a chosen diameter and step. It also sums the steel
 * weight and exports a zones JSON that JsonLoader reads back. Importer wires every Inspector field
 * the import reads. RunImport must run first, because the layer switch, the sliders and
 * ExportZonesJson all act on its grids and zones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartRebar.Models;
using SmartRebar.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The LIRA tables of host/lira.run: a 3 x 3 m slab of 1 m plates with a 1 m opening in the middle.
// Over a background of Ø10/200 (3.93 cm²/m): bottom X needs 6 along the first row (Ø8/200, whose
// 3.64 m anchored bar no 3 m cut length holds) and 12 in the far corner (Ø12/100); bottom Y (As3)
// needs 40 (no layout) and 9 (Ø10/150) over the last row.
public class LiraTests : Scene
{
    /// <summary>
    /// The table files sit next to the test assembly, so their paths are built from the base
    /// directory.
    /// </summary>
    static string Table(string name) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name); }

    /// <summary>
    /// Zone settings are given as text, with lists of diameters and steps separated by semicolons.
    /// </summary>
    static TMP_InputField Input(string text) { var i = Ui<TMP_InputField>("input"); i.text = text; return i; }

    static TMP_Dropdown Dropdown(params string[] options)
    {
        var d = Ui<TMP_Dropdown>("dropdown");
        d.AddOptions(options.ToList());
        return d;
    }

    static Button ButtonWithImage() { var b = Ui<Button>("button"); b.gameObject.AddComponent<Image>(); return b; }

    static LiraTableImporter Importer(string nodes = null)
    {
        return Create<LiraTableImporter>(l =>
        {
            l.NodesPath = nodes ?? Table("lira_nodes.txt"); l.ElementsPath = Table("lira_elements.txt"); l.RebarPath = Table("lira_rebar4.txt");
            l.FEMsize = Dropdown("500");
            // Index 1 selects the first diagram; the switch test later sets index 3 and sees
            // Diagram3.
            l.Diagramma = Dropdown("0", "1", "2", "3", "4", "5"); l.Diagramma.value = 1;
            l.Diagram1 = new GameObject("D1"); l.Diagram2 = new GameObject("D2"); l.Diagram3 = new GameObject("D3");
            l.Diagram4 = new GameObject("D4"); l.Diagram5 = new GameObject("D5");
            l.LegendLabel1 = Ui<TextMeshProUGUI>("legend1"); l.LegendLabel20 = Ui<TextMeshProUGUI>("legend20");
            l.SelectedZoneInfoText = Ui<TextMeshProUGUI>("info");
            // The candidates are diameters of 8, 10 and 12 mm and steps of 100, 150 and 200 mm,
            // with one 3000 mm stock length; the toggle makes bars longer than the stock a
            // cut-length error.
            l.ZoneDiametersInput = Input("8;10;12"); l.ZoneStepsInput = Input("100;150;200"); l.ZoneCutLengthsInput = Input("3000");
            l.ZoneUseCutLengthsToggle = Ui<Toggle>("cut"); l.ZoneUseCutLengthsToggle.isOn = true;
            // All four background diameter fields share one dropdown, and all four step fields
            // share the one below, so every layer has the same Ø10/200 background.
            l.BgTopXDiameterDropdown = l.BgTopYDiameterDropdown = l.BgBottomXDiameterDropdown = l.BgBottomYDiameterDropdown = Dropdown("Ø10");
            l.BgTopXStepDropdown = l.BgTopYStepDropdown = l.BgBottomXStepDropdown = l.BgBottomYStepDropdown = Dropdown("200");
            // Bar height is the required area times RebarScale above the base: here 2 + 12 × 0.1 =
            // 3.2, and 0.2 in the slider test gives 4.4.
            l.RebarScaleSlider = Ui<Slider>("scale"); l.RebarScaleSlider.maxValue = 10f; l.RebarScale = 0.1f;
            l.ZoneOpacitySlider = Ui<Slider>("opacity");
        });
    }

    /// <summary>
    /// The short label starts with the layout, such as "Ø8/200"; Single throws if no zone or more
    /// than one zone matches.
    /// </summary>
    static RebarZoneData Zone(LiraTableImporter l, string label) { return l.Zones.Single(z => z.LabelShort.StartsWith(label)); }

    // The second tables of host/lira.run: a 4.8 x 2.4 m plate of 1.2 x 0.8 m elements on a 400 mm grid,
    // whose column As3 needs 16 cm²/m in the last element column (x 3.6..4.8), 2 in the rest.
    static LiraTableImporter RowsImporter()
    {
        // Importer is reused for the wiring, then the second table set is swapped in with a 400 mm
        // mesh, diameters 10/12/16 and 6000 mm stock.
        var lira = Importer(Table("lira_rows_nodes.txt"));
        lira.ElementsPath = Table("lira_rows_elements.txt"); lira.RebarPath = Table("lira_rows_rebar4.txt");
        lira.FEMsize = Dropdown("400"); lira.ZoneDiametersInput = Input("10;12;16"); lira.ZoneCutLengthsInput = Input("6000");
        return lira;
    }

    [Fact]
    public void Picks_KeepThePaths_AndAwakeAndThePicksColourTheButtons()
    {
        // RunImport is not called here, so the colours come from Awake alone: an existing path
        // gives OkColor and a missing file leaves white.
        var lira = Create<LiraTableImporter>(l =>
        {
            l.NodesPath = Table("lira_nodes.txt"); l.ElementsPath = Path.Combine(DataPath, "none.txt");
            l.NodesButton = ButtonWithImage(); l.ElementsButton = ButtonWithImage(); l.RebarButton = ButtonWithImage();
        });
        Assert.Equal(lira.OkColor, lira.NodesButton.image.color);
        Assert.Equal(Color.white, lira.ElementsButton.image.color);

        // Console input is saved here and restored in finally, so later tests read the real
        // stream.
        TextReader input = Console.In;
        try
        {
            // Each pick reads one path from Console.In: the elements and rebar picks take the two
            // lines, and the nodes pick then meets the end of input.
            Console.SetIn(new StringReader(Table("lira_elements.txt") + "\n" + Table("lira_rebar4.txt") + "\n"));
            lira.PickElementsCsv();
            lira.PickRebarCsv();
            // The end of the input cancels the pick: the path stays.
            lira.PickNodesCsv();
        }
        finally { Console.SetIn(input); }

        Assert.Equal(Table("lira_elements.txt"), lira.ElementsPath);
        Assert.Equal(Table("lira_rebar4.txt"), lira.RebarPath);
        Assert.Equal(Table("lira_nodes.txt"), lira.NodesPath);
        Assert.Equal(lira.OkColor, lira.ElementsButton.image.color);
        Assert.Equal(lira.OkColor, lira.RebarButton.image.color);
    }

    [Fact]
    public void RunImport_BuildsTheGridsDiagramsAndZones_AndTheSwitchShowsOneLayer()
    {
        var lira = Importer();
        lira.RunImport();
        EngineLoop.RunUntilIdle();

        // 6 x 6 cells of 0.5 m; the opening's four stay empty.
        Assert.Equal(new[] { 0.25, 0.75, 1.25, 1.75, 2.25, 2.75 }, lira.GridX);
        // The first row needs 6 cm²/m in bottom X and the far corner cell needs 12.
        Assert.Equal(6.0, lira.GridAsxBot[0, 0]);
        Assert.Equal(12.0, lira.GridAsxBot[5, 5]);
        // NaN marks the cells of the opening: the 1 to 2 m span covers cell indices 2 and 3 on
        // both axes.
        Assert.True(double.IsNaN(lira.GridAsxTop[2, 3]));
        // Bottom X: 32 boxes of 24 vertices, the highest 12 cm²/m x 0.1 over the base at 2 m.
        Mesh bars = lira.Diagram1.GetComponent<MeshFilter>().sharedMesh;
        // 36 cells minus the 4 in the opening leave 32 boxes, each with 4 vertices on each of its
        // 6 faces.
        Assert.Equal(32 * 24, bars.vertexCount);
        Assert.Equal(3.2f, bars.vertices.Max(v => v.y), 4);
        // The twenty submeshes match the twenty legend bands; for As3 the range is 2 to 40 cm²/m,
        // so each band is 38 / 20 = 1.9 wide and label 1 reads 2.00–3.90.
        Assert.Equal(20, bars.subMeshCount);
        Assert.Single(lira.Diagram1.transform.Cast<Transform>());

        // The two rows of the first plate row merge; 40 d anchorage; the 3 m cut length.
        Assert.Equal(4, lira.Zones.Count);
        RebarZoneData row = Zone(lira, "Ø8/200");
        // The zone is 12 cells of 0.5 m, giving 3000 × 1000 mm. With 40 d anchorage at each end
        // the bar is 3000 + 2 × 40 × 8 = 3640 mm, which is longer than the 3000 mm stock.
        Assert.Equal(LiraZoneStatus.CutLengthError, row.Status);
        Assert.Equal(12, row.CellCount);
        Assert.Equal(3000, row.BaseZoneLengthMm);
        Assert.Equal(1000, row.BaseZoneWidthMm);
        Assert.Equal(3640, row.FullBarLengthBeforeCutMm);
        RebarZoneData corner = Zone(lira, "Ø12/100");
        Assert.Equal(LiraZoneStatus.Ok, corner.Status);
        // The corner zone's bar fits the stock exactly, and its centre (2.5, 2.5) is the middle of
        // the last plate.
        Assert.Equal(3000, corner.FullBarLengthAfterCutMm);
        Assert.Equal(2.5f, corner.Center.x);
        Assert.Equal(2.5f, corner.Center.z);
        Assert.Equal(LiraZoneStatus.Ok, Zone(lira, "Ø10/150").Status);
        // No candidate layout covers the 40 cm²/m cells, so their zone keeps diameter 0 and gets
        // status Error.
        Assert.Equal(LiraZoneStatus.Error, lira.Zones.Single(z => z.SelectedDiameterMm == 0).Status);
        Assert.Equal(4, lira.Zones.Select(z => z.Id).Distinct().Count());
        // Steel: the zones (8.62 + 29.30 + 25.89 kg) and 4 backgrounds of 3.08 kg/m² over 8 m², +10%.
        string summary = lira.SelectedZoneInfoText.text;
        Assert.Contains("Зон с ошибками: 2", summary);
        Assert.Contains("Вес каркаса: 172.321 кг", summary);
        Assert.EndsWith("Ошибки отсутствуют.", summary);

        lira.Diagramma.value = 3;
        // The switch reads Diagramma.value: index 3 shows Diagram3, hides the other diagrams and
        // filters the zone markers by layer.
        lira.PereklychenieIpyr();
        EngineLoop.RunUntilIdle();
        Assert.True(lira.Diagram3.activeSelf);
        Assert.False(lira.Diagram1.activeSelf);
        // Only the bottom Y zones show.
        foreach (ZoneMarker marker in UnityEngine.Object.FindObjectsOfType<ZoneMarker>(true))
            Assert.Equal(marker.Data.Layer == LiraZoneLayer.BottomY, marker.gameObject.activeInHierarchy);
        Assert.Equal("2.00–3.90", lira.LegendLabel1.text);
        Assert.Equal("38.10–40.00", lira.LegendLabel20.text);
    }

    [Fact]
    public void Sliders_RebuildTheBars_AndSetTheZonesOpacity()
    {
        var lira = Importer();
        lira.RunImport();

        // Setting the slider updates RebarScale and rebuilds the bars in the same call, so the top
        // becomes 2 + 12 × 0.2 = 4.4; the zones are not rebuilt and stay at 4.
        lira.RebarScaleSlider.value = 0.2f;
        Assert.Equal(0.2f, lira.RebarScale);
        Assert.Equal(4.4f, lira.Diagram1.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.y), 4);
        Assert.Equal(4, lira.Zones.Count);

        lira.ZoneOpacitySlider.value = 0.25f;
        // The opacity reaches the markers after one frame, as the alpha of _BaseColor in each
        // renderer's property block.
        EngineLoop.Frame();
        var block = new MaterialPropertyBlock();
        ZoneMarker[] markers = UnityEngine.Object.FindObjectsOfType<ZoneMarker>(true);
        Assert.Equal(4, markers.Length);
        foreach (ZoneMarker marker in markers)
        {
            marker.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(0.25f, block.GetColor("_BaseColor").a);
        }
    }

    [Fact]
    public void ZonesJson_IsLoadedBySmartRebar_AndFallsBackToPersistentData()
    {
        string folder = Path.Combine(DataPath, "tables");
        Directory.CreateDirectory(folder);
        // The tables are copied into a fresh folder, so the export written beside them can be
        // checked and the folder later deleted to force the fallback.
        foreach (string t in new[] { "lira_nodes.txt", "lira_elements.txt", "lira_rebar4.txt" }) File.Copy(Table(t), Path.Combine(folder, t));
        var lira = Importer(Path.Combine(folder, "lira_nodes.txt"));
        lira.RebarPath = Path.Combine(folder, "lira_rebar4.txt");
        lira.RunImport();
        lira.ExportZonesJson();

        Assert.Equal(Path.Combine(folder, "rebar_zones_export.json"), lira.LastSavedZonesJsonPath);
        RebarZonesDocument doc = JsonLoader.LoadFromFile(lira.LastSavedZonesJsonPath);
        Assert.Equal(new[] { "As1", "As2", "As3", "As4" }, doc.Layers.Select(l => l.Layer).ToArray());
        // The zone counts for As1 to As4 are two bottom X zones, none on top, and two bottom Y
        // zones (the 40 cm²/m one and Ø10/150).
        Assert.Equal(new[] { 2, 0, 2, 0 }, doc.Layers.Select(l => l.ZoneCount).ToArray());
        RebarZone corner = doc.Layers[0].Zones.Single(z => z.SelectedDiameterMm == 12);
        Assert.Equal(new[] { 1f, 1f, 4f, 4f }, corner.VisualContour.CornersXZ.Select(c => c.X).ToArray());
        Assert.Equal(new[] { 2f, 2f, 3f, 3f }, corner.RevitBoundaryContour.CornersXZ.Select(c => c.X).ToArray());
        Assert.Equal(2, doc.ProblemZoneCount);
        Assert.True(doc.Layers[2].Zones.Single(z => z.SelectedDiameterMm == 0).IsProblem);
        Assert.Equal(9f, doc.Slab.OuterContour.AreaMeters2);
        // The outer contour has 9 m², and the 1 m² opening is stored as a hole with signed area
        // −1; the slab's centroid x is 1.5.
        Assert.Equal(-1f, doc.Slab.Holes.Single().SignedAreaMeters2);
        Assert.Equal(1.5f, doc.Slab.CentroidXZ.X);
        Assert.Equal(172.321f, doc.TotalSteelKg, 2);
        Assert.Contains("BottomX | Layer=As1 | Dir=HORIZONTAL | Angle=0 | Bg=10/200 | Zones=2", SummaryBuilder.Build(doc, lira.LastSavedZonesJsonPath));

        // The tables' folder is gone: the file goes to persistentDataPath.
        Directory.Delete(folder, true);
        // The folder is gone, so the second export keeps the file name but writes to
        // Application.persistentDataPath.
        lira.ExportZonesJson();
        Assert.Equal(Path.Combine(Application.persistentDataPath, "rebar_zones_export.json"), lira.LastSavedZonesJsonPath);
        Assert.Equal(4, JsonLoader.LoadFromFile(lira.LastSavedZonesJsonPath).ZoneCount);
    }

    [Fact]
    public void AdjacentRowsOfOneLayout_MakeOneZoneOfTheirWholeWidth()
    {
        var lira = RowsImporter();
        lira.RunImport();

        // The rows of cells at x 3.8, 4.2 and 4.6 (the first two once shared a key): one Ø16/150 zone
        // over x 3.6..4.8, 9 bars of 6 m (85.2 kg) over the backgrounds of 11.52 m² (156.3 kg).
        RebarZoneData zone = lira.Zones.Single();
        // Three 400 mm cell columns times six rows over 2.4 m give 18 cells, a width of 1200 mm
        // and a centre x of 4.2.
        Assert.Equal(18, zone.CellCount);
        Assert.Equal(1200, zone.BaseZoneWidthMm);
        Assert.Equal(4.2f, zone.Center.x, 4);
        Assert.Contains("Вес каркаса: 241.485 кг", lira.SelectedZoneInfoText.text);
    }

    [Fact]
    public void ColumnAs3_IsTheBottomYLayer_AndSmartRebarReadsItAsAs3()
    {
        var lira = RowsImporter();
        Directory.CreateDirectory(DataPath);
        // Arguments are evaluated left to right, so the copy reads the shipped table path before
        // RebarPath is pointed at the copy in DataPath, where the export then lands.
        File.Copy(lira.RebarPath, lira.RebarPath = Path.Combine(DataPath, "lira_rows_rebar4.txt"));
        lira.RunImport();
        Assert.Equal(LiraZoneLayer.BottomY, lira.Zones.Single().Layer);
        lira.ExportZonesJson();

        RebarZonesDocument doc = JsonLoader.LoadFromFile(lira.LastSavedZonesJsonPath);
        // The model layer names pair with As1 to As4 in this order, so As3 is BottomY, with index
        // 3 and the vertical direction.
        Assert.Equal(new[] { "BottomX", "TopX", "BottomY", "TopY" }, doc.Layers.Select(l => l.ModelLayerName).ToArray());
        RebarLayer as3 = doc.Layers.Single(l => l.ZoneCount > 0);
        Assert.Equal("As3", as3.Layer);
        Assert.Equal(3, as3.ModelLayerIndex);
        Assert.Equal("VERTICAL", as3.Direction);
        Assert.Equal("As3", as3.Zones.Single().Layer);
    }

    [Fact]
    public void RunImport_ReportsBadTables_AndZonesOutsideTheLimitsAreErrors()
    {
        var lira = Importer(Path.Combine(DataPath, "none.txt"));
        lira.RunImport();
        // The nodes file is missing, so the import stops with only the error list and no grid;
        // "\r" is stripped so the comparison holds on any line ending.
        Assert.Equal("Ошибки расчёта:\n• cbwcbr", lira.SelectedZoneInfoText.text.Replace("\r", ""));
        Assert.Null(lira.GridX);

        Directory.CreateDirectory(DataPath);
        lira.NodesPath = Path.Combine(DataPath, "nodes.txt");
        // A nodes table with only its header row gives the empty-table message, which names the
        // file.
        File.WriteAllText(lira.NodesPath, "Номер узла;X;Y;Z\n");
        lira.RunImport();
        Assert.Contains("Нет данных в таблице nodes.txt", lira.SelectedZoneInfoText.text);

        // Zones of fewer than 5 cells are marked, not dropped.
        lira.NodesPath = Table("lira_nodes.txt");
        // With a minimum of 5 cells, the corner zone (one 1 m plate, 4 cells) is kept but becomes
        // Error with an out-of-range note; Ø8/200 keeps its cut-length status.
        lira.ZoneMinCellsInput = Input("5");
        lira.RunImport();
        Assert.Equal(LiraZoneStatus.Ok, Zone(lira, "Ø10/150").Status);
        Assert.Equal(LiraZoneStatus.CutLengthError, Zone(lira, "Ø8/200").Status);
        Assert.Equal(LiraZoneStatus.Error, Zone(lira, "Ø12/100").Status);
        Assert.Equal("Ø12/100 L3000 ! размер вне пределов", Zone(lira, "Ø12/100").LabelShort);
    }
}
