/*
 * Tests the pylon designer through `PylonScene`. It builds a `PylonDesigner` like the scene's, fed
 * with host/pylon.run inputs and viewed by a camera looking straight down. `BuildAt` places the
 * cursor over a ground point and rebuilds a pylon there, and the tests then drive the designer's
 * public handlers. A pylon is a root object whose name starts with `L.ui()`; its second child's
 * name holds its ';'-separated record, from which the tests read back position, section, bars and
 * load. Later tests call `JobSolvePilon2.Solve` directly. The batch tests run against a refusing
 * licence server and check that work stops after the refusal.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using L = AppText.LabelStrings;

/// <summary>A pylon designer wired as the scene holds it, with the inputs of host/pylon.run, under a
/// camera looking down.</summary>
static class PylonScene
{
    /// <summary>
    /// Each `name=value` pair is written into the `TMP_InputField` held by the designer's public
    /// field of that name.
    /// </summary>
    static readonly string[] Inputs = { "ZcoordPilon=0", "widthPilon=600", "lengthPilon=300", "hightPilon=3000", "thiknesPilon=30",
        "angleOfRotation=0", "numRebarX=4", "DiamRebarX=16", "DiamRebarTrans1=8", "StepTransRein1=500", "NormalForce=150", "Moment=3",
        "ShearForce=2", "Excentrisitet=20", "NumPylonIter=40", "NumSubPylonIter=20", "MinProcArm=0.1", "MaxProcArm=4", "MinShagArm=40",
        "NumLevel=10", "PlateH=200", "inputHList=0.3,0.4,0.5,0.6,0.8,1.0,1.2", "inputDarm=0.012,0.016,0.02,0.025" };

    public static PylonDesigner Designer()
    {
        // The `MainCamera` tag makes it `Camera.main`. Looking down from y = 20, it maps every
        // ground point to a screen point for the fake cursor.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 20, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var go = new GameObject("Designer");
        // Inactive until wired, so the designer wakes with its fields already set.
        go.SetActive(false);
        var d = go.AddComponent<PylonDesigner>();
        foreach (var f in typeof(PylonDesigner).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(d, new GameObject(f.Name));
            else if (f.FieldType == typeof(Material)) f.SetValue(d, new Material((Shader)null) { name = f.Name });
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(PylonScheduleWindow))
                f.SetValue(d, new GameObject(f.Name).AddComponent(f.FieldType));
        }
        foreach (var input in Inputs.Select(i => i.Split('=')))
            ((TMP_InputField)typeof(PylonDesigner).GetField(input[0]).GetValue(d)).text = input[1];
        // Single options make each dropdown's default selection that value.
        d.DeltaHDropdown.AddOptions(new List<string> { "0" });
        foreach (var grade in new[] { d.BetonKlass, d.BetonKlassProdav }) grade.AddOptions(new List<string> { L.ConcreteGrade_B25() });
        d.ArmKlass.AddOptions(new List<string> { L.fyt() });
        d.KarkasiProdav.AddOptions(new List<string> { "0" });
        d.ArmOnOff.isOn = d.ArmOptim.isOn = true;
        d.namePylon.AddComponent<TextMeshProUGUI>();
        d.NameModel.AddComponent<TextMeshProUGUI>();
        Transform parent = d.InfoPanel.transform;
        // The message shown by `Panel()` lives on the innermost object of `foa/fob/nt/foc` under
        // `InfoPanel`.
        foreach (var name in new[] { L.foa(), L.fob(), L.nt(), L.foc() }) { var c = new GameObject(name).transform; c.parent = parent; parent = c; }
        parent.gameObject.AddComponent<TextMeshProUGUI>();
        // The selection component shares the designer's name label, and is disabled so Unity calls
        // no `Update` on it.
        d.Selection.namePylon = d.namePylon;
        d.Selection.enabled = false;
        go.SetActive(true);
        return d;
    }

    public static void Point(float x, float y, float z) { Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, z)); }

    /// <summary>Builds a pylon with the fields' values at the cursor over (x, 0, z).</summary>
    public static GameObject BuildAt(PylonDesigner d, float x, float z)
    {
        Point(x, 0, z);
        // One frame lets the designer take the cursor position; the frame after the rebuild lets
        // its deferred changes finish.
        EngineLoop.Frame();
        d.RebuildAtLastPosition();
        EngineLoop.Frame();
        // Returns the last root pylon in `EngineLoop.Objects`.
        return Pylons().Last();
    }

    /// <summary>
    /// Root objects only, so the pylon's own children never count.
    /// </summary>
    public static List<GameObject> Pylons() { return EngineLoop.Objects.Where(g => g.transform.parent == null && g.name.StartsWith(L.ui())).ToList(); }
    public static string[] Record(GameObject pylon) { return pylon.transform.GetChild(1).name.Split(';'); }
    public static string Panel(PylonDesigner d) { return d.InfoPanel.GetComponentsInChildren<TextMeshProUGUI>().Single().text; }
    public static string Label(PylonDesigner d) { return d.namePylon.GetComponent<TextMeshProUGUI>().text; }
    /// <summary>
    /// The report lives in a private field, reached by reflection.
    /// </summary>
    public static PylonReport Report(PylonDesigner d) { return (PylonReport)typeof(PylonDesigner).GetField("PylonService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d); }
}

public class PylonTests : Scene
{
    [Fact]
    public void APylonIsMergedAtTheCursorWithItsRecordAndAClickReadsTheRecordBack()
    {
        var d = PylonScene.Designer();
        var pylon = PylonScene.BuildAt(d, 2, 3);
        Assert.True((pylon.transform.position - new Vector3(2, 0, 3)).magnitude < 1e-3f);
        Assert.Equal(14, pylon.layer);
        Assert.NotNull(pylon.GetComponent<BoxCollider>());
        // Record layout: name, x and z in mm (2 m → 2000, 3 m → 3000), level, width, length,
        // height, thickness, angle, bars per face, bar diameter, tie diameter, tie step, and axial
        // force.
        Assert.Equal(pylon.name + ";2000;3000;0;600;300;3000;30;0;4;16;8;500;150", pylon.transform.GetChild(1).name);
        Assert.Equal(pylon.name, PylonScene.Label(d));
        // Concrete, 4 bars a face with the corners, 4 + 4 x 6 ties: 37 boxes of 24 vertices.
        Assert.Equal(37 * 24, pylon.transform.GetChild(0).GetComponent<MeshFilter>().mesh.vertices.Length);

        // The field and label are changed first so that the click can be seen restoring both from
        // the clicked pylon's record.
        d.widthPilon.text = "999";
        d.namePylon.GetComponent<TextMeshProUGUI>().text = "-";
        PylonScene.Point(2, 0.2f, 3);
        Input.Press(KeyCode.Mouse0);
        EngineLoop.Frame();
        Input.Release(KeyCode.Mouse0);
        Assert.Equal("600", d.widthPilon.text);
        Assert.Equal(pylon.name, PylonScene.Label(d));
    }

    [Fact]
    public void ApplyRebuildsTheShownPylonInPlaceAndSelectsIt()
    {
        var d = PylonScene.Designer();
        var old = PylonScene.BuildAt(d, 2, 3);
        d.widthPilon.text = "800";
        d.ApplyPylonParameters();
        // The in-place rebuild is spread over frames; ten are enough for the old pylon to be
        // destroyed and its replacement selected.
        EngineLoop.RunFrames(10);
        var pylon = PylonScene.Pylons().Single();
        Assert.True(old == null);
        Assert.Equal("800", PylonScene.Record(pylon)[4]);
        Assert.Equal(new[] { pylon }, d.Selection.ChoiseObject);
    }

    [Fact]
    public void ClearShowsItsMessageWhileTheButtonIsBusyAndElseRemovesThePylons()
    {
        var d = PylonScene.Designer();
        PylonScene.BuildAt(d, 2, 3);
        // While the clear button is interactable, a click only shows the `fwb` message and keeps
        // the pylon.
        d.OnClearClicked();
        EngineLoop.Frame();
        Assert.Single(PylonScene.Pylons());
        Assert.Equal(L.fwb(), PylonScene.Panel(d));

        // With the button made non-interactable, the same handler removes every pylon and the
        // model name shows `fwa`.
        d.ClearButton.interactable = false;
        d.OnClearClicked();
        EngineLoop.Frame();
        Assert.Empty(PylonScene.Pylons());
        Assert.Equal(L.fwa(), d.NameModel.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void TheCheckShowsTheEnteredSectionOrLogsThatItIsUnsafe()
    {
        var d = PylonScene.Designer();
        // The section in the fields is checked as entered. 8 bars of 201 mm² over 600 × 300 mm
        // gives 1608 / 180000 = 0.89 %.
        d.CheckPilonV2();
        // 8 bars of 16 mm in 600 x 300: 0.89 %.
        Assert.StartsWith("коэффициент использования ПЫЛОНА: 0.453 ", PylonScene.Panel(d));
        Assert.Contains("прочность НЕ заполнено 0.89", PylonScene.Panel(d));

        d.NormalForce.text = "1000";
        // At 1000 no section is found: the log says so and the panel keeps the previous check.
        d.CalculatePylon();
        Assert.Contains("Подходящих сечений не найдено!", Log);
        Assert.StartsWith("коэффициент использования ПЫЛОНА: 0.453 ", PylonScene.Panel(d));
    }

    [Fact]
    public void DesignWritesTheSectionAndBarsBackOrMarksThePylonWithoutASolution()
    {
        var d = PylonScene.Designer();
        PylonScene.BuildAt(d, 2, 3);
        d.NormalForce.text = "250";
        // Designing at N = 250 changes the record from index 4 on: width 400, 6 bars of 20 mm, and
        // the new force.
        d.ModifiPilon();
        EngineLoop.RunFrames(10);
        var pylon = PylonScene.Pylons().Single();
        Assert.Equal("400;300;3000;30;0;6;20;8;500;250", string.Join(";", PylonScene.Record(pylon).Skip(4)));

        d.NormalForce.text = "5000";
        // At 5000 there is no solution; the pylon's concrete gets `NoOptimalMat` and the width
        // field keeps the last designed 400.
        d.ModifiPilon();
        Assert.Same(d.NoOptimalMat, pylon.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal("400", d.widthPilon.text);
    }

    [Fact]
    public void OptimisingDesignsTheLowestPylonAndTheOneAboveKeepsItsSection()
    {
        var d = PylonScene.Designer();
        d.NormalForce.text = "250";
        PylonScene.BuildAt(d, 2, 3);
        // A second pylon at the same x and z, one storey up, with a wider section and a lighter
        // load.
        d.ZcoordPilon.text = "3000";
        d.widthPilon.text = "800";
        d.NormalForce.text = "120";
        d.RebuildAtLastPosition();
        d.OptimizePylons();
        EngineLoop.RunFrames(10);
        var records = PylonScene.Pylons().Select(p => string.Join(";", PylonScene.Record(p).Skip(3))).OrderBy(r => r).ToList();
        // Records from the level onward, sorted by level. The upper pylon is given the lower one's
        // 600 mm width instead of its entered 800, with only 2 bars of 12 mm.
        Assert.Equal(new[] { "0;600;300;3000;30;0;8;12;8;500;250", "3000;600;300;3000;30;0;2;12;8;500;120" }, records);
    }

    static JobSolvePilon2 Section(float n, float m, float height, float e0)
    {
        // One candidate, 0.6 × 0.3 with 4 bars of 16 mm per face, with 30 mm to the bar centres.
        return new JobSolvePilon2 { HP = height, a = 0.03f, e0 = e0, NumIter = 40, N = n, M = m, Rs = 43500, Rb = 1450, Fibcr = 2.5f, NumLevel = 1,
            hlist = new List<float> { 0.6f }, blist = new List<float> { 0.3f }, Darm = new List<float> { 0.016f }, Narm = new List<int> { 4 } };
    }

    [Fact]
    public void TheSectionCheckHoldsUpToTheSquashLoadAndFailsASlenderPylon()
    {
        // 600 x 300, 8 bars of 16 mm: 1450 x 0.18 + 8 x 0.000201 x 43500 = 330.97 t.
        float squash = 1450f * 0.18f + 8 * Mathf.PI * 0.016f * 0.016f / 4 * 43500f;
        // The result list is read by index: [1] is the utilisation, [12] the bending capacity and
        // [13] the capacity in pure compression. An empty list means the section fails.
        List<float> check(JobSolvePilon2 s) { return s.Solve(1, 0, 1e8f, 0, 1e11f, 0.3f, 0.3f, 0.6f, 0.6f, 1); }
        var near = check(Section(0.99f * squash, 0, 0, 0));
        Assert.Equal(37, near.Count);
        Assert.Equal(squash, near[13], 1);
        Assert.Equal(0.99, near[1], 3);
        // 1 % over the squash load fails.
        Assert.Empty(check(Section(1.01f * squash, 0, 0, 0)));
        // Bending alone: about the bars' force times their lever arm, 35 t x 0.224 m, plus the concrete.
        Assert.InRange(check(Section(0.01f, 0, 0, 0))[12], 7.84f, 9f);
        // The pylon.run loads at 3 m with e0 = 0.02 give the same 0.453 that the designer's check
        // shows.
        Assert.Equal(0.453, check(Section(150, 3, 3, 0.02f))[1], 3);
        // Three times as tall: N above the critical force.
        Assert.Empty(check(Section(150, 3, 9, 0.02f)));
    }

    [Fact]
    public void TheSearchTakesTheSmallestSectionWhoseBarsFitWithinTheLimits()
    {
        var s = Section(250, 3, 3, 0.02f);
        s.Podborcheck = true;
        s.NumLevel = 10;
        // Candidate heights, diameters and bar counts are listed out of order, so the result shows
        // that the smallest one is chosen and not the first.
        s.hlist = new List<float> { 0.6f, 0.3f, 0.4f };
        s.Darm = new List<float> { 0.02f, 0.012f };
        s.Narm = new List<int> { 2, 3, 4, 5, 6, 7, 8, 10 };
        string design(int sections, float maxArm, float minWidth, float maxWidth, int mode)
        {
            var r = s.Solve(sections, 0.1f, maxArm, 0, 0.75f, 0.3f, 0.3f, minWidth, maxWidth, mode);
            // Reports the chosen width [5] and the bars as count [7] × diameter [8], or "none".
            return r.Count == 0 ? "none" : r[5] + " " + r[7] + "x" + r[8];
        }
        // 20 steps find 0.4 m with 6 × 20 mm; a single step finds nothing; capping reinforcement
        // at 2 % pushes the choice up to 0.6 m with 8 × 12 mm.
        Assert.Equal("0.4 6x0.02", design(20, 4, 0.2f, 3, 1));
        Assert.Equal("none", design(1, 4, 0.2f, 3, 1));
        Assert.Equal("0.6 8x0.012", design(20, 2, 0.2f, 3, 1));
        // Mode 0 with min = max = 0.5 designs that width, though 0.5 is not in the height list.
        Assert.Equal("0.5 5x0.02", design(20, 4, 0.5f, 0.5f, 0));
        // Bars 44 mm apart are too close for a 60 mm spacing.
        s.MinShag = 0.06f;
        Assert.Equal("0.6 8x0.012", design(20, 4, 0.2f, 3, 1));
    }
}

public class PylonBatchTests : ServerScene
{
    [Fact]
    public void ArrayCopiesAreRebuiltAsPylonsOfTheirOwnUntilTheLicenceIsRefused()
    {
        // Each batch call goes through the licence check; the test server refuses the second one.
        InputValidator.apiUrl = Server + "validate";
        var d = PylonScene.Designer();
        var pylon = PylonScene.BuildAt(d, 2, 3);
        d.Selection.AddObjectToSelection(pylon);
        // Three copies 2 m apart along x only, counting the original as the first.
        d.stepX.text = "2000"; d.numX.text = "3";
        d.stepY.text = d.stepZ.text = "0"; d.numY.text = d.numZ.text = "1";
        d.ArrayCopySelectedObjects();
        EngineLoop.RunFrames(5);
        var pylons = PylonScene.Pylons();
        // Record x values of 2000, 4000 and 6000 mm, each copy with its own name.
        Assert.Equal(new[] { "2000", "4000", "6000" }, pylons.Select(p => PylonScene.Record(p)[1]).OrderBy(x => x));
        Assert.Equal(3, pylons.Select(p => p.name).Distinct().Count());
        Assert.Equal(new[] { 2f, 4f, 6f }, pylons.Select(p => Mathf.Round(p.transform.position.x)).OrderBy(x => x));

        // Once refused, copying adds nothing.
        d.ArrayCopySelectedObjects();
        EngineLoop.Frame();
        Assert.Equal(3, PylonScene.Pylons().Count);
    }

    static PylonScheduleWindow Schedule(PylonDesigner d)
    {
        // A row prefab with the four texts the schedule fills per pylon.
        var row = new GameObject("Row");
        foreach (var name in new[] { "PylonIdText", "NText", "UsageText", "StatusText" })
            new GameObject(name).AddComponent<TextMeshProUGUI>().transform.parent = row.transform;
        // Assigned to the designer, since `PylonScene.Designer` leaves this field null.
        return d.PylonDesignTableWindow = Create<PylonScheduleWindow>(w =>
        {
            w.WindowRoot = new GameObject("Window");
            w.RowsRoot = new GameObject("Rows").transform;
            w.RowPrefab = row;
            w.SummaryText = Ui<TextMeshProUGUI>("Summary");
            w.SelectionManager = d.Selection;
        });
    }

    /// <summary>Two stacks of two storeys, the upper ones lighter.</summary>
    static void Stacks(PylonDesigner d)
    {
        foreach (float x in new[] { 2f, 6f })
        {
            d.ZcoordPilon.text = "0";
            // The two columns differ in their lower load (150 and 300) and share 80 above.
            d.NormalForce.text = x == 2 ? "150" : "300";
            PylonScene.BuildAt(d, x, 3);
            d.ZcoordPilon.text = "3000";
            d.NormalForce.text = "80";
            d.RebuildAtLastPosition();
        }
    }

    [Fact]
    public void TheBatchReportsEveryPylonAndItsScheduleSelectsOne()
    {
        InputValidator.apiUrl = Server + "validate";
        var d = PylonScene.Designer();
        var window = Schedule(d);
        Stacks(d);
        d.ModifiAllPilon_V3();
        // The solver overlay shows at once and hides when the batch finishes, with the slider at
        // 1.
        Assert.True(d.SolverFon.activeSelf);
        EngineLoop.RunFrames(20);
        Assert.False(d.SolverFon.activeSelf);
        Assert.Equal(1f, d.ProgressSlider.HighValue);
        var results = PylonScene.Report(d).Results;
        Assert.Equal(4, results.Count);
        Assert.All(results, r => Assert.True(r.IsSuccess));
        // Two columns on two floors, numbered from 1.
        Assert.Equal(new[] { "1 1", "1 2", "2 1", "2 2" }, results.Select(r => r.FloorNumber + " " + r.ColumnNumber).OrderBy(x => x));
        // The upper pylons keep the width chosen below them.
        Assert.Equal(new[] { "300x300", "300x300", "500x300", "500x300" }, PylonScene.Pylons().Select(p => PylonScene.Record(p)[4] + "x" + PylonScene.Record(p)[5]).OrderBy(x => x));

        d.ExportPylonReport();
        // The export writes a single file under the `bbe` folder, names it in the panel and opens
        // it through an `hgt`-prefixed URL.
        string file = Directory.GetFiles(Path.Combine(Application.persistentDataPath, L.bbe())).Single();
        Assert.Contains(file, PylonScene.Panel(d));
        Assert.Contains("OpenURL: " + L.hgt() + file, Log);

        d.ShowDesignTable();
        Assert.True(window.WindowRoot.activeSelf);
        Assert.Equal(4, window.RowsRoot.childCount);
        Assert.StartsWith("Всего: 4 | Показано: 4 | Норма: 4", window.SummaryText.text);
        var first = window.RowsRoot.GetChild(0);
        // Clicking a row selects the pylon at that row's reported coordinates; Escape closes the
        // window.
        first.GetComponent<Button>().onClick.Invoke();
        var shown = results.Single(r => r.PylonId == first.GetComponentsInChildren<TextMeshProUGUI>()[0].text);
        Assert.Equal(new Vector3(shown.X, shown.Y, shown.Z), d.Selection.ChoiseObject.Single().transform.position);
        Input.Press(KeyCode.Escape);
        EngineLoop.Frame();
        Input.Release(KeyCode.Escape);
        Assert.False(window.WindowRoot.activeSelf);

        // Refused by now: the batch does not start again.
        d.StartDesignRun();
        Assert.False(d.SolverFon.activeSelf);
    }

    [Fact]
    public void TheConcreteModeBeginsAFreshReportAndDesignsTheBarsOfEachPylon()
    {
        InputValidator.apiUrl = Server + "validate";
        var d = PylonScene.Designer();
        Stacks(d);
        // A stale result that the fresh run must drop, leaving exactly four.
        PylonScene.Report(d).AddResult(null, null, null, false, "earlier", "");
        d.BetonOptimOnOff.isOn = true;
        // The entered minimum of 2 % holds, checked as bars on two faces over 600 × 300 mm.
        d.MinProcArm.text = "2";
        d.StartDesignRun();
        EngineLoop.RunFrames(20);
        Assert.False(d.SolverFon.activeSelf);
        var results = PylonScene.Report(d).Results;
        Assert.Equal(4, results.Count);
        Assert.All(results, r => Assert.True(r.IsSuccess));
        Assert.Equal(new[] { "600x300", "600x300", "600x300", "600x300" }, PylonScene.Pylons().Select(p => PylonScene.Record(p)[4] + "x" + PylonScene.Record(p)[5]));
        // The bars of the two faces hold at least the entered minimum of 2 % of the section.
        Assert.All(PylonScene.Pylons().Select(PylonScene.Record), r => Assert.InRange(2 * int.Parse(r[9]) * Mathf.PI * Mathf.Pow(float.Parse(r[10]) / 2, 2), 0.02f * 600 * 300, float.MaxValue));
    }
}
