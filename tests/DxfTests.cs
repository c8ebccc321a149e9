/*
 * These tests drive the app through Program.Run command scripts such as "object", "set", "press",
 * "frames" and "copy", then check the scene and the DXF files written under
 * Application.persistentDataPath. Folder and file names mostly come from the L accessors, so the
 * tests check how those names are put together and not their text. Read, Count and Values inspect
 * raw DXF text as alternating group-code and value lines joined by CRLF. DxfDocument.Load
 * additionally checks that the netDxf library can parse the same files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using netDxf;
using TMPro;
using UnityEngine;
using Xunit;
using L = AppText.LabelStrings;

public class DxfTests : Scene
{
    // The info panel's text sits four levels down, as ShowMessage looks for it.
    static readonly string[] Panel = { "object foa GameObject", "parent foa Dxf.InfoPanel", "object fob GameObject", "parent fob foa",
        "object nt GameObject", "parent nt fob", "object foc TextMeshProUGUI", "parent foc nt" };

    /// <summary>
    /// Prepends persistentDataPath to the segments, so Read("Export", "Site_AI.dxf") reads
    /// persistentDataPath/Export/Site_AI.dxf; a missing file throws and fails the test.
    /// </summary>
    static string Read(params string[] path) { return File.ReadAllText(Path.Combine(new[] { Application.persistentDataPath }.Concat(path).ToArray())); }
    /// <summary>
    /// An entity only counts when it fills a whole line between two CRLFs, so a name inside a
    /// longer value or a padded group code is not matched.
    /// </summary>
    static int Count(string text, string entity) { return Regex.Matches(text, "\r\n" + entity + "\r\n").Count; }
    static double[] Values(string text, int code)
    {
        var lines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
        // The code line is trimmed because DXF right-aligns codes with spaces (" 10"). Values are
        // parsed with the invariant culture, so a decimal point is expected whatever the machine
        // locale.
        return Enumerable.Range(0, lines.Length / 2).Where(i => lines[2 * i].Trim() == code.ToString())
            .Select(i => double.Parse(lines[2 * i + 1], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
    }
    /// <summary>
    /// "foc" is the TextMeshProUGUI built by the Panel commands; if the panel was not built, Find
    /// returns null and the property throws.
    /// </summary>
    static string PanelText { get { return GameObject.Find("foc").GetComponent<TextMeshProUGUI>().text; } }

    [Fact]
    public void TheShippedDxfRunImportsThePlanAndWritesEveryExport()
    {
        // dxf.run is read from beside the test assembly, and its lines run in order as one
        // scripted session.
        Program.Run(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dxf.run")));
        Assert.DoesNotContain("Exception", Log);

        // The language file the language screen wrote (Russian, 0) picks the first message set.
        Assert.Equal(L.eui() + Application.persistentDataPath + L.euj(), PanelText);

        // Merged export: the lowest pylon, the wall and its second child, the wall drawn with two clicks,
        // the slab (12 triangles each), and the named object evq one polyface per triangle, where it
        // stands in the world.
        string model = Read(L.dmf(), L.dfo(), "Model" + L.cb());
        // Each of the five listed objects contributes 12 triangle records, and evq adds 12 more,
        // giving 72 AcDbFaceRecord lines in all.
        Assert.Equal(5 * 12 + 12, Count(model, "AcDbFaceRecord"));
        // Group 10 holds the X of each point, so the largest X across the merged model must be
        // 10.5, to three decimals.
        Assert.Equal(10.5, Values(model, 10).Max(), 3);
        // Only parsing is checked here; Load throws if netDxf cannot read the file.
        DxfDocument.Load(Path.Combine(Application.persistentDataPath, L.dmf(), L.dfo(), "Model" + L.cb()));

        // Coloured boxes: six faces a child, on the layer its name codes (14: orange, 99: the shared fallback).
        string boxes = Read(L.dmf(), L.dfo(), "Boxes" + L.cb());
        // Three children at six faces each give 18 3DFACE entities.
        Assert.Equal(18, Count(boxes, "3DFACE"));
        // Group code 8 is the layer name, so some face sits on a layer named exactly "14".
        Assert.Contains("\r\n  8\r\n14\r\n", boxes);
        Assert.Contains("\r\n  8\r\n" + L.hc() + "\r\n", boxes);
        // Group 420 holds a true colour as a 24-bit integer written in decimal; concatenating
        // 0xFF7F27 yields "16744231".
        Assert.Contains("\r\n420\r\n" + 0xFF7F27 + "\r\n", boxes);

        // Import in metres: the lowest corner of the lines lands at (173, 263); circle and text keep their place.
        var lines = UnityEngine.Object.FindObjectsByType<LineRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID).Where(l => l.name == "Line").ToList();
        Assert.Equal(4, lines.Count);
        // X and Z come from the plan, and Y is fixed at 1.
        Assert.Equal(new UnityEngine.Vector3(173, 1, 263), lines[0].GetPosition(0));
        Assert.Equal(new UnityEngine.Vector3(179, 1, 263), lines[0].GetPosition(1));
        var circle = GameObject.Find("Circle").GetComponent<LineRenderer>();
        // The first circle point must lie 0.4 from the centre (174, 1, 264), to four decimals.
        Assert.Equal(0.4f, (circle.GetPosition(0) - new UnityEngine.Vector3(174, 1, 264)).magnitude, 4);
        var label = GameObject.Find("TextMesh");
        Assert.Equal(new UnityEngine.Vector3(175, 1, 265), label.transform.position);
        Assert.Equal(("Axis A", 250), (label.GetComponent<TextMesh>().text, label.GetComponent<TextMesh>().fontSize));

        // Plan export: the triangle, rail line, pile circle and note.
        var plan = DxfDocument.Load(Path.Combine(Application.persistentDataPath, "Export", "Site_AI.dxf"));
        // Single throws unless the plan export holds exactly one circle.
        Assert.Equal(174, plan.Circles.Single().Center.X, 3);
        Assert.Equal("Pile group A", plan.Texts.Single().Value);
        string planText = Read("Export", "Site_AI.dxf");
        // AcDb3dPolyline is the subclass marker of a 3D polyline, so this checks one face and one
        // rail line.
        Assert.Equal((1, 1), (Count(planText, "3DFACE"), Count(planText, "AcDb3dPolyline")));
        // The unit-scaled export: its pile point and the note; the secondary export: its triangle and note.
        var scaled = DxfDocument.Load(Path.Combine(Application.persistentDataPath, "DXF_output", "Site.dxf"));
        // The same pile circle that sits at X 174 in Site_AI.dxf is at X 177 in this export.
        Assert.Equal((177, "Pile group A"), (scaled.Circles.Single().Center.X, scaled.Texts.Single().Value));
        var converted = DxfDocument.Load(Path.Combine(Application.persistentDataPath, "Export_PL", "Site_Converted.dxf"));
        Assert.Equal("Uwaga", converted.Texts.Single().Value);
        Assert.Equal(1, Count(Read("Export_PL", "Site_Converted.dxf"), "3DFACE"));

        // Topo plan: relief face, ramp line, pylon circle, and the imported label.
        var topo = DxfDocument.Load(Path.Combine(Application.persistentDataPath, "DXF3dTopoPlan", "SiteTopoPlan.dxf"));
        Assert.Equal((4, 4, 0.2), (topo.Circles.Single().Center.X, topo.Circles.Single().Center.Y, topo.Circles.Single().Radius));
        // Height is rounded to two places because it is read back as a double.
        Assert.Equal(("Axis A", 175, 0.15), (topo.Texts.Single().Value, topo.Texts.Single().Position.X, Math.Round(topo.Texts.Single().Height, 2)));

        // Boxes of the buffer points and the platform, and the house's label.
        var houses = DxfDocument.Load(Path.Combine(Application.persistentDataPath, "DXF3dTopoPlan", "Plan_HousesRendering.dxf"));
        Assert.Equal("House 6", houses.Texts.Single().Value);
        Assert.Equal(12, Count(Read("DXF3dTopoPlan", "Plan_HousesRendering.dxf"), "3DFACE"));
    }

    [Fact]
    public void TheAlignedImportReadsThePlanFromTheDxfInputFolder()
    {
        // The fixture is copied into DXF_input, and the file name is set without its extension
        // before the aligned import is pressed.
        Program.Run(new[] { "copy dxf_input.dxf DXF_input/plan.dxf", "object Dxf2 DxfExporter2", "set Dxf2.DXFnameFile plan", "press Dxf2.ImportDxfAligned" });
        Assert.DoesNotContain("Exception", Log);
        // The same four "Line" renderers as in the shipped run's import must appear.
        Assert.Equal(4, UnityEngine.Object.FindObjectsByType<LineRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Count(l => l.name == "Line"));
    }

    [Fact]
    public void MergedExportKeepsOnlyTheLowestLevelWhenAskedAndShowsItsProgress()
    {
        // Level 1 is raised to y 3. OnlyOne on writes "low" and OnlyOne off writes "all"; the
        // frames between steps let each export finish before the next starts.
        Program.Run(new[] {
            "object ui__________PylonLevel0 GameObject", "cube P0", "parent P0 ui__________PylonLevel0",
            "object ui__________PylonLevel1 GameObject", "set ui__________PylonLevel1.transform.position 0,3,0", "cube P1", "parent P1 ui__________PylonLevel1",
            "object Dxf DxfExporter", "set Dxf.pylons on", "set Dxf.OnlyOne on", "set Dxf.NameSaveFile low", "frames 1",
            "press Dxf.GeometryToDXF", "frames 3", "set Dxf.OnlyOne off", "set Dxf.NameSaveFile all", "press Dxf.GeometryToDXF", "frames 3" });
        // 12 face records come from one cube, the lowest level only; "all" holds both cubes' 24.
        Assert.Equal(12, Count(Read(L.dmf(), L.dfo(), "low" + L.cb()), "AcDbFaceRecord"));
        Assert.Equal(24, Count(Read(L.dmf(), L.dfo(), "all" + L.cb()), "AcDbFaceRecord"));
        var exporter = GameObject.Find("Dxf").GetComponent<DxfExporter>();
        // After the export finishes, the progress slider sits at 1 and the solver backdrop is
        // hidden again.
        Assert.Equal(1f, exporter.ProgressSlider.HighValue);
        Assert.False(exporter.SolverFon.activeSelf);
    }

    [Fact]
    public void MergedExportWithNothingChosenWritesNoFileAndSaysSo()
    {
        // Dxf.pylons is never switched on, so nothing is chosen. The Panel commands are added so
        // the message has somewhere to appear.
        Program.Run(new[] { "object ui__________PylonLevel0 GameObject", "cube P0", "parent P0 ui__________PylonLevel0", "object Dxf DxfExporter" }
            .Concat(Panel).Concat(new[] { "frames 1", "press Dxf.GeometryToDXF", "frames 2" }));
        // Not even the output folder is created.
        Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, L.dmf())));
        Assert.Equal(L.eud(), PanelText);
    }

    [Fact]
    public void BoxFilesAreNamedByTheArgumentThenTheFieldThenTheDefault()
    {
        // The press passes "arg" as the argument, so that file name takes precedence over the
        // "field" text.
        Program.Run(new[] { "object coBoxesGroup1 GameObject", "cube 6", "parent 6 coBoxesGroup1", "cube cp", "parent cp coBoxesGroup1",
            "object Dxf DxfExporter", "set Dxf.NameSaveFile field", "press Dxf.SaveDxfFromCode arg" });
        var exporter = GameObject.Find("Dxf").GetComponent<DxfExporter>();
        // A whitespace-only argument falls back to the field text "field".
        exporter.SaveDxfFromCode(" ");
        exporter.NameSaveFile.text = "";
        // With a null argument and an empty field, the default name from L.evd() is used.
        exporter.SaveDxfFromCode(null);
        foreach (var name in new[] { "arg", "field", L.evd() })
            Assert.Equal(6, Count(Read(L.dmf(), L.dfo(), name + L.cb()), "3DFACE"));
    }

    [Fact]
    public void BoxLayersFollowTheColourCodeInTheChildName()
    {
        var exporter = Create<DxfExporter>();
        // "14" and "15" keep their own layers, "41" falls back to the shared layer L.hc(), and a
        // name without a number maps to L.gn().
        Assert.Equal(new[] { "14", "15", L.hc(), L.gn() }, new[] { "14", "15", "41", "wall" }.Select(n => exporter.GetLayer(n).Name));
    }
}
