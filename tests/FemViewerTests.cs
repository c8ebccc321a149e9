using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The slab FEM and rebar viewer: the analysis of host/fem.run, and its floor copies, wall
/// rebar and start checks on small scenes.</summary>
public class FemViewerTests : ServerScene
{
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
    static TMP_Dropdown Options(string name, params string[] texts) { var d = Ui<TMP_Dropdown>(name); d.AddOptions(texts.ToList()); return d; }
    static TMP_InputField Field(string name, string text) { var f = Ui<TMP_InputField>(name); f.text = text; return f; }

    static GameObject Element(string name, string record, Vector3 at, int recordChild)
    {
        var e = new GameObject(name);
        e.transform.position = at;
        if (recordChild == 1) new GameObject("body").transform.SetParent(e.transform);
        new GameObject(record).transform.SetParent(e.transform);
        return e;
    }

    [Fact]
    public void TheAnalysisOfTheDrawnSlabWritesForcesMapsRebarExportAndDataSet()
    {
        string output = RunHost(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fem.run")));
        int scene = output.IndexOf("== scene");
        string first = output.Substring(scene, output.IndexOf("> set Viewer.Diagramma 5") - scene);
        // Start read the language file: the Russian start message.
        Assert.Contains("foc: at (0.00, 0.00, 0.00), Text \"Для запуска", first);
        // The solve wrote each pylon's force (field 13) and the wall's (field 12): compression, in t.
        var forces = Regex.Matches(first, @"\n  (?:ui__________rx200\d(?:;[^;:]*){12}|uk__________[\d-]+(?:;[^;:]*){11});(-[\d.]+): at")
            .Cast<Match>().Select(m => Number(m.Groups[1].Value)).ToList();
        Assert.Equal(5, forces.Count);
        Assert.All(forces, f => Assert.InRange(f, -200f, -10f));
        // Seven result maps, each with its "max;min"; the picked one (Mx) is shown with its legend.
        var maps = Regex.Matches(first, @"\n(\w+)( \(inactive\))?: [^\n]*\n  Armature: [^\n]*\n  (\S+);(\S+): at").Cast<Match>().ToList();
        Assert.Equal(new[] { "displasment", "MarkersX", "MarkersY", "AxLowerRoot", "Ayniz", "Axverh", "Ayverh" }, maps.Select(m => m.Groups[1].Value));
        Assert.Equal(new[] { "MarkersX" }, maps.Where(m => m.Groups[2].Value == "").Select(m => m.Groups[1].Value));
        var mx = maps[1];
        Assert.Contains("ResultLabel1: at (0.00, 0.00, 0.00), Text \"" + Math.Round(Number(mx.Groups[4].Value), 2) + "\"", first);
        Assert.Contains("ResultLabel20: at (0.00, 0.00, 0.00), Text \"" + Math.Round(Number(mx.Groups[3].Value), 2) + "\"", first);
        Assert.True(Number(maps[3].Groups[3].Value) > 2.51f, "the bottom steel exceeds the Ø8/200 background mesh");
        // Extra bars where it does: merged under the slab and boxed in the DXF; the solver is done.
        Assert.Matches(@"\n  jt0\.\d+wt[^\n]*Mesh [1-9]\d* vertices", first);
        Assert.Contains("3DFACE", File.ReadAllText(Path.Combine(DataPath, "dmf", "dfo", "rxcb")));
        Assert.Contains("SolverFon (inactive)", first);
        // The floor element copied to the two storeys above with the load scaled 2/3 and 1/3.
        Assert.Matches(@"gph\d+gpj1gpk2gpl31gpm[^\n]*gpv80: at", first);
        Assert.Matches(@"gph\d+gpj1gpk2gpl31gpm[^\n]*gpv40: at", first);

        // The building export, the data set of the three kept fields, the cleared diagrams.
        string last = output.Substring(output.LastIndexOf("== scene"));
        Assert.Matches(@"\n  внешняя_Расчетная схема_[^\n]*TextMesh """, last);
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "dmg"), "внешняя_Расчетная схема_*exz"));
        foreach (var (name, kind) in new[] { ("Поля перемещений", 0), ("Пилоны напряжений", 1), ("Арматура", 2) })
        {
            var rows = File.ReadAllLines(Path.Combine(DataPath, "bbd" + name + "uu" + kind + "uw")).Select(l => l.Split(';')).ToList();
            Assert.Equal(2, rows[0].Length);
            Assert.True(rows.Count > 5 && rows.Skip(1).All(r => r.Length == 14), name);
        }
        Assert.Matches(@"\ndisplasment \(inactive\): [^\n]*\nMarkersX", last);
    }

    static string[] WallsRun() { return File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fem-walls.run")); }

    // fem-walls.run's output, run once for the two tests that read it.
    static string wallsOutput;
    string WallsOutput() { return wallsOutput ?? (wallsOutput = RunHost(WallsRun())); }

    // The Mx and My maps' "max;min".
    static string[] MomentMaps(string output)
    {
        return Regex.Matches(output, @"\n(?:MarkersX|MarkersY)[^\n]*\n  Armature: [^\n]*\n  (\S+): at").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void ASlabWithACornerAtTheOriginIsAnalysed()
    {
        string output = WallsOutput();
        Assert.DoesNotContain("Sequence contains no elements", output);
        // Both walls carry a force (field 12), and the Mx map has its "max;min".
        Assert.Equal(2, Regex.Matches(output, @"\n  uk__________rx300\d(?:;[^;:]*){11};-[\d.]+: at").Count);
        Assert.Matches(@"\nMarkersX: [^\n]*\n  Armature: [^\n]*\n  \S+;\S+: at", output);
    }

    [Fact]
    public void AWallRunningPastTheSlabEdgeIsReportedWhereItsBarsFindNoPlate()
    {
        // Wall 2 runs on 1 m past the slab: the bars there have no plate node on top, and are not
        // left out unsaid.
        string output = RunHost(WallsRun().Select(l => l.Replace("3500;0;3500;3000;", "3500;0;3500;4000;")).ToArray());
        Assert.Contains("KeyNotFoundException", output);
    }

    [Fact]
    public void OnWallsTheFaceSplitHalvesThePlates_AsOnPylons()
    {
        // The same supports as 0.2 x 3 m pylons, 3 m high, at the walls' places: their bars stand on
        // the same nodes, and every pylon bar is counted out of the plates.
        string[] pylons = new[]
        {
            "object Save OpenSave",
            "press Save.cmk ui__________rx2001 0.5 1.5 0 0.2 3 3 0.03 0 6 0.016 0.008 0.2 0",
            "press Save.cmk ui__________rx2002 3.5 1.5 0 0.2 3 3 0.03 0 6 0.016 0.008 0.2 0"
        }.Concat(WallsRun().Where(l => !l.Contains("Wall"))).ToArray();
        string[] onWalls = MomentMaps(WallsOutput());
        Assert.Equal(2, onWalls.Length);
        Assert.Equal(MomentMaps(RunHost(pylons)), onWalls);
    }

    FemRebarViewer Viewer()
    {
        WriteInts("\\eabdlbf.dat", 0);
        return Create<FemRebarViewer>(v =>
        {
            v.FEMsize = Options("FEMsize", "500");
            v.NumEtagey = Field("NumEtagey", "3");
            v.ProtectiveLayerInput = Field("Cover", "30");
            v.DminWall = Options("DminWall", "10");
            v.DminWallhor = Options("DminWallhor", "8");
            v.BetonKlassVert = Options("Concrete", "fsr");
            v.RebarStrengthDropdown = Options("Steel", "fys");
            v.ArmWallOptim = Ui<Toggle>("ArmWallOptim");
            v.RebarMat = new Material((Shader)null);
            v.BoundBox = new GameObject("BoundBox");
            v.LoadPylon1stFloor = new GameObject("LoadPylon1stFloor");
            v.InfoPanel = new GameObject("InfoPanel");
            v.SolverFon = new GameObject("SolverFon");
            v.SolverFon.SetActive(false);
        });
    }

    [Fact]
    public void FloorCopiesStackOneStoreyApartWithScaledLoadsUntilTheLicenceIsRefused()
    {
        InputValidator.apiUrl = Server + "validate";
        var v = Viewer();
        SetField(v, "baseHeight", 3f);
        Element("gpf__rx4001__________", "gpf__rx4001;1;2;3;4;5;6;7;8;120;10;11;12;13;14;15;16;17;18;19;20;21;45.67", new Vector3(1, 3, 1), 1);
        string wallRecord = "w;1;2;3;4;5;6;7;8" + string.Concat(Enumerable.Range(9, 22).Select(i => ";" + (i == 22 ? "90" : i.ToString())));
        Element("gpw".PadRight(69, '_'), wallRecord, new Vector3(2, 1.5f, 1), 0);
        v.DuplicateLabels();

        var copies = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(g => g.transform.parent == null).ToList();
        // The loaded element: copies at +3 and +6 m with 80 and 40 (of 120), and its label.
        var gph = copies.Where(g => g.name.StartsWith("gph")).OrderBy(g => g.transform.position.y).ToList();
        Assert.Equal(new[] { 6f, 9f }, gph.Select(g => g.transform.position.y));
        Assert.Equal(new[] { "80", "40" }, gph.Select(g => g.transform.GetChild(1).name.Split(new[] { "gpv" }, StringSplitOptions.None).Last()));
        Assert.Equal("45.7gpg", v.LoadPylon1stFloor.transform.GetChild(0).GetComponent<TextMeshPro>().text);
        // The wall: its record gets the new height (mm x 10 of the storey) and 60, 30 of 90.
        var gpx = copies.Where(g => g.name.StartsWith("gpx")).OrderBy(g => g.transform.position.y).Select(g => g.transform.GetChild(0).name).ToList();
        Assert.Equal(new[] { "45", "75" }, gpx.Select(n => n.Split(new[] { "gpz" }, StringSplitOptions.None)[1].Split(new[] { "gqa" }, StringSplitOptions.None)[0]));
        Assert.Equal(new[] { "60", "30" }, gpx.Select(n => n.Split(new[] { "gqk" }, StringSplitOptions.None).Last()));

        // Once the refusing server has answered, the gate copies nothing.
        EngineLoop.RunUntilIdle();
        int count = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length;
        v.DuplicateLabels();
        Assert.Equal(count, UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void WallBarsTakeTheMinimumDiameterUntilTheLoadExceedsTheConcrete()
    {
        var v = Viewer();
        foreach (var (name, load, x) in new[] { ("uk__________rx1", "0", 0f), ("uk__________rx2", "-2000", 5f) })
        {
            var wall = Element(name, name + ";0;200;3000;0;0;2000;0;;;;;" + load, new Vector3(x, 1.5f, 0), 0);
            wall.transform.localScale = new Vector3(2, 3, 0.2f);
        }
        v.GenerateRebar();
        EngineLoop.Frame();
        // 0.85·|N| − A·Rb = 1700 − 680 over Rs 50000 → 204 cm², 51 a bar and face: Ø40; no load: Ø10.
        var rebar = new[] { "uk__________rx1", "uk__________rx2" }.Select(n => GameObject.Find(n).transform).ToList();
        Assert.All(rebar, w => Assert.Equal(2, w.childCount));
        Assert.StartsWith("0.01wt", rebar[0].GetChild(1).name);
        Assert.StartsWith("0.04wt", rebar[1].GetChild(1).name);
        // The lengths on both faces: 10 steps and the far-end bar of 3.4 m upright, 15 rows and the
        // top row of 2 m across.
        Assert.Equal("0.01wt74.8cfh0.008wt64", rebar[0].GetChild(1).name);
    }

    [Fact]
    public void EachExtraBarIsSizedByItsOwnRun()
    {
        var v = Viewer();
        v.DiamFona = Options("DiamFona", "8");
        v.ShagFon = Options("ShagFon", "200");
        // Areas along a line against the Ø8/200 mesh (2.51): a lone node of 10, then a run of two
        // nodes of 3, which needs only the smallest bar.
        GameObject Line(bool alongX)
        {
            var line = new GameObject(alongX ? "rows" : "columns");
            float[] areas = { 10, 1, 3, 3, 1 };
            for (int i = 0; i < areas.Length; i++)
            {
                var node = new GameObject("node");
                node.transform.position = alongX ? new Vector3(i, 0, 0) : new Vector3(0, 0, i);
                node.transform.localScale = new Vector3(1, areas[i], 1);
                node.transform.SetParent(line.transform);
            }
            return line;
        }
        var alongX = new GameObject("alongX");
        var alongZ = new GameObject("alongZ");
        v.BuildRebarRows(Line(true), alongX, 0);
        v.PlaceRebarSegmentsX(Line(false), alongZ, 0);
        Assert.Equal("6", Assert.Single(alongX.GetComponentsInChildren<Transform>().Skip(1)).name);
        Assert.Equal("6", Assert.Single(alongZ.GetComponentsInChildren<Transform>().Skip(1)).name);
    }

    [Fact]
    public void WithoutExactlyOneSlabNoAnalysisStarts()
    {
        var v = Viewer();
        v.name = new GameObject("name");
        new GameObject("th__________rx1"); new GameObject("th__________rx2");
        v.PreProcessor();
        EngineLoop.RunFrames(100);
        Assert.False(v.SolverFon.activeSelf);
        Assert.Null(GameObject.Find(AppText.LabelStrings.uq()));
        Assert.Null(GameObject.Find(AppText.LabelStrings.uj()));
    }
}
