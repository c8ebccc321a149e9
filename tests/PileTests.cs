/*
 * Drives the pile and slab controller end to end on a scene built from named objects. Site() lays
 * down a floor outline, two pylons and a wall, each as a semicolon record in an object name.
 * Controller() wires every slider, field and dropdown the controller reads. Each test then calls
 * one entry point (RUN, Optimization, ChoiseIpyri, UpdateParameters or ComputeStats) and checks
 * the texts and objects it leaves behind. The optimization test sets InputValidator.apiUrl before
 * its first call, so its passes are validated against the test server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The pile and slab foundation: a 12 x 9 m slab, two pylons and a wall, as the drawing tools leave them.</summary>
public class PileFoundationTests : ServerScene
{
    /// <summary>
    /// The range is raised to 1000 before the value is set, so values such as 25, 30 or 40 are kept
    /// as given rather than clamped to the slider's default range.
    /// </summary>
    static Slider Slider(string name, float value) { var s = Ui<Slider>(name); s.maxValue = 1000; s.value = value; return s; }
    static TMP_InputField Field(string name, string text) { var f = Ui<TMP_InputField>(name); f.text = text; return f; }
    static TMP_Dropdown Options(string name, params string[] texts) { var d = Ui<TMP_Dropdown>(name); d.AddOptions(texts.ToList()); return d; }

    /// <summary>
    /// Every control gets a value here, and the optional callback runs last, so a test overrides
    /// only what it checks. The pile panel is left active and the foundation panel inactive, which
    /// makes UpdateParameters read the pile settings.
    /// </summary>
    static PileFoundationController Controller(Action<PileFoundationController> more = null)
    {
        return Create<PileFoundationController>(c =>
        {
            c.plateShader = new ComputeShader();
            c.SvaiPanel = new GameObject("SvaiPanel"); c.FondationPanel = new GameObject("FondationPanel");
            c.FondationPanel.SetActive(false);
            c.SliderNumIter = Slider("NumIter", 3); c.SliderMaxProcDelete = Slider("MaxProcDelete", 25);
            c.SliderShagSvay = Slider("ShagSvay", 30); c.SliderIteration = Slider("Iteration", 40);
            c.SliderRelax = Slider("Relax", 0.6f); c.SliderWclay = Slider("Wclay", 0.5f);
            c.DiamPile = Field("DiamPile", "400"); c.Ebetona = Field("Ebetona", "30000000");
            c.RdSvai = Field("RdSvai", "500"); c.OsadkaSvai = Field("OsadkaSvai", "20");
            // Index 1 picks the 1000 option, which UpdateParameters turns into the 1 m cell size.
            c.FEMsize = Options("FEMsize", "500", "1000"); c.FEMsize.value = 1;
            c.FEMsizeFondation = Options("FEMsizeFondation", "250"); c.Vincler = Field("Vincler", "1000");
            c.SumN = Field("SumN", ""); c.SumR = Field("SumR", ""); c.Diff = Field("Diff", "");
            c.StartNumPiles = Field("Start", ""); c.EndNumPiles = Field("End", ""); c.RemoveNumPiles = Field("Remove", "");
            c.uiMinText = Ui<TextMeshProUGUI>("Min"); c.uiAvgText = Ui<TextMeshProUGUI>("Avg"); c.uiMaxText = Ui<TextMeshProUGUI>("Max");
            c.ValDim = Ui<TextMeshProUGUI>("ValDim"); c.NumFEM = Ui<TextMeshProUGUI>("NumFEM"); c.timer = Ui<TextMeshProUGUI>("timer");
            c.FoundOptimStart = Ui<TextMeshProUGUI>("Found"); c.PileOptimStart = Ui<TextMeshProUGUI>("PileStart");
            // Index 2 is the Reaction option, the force mode that RUN's result texts follow.
            c.IpyriDropdown = Options("Ipyri", "0", "60x6", "Reaction"); c.IpyriDropdown.value = 2;
            // With 12 piles placed, the optimization stops once 4 are left, so 8 are removed.
            c.optMinPilesToKeep = 4;
            more?.Invoke(c);
        });
    }

    /// <summary>
    /// The record is the name of a child, not of the root, so readers look for it one level down.
    /// </summary>
    static void Record(string root, string record)
    {
        var go = new GameObject(root);
        new GameObject(record).transform.SetParent(go.transform, false);
    }

    static void Site()
    {
        // Outline of a 12 x 9 m floor in millimetres, given corner by corner.
        Record("Floor_1", "Floor_1;0;300;0;0;12000;0;12000;9000;0;9000");
        // Two 400 x 400 pylons of 250 and 400 kN as the model files' builder makes them (record on child 1).
        var save = Create<OpenSave>();
        save.cmk(AppText.LabelStrings.ui() + "P1", 3, 3, 0, 0.4f, 0.4f, 3, 0.03f, 0, 4, 0.016f, 0.008f, 0.2f, 250);
        save.cmk(AppText.LabelStrings.ui() + "P2", 9, 6, 0, 0.4f, 0.4f, 3, 0.03f, 0, 4, 0.016f, 0.008f, 0.2f, 400);
        // WallBuilder's label with the wall prefix placeholders: 12 m at 50 kN/m in field 12 (Dx in field 8).
        Record("bxg_ug_bxf_W1", "bxg_ug_bxf_W1;0;300;3000;0;4500;12000;4500;7;;;;50");
    }

    /// <summary>
    /// Writes the private reaction range by reflection, so the result texts can be checked without
    /// running a solve.
    /// </summary>
    static void SetReactions(PileFoundationController c, float min, float max)
    {
        foreach (var (name, value) in new[] { ("minReaction", min), ("maxReaction", max) })
            typeof(PileFoundationController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, value);
    }

    [Fact]
    public void RunSolvesTheSlabAndPlacesColouredPilesUnderTheirHolder()
    {
        Site();
        // drawCells makes RUN leave behind the CellPla cell objects that the test counts.
        var c = Controller(x => x.drawCells = true);
        // Created before RUN so the run can switch it on for the force view.
        var v = new GameObject("v_Rost");
        c.RUN();

        // Pylons 250 + 400 kN, the wall 50 kN/m over 12 m, all in compression.
        Assert.Equal("-1230.00", c.SumN.text);
        Assert.Equal("0.00", c.SumR.text);
        // The same 40 that the Iteration slider sets.
        Assert.Equal(40, c.plateShader.dispatchCount);
        // 12 piles on a 3 m step, cylinders merged into one mesh under the holder.
        var holder = GameObject.Find(AppText.LabelStrings.boo() + AppText.LabelStrings.bov());
        int pileVertices = 12 * GameObject.CreatePrimitive(PrimitiveType.Cylinder).GetComponent<MeshFilter>().sharedMesh.vertexCount;
        // The vertex count and the colour count both equal twelve cylinders' worth, so every pile
        // vertex carries a colour.
        Assert.Equal(pileVertices, holder.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(pileVertices, holder.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh.colors.Length);
        Assert.Equal(88, GameObject.Find("CellPla").transform.childCount);
        // RUN refreshes the result texts: force mode shows the pile panel's rows.
        Assert.Equal("0.0", c.uiMaxText.text);
        Assert.True(v.activeSelf);

        // Clearing removes the cell and pile objects. The frame lets Unity's deferred destroys
        // take effect before the lookups.
        c.ClearSmartPile();
        EngineLoop.Frame();
        Assert.Null(GameObject.Find("CellPla"));
        Assert.Null(GameObject.Find(AppText.LabelStrings.boo() + AppText.LabelStrings.bov()));
        Assert.Equal(AppText.LabelStrings.jt(), c.timer.text);
    }

    [Fact]
    public void APylonLaidOutAlongAWallLoadsTheSlab()
    {
        Record("Floor_1", "Floor_1;0;300;0;0;12000;0;12000;9000;0;9000");
        // A 1 x 3 x 0.2 m cube centred 1.5 m up, so its base stands on the floor inside the
        // outline below.
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = new Vector3(3, 1.5f, 3);
        wall.transform.localScale = new Vector3(1, 3, 0.2f);
        // A 2 x 2 m outline along a 1 m wall leaves room for one pylon (370 kN).
        Create<PilonPlacer2>(p =>
        {
            p.SaveSystem = Create<OpenSave>(); p.architecturalWalls = new List<GameObject> { wall }; p.bearingWalls = new List<GameObject>();
            p.slabPoints = new List<Vector3> { new Vector3(2, 0, 2), new Vector3(4, 0, 2), new Vector3(4, 0, 4), new Vector3(2, 0, 4) };
        }).RebuildPilonLayout();
        // Site() is not called here, so the only load is the pylon placed by RebuildPilonLayout.
        var c = Controller();
        c.RUN();
        Assert.Equal("-370.00", c.SumN.text);
    }

    [Fact]
    public void ThePileRunTakesTheSlabDrawnWithSurfaceBuilder()
    {
        // Runs the host on the recorded input script pile.run, found beside the test binaries, and
        // searches its printed output.
        string output = RunHost(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pile.run")));
        // The slab of four clicks carries PylonDesigner's two pylons and the wall, as Site() does.
        Assert.Contains("SumN: at (0.00, 0.00, 0.00), Input \"-1230.00\"", output);
    }

    [Fact]
    public void OptimizationRemovesPilesUntilTheKeepThresholdAndStopsOnceRefused()
    {
        // Validation goes to the test server. Its refusing answer counts only after
        // EngineLoop.RunUntilIdle below, so the first two passes still run.
        InputValidator.apiUrl = Server + "validate";
        Site();
        var c = Controller();
        c.Optimization();
        // Worked: start 12, end 4, removed 12 - 4 = 8.
        Assert.Equal(new[] { "12", "4", "8" }, new[] { c.StartNumPiles.text, c.EndNumPiles.text, c.RemoveNumPiles.text });
        Assert.StartsWith("Finite calculations: ", c.NumFEM.text);
        Assert.EndsWith("s for optimization", c.timer.text);
        Assert.Equal("Optimized", c.PileOptimStart.text);

        // A malformed field fails the pass: the status says so.
        c.DiamPile.text = "abc";
        c.Optimization();
        Assert.Equal("Not optimized", c.PileOptimStart.text);

        // Once the refusing server has answered, the gate stops the job before any solve.
        EngineLoop.RunUntilIdle();
        c.DiamPile.text = "400";
        // Dispatch count before the refused pass; an unchanged count afterwards shows that no
        // solve ran.
        int dispatched = c.plateShader.dispatchCount;
        c.Optimization();
        Assert.Equal(dispatched, c.plateShader.dispatchCount);
        Assert.Equal("Not optimized", c.FoundOptimStart.text);
    }

    [Fact]
    public void ResultTextsShowSettlementForceOrPressure()
    {
        var c = Controller();
        // Loads the settings first, so the formulas below have Qmax, s and D.
        c.UpdateParameters();
        SetReactions(c, 100, 300);
        var v = new GameObject("v_Rost"); var h = new GameObject("h_Rost");

        // Worked: Qmax / s = 500 / 20 = 25 kN per mm, so 100, 200 and 300 kN give 4, 8 and 12 mm.
        // The average shown is the midpoint of 100 and 300.
        c.IpyriDropdown.value = 1; c.ChoiseIpyri();
        // Settlement in mm: R / (Qmax / s) with 500 kN at 20 mm.
        Assert.Equal(new[] { "4.0", "8.0", "12.0" }, new[] { c.uiMinText.text, c.uiAvgText.text, c.uiMaxText.text });
        Assert.False(v.activeSelf); Assert.True(h.activeSelf);

        c.IpyriDropdown.value = 2;
        c.SvaiPanel.SetActive(false); c.FondationPanel.SetActive(true);
        // Worked: D² = 0.16 m², so 100, 200 and 300 kN give 625, 1250 and 1875.
        c.ChoiseIpyri();
        // Pressure R / D² with D = 0.4 m.
        Assert.Equal(new[] { "625.0", "1250.0", "1875.0" }, new[] { c.uiMinText.text, c.uiAvgText.text, c.uiMaxText.text });
        Assert.True(v.activeSelf); Assert.False(h.activeSelf);

        // Index 0 resets the texts to 0 and hides both direction objects.
        c.IpyriDropdown.value = 0; c.ChoiseIpyri();
        Assert.Equal("0", c.uiAvgText.text);
        Assert.False(v.activeSelf); Assert.False(h.activeSelf);
    }

    [Fact]
    public void ParametersComeFromTheActivePanel()
    {
        var c = Controller();
        c.UpdateParameters();
        // Worked: slider 30 gives a 3 m step, the 1000 option a 1 m cell and 400 mm a 0.4 m
        // diameter. RdSvai 500 reads 0.5 after dividing by 1000, 20 mm becomes 0.02 m, and the
        // Iteration slider gives 40.
        Assert.Equal(new[] { 3f, 1f, 0.4f, 0.5f, 0.02f, 40f }, new[] { c.pileGridStep, c.cellSize, c.pileDiameter, c.defaultPileQmax / 1000, c.defaultPileSettlement, c.iterations });

        c.SvaiPanel.SetActive(false); c.FondationPanel.SetActive(true);
        // Worked: the 0.25 m cell doubles to a 0.5 m step, the diameter equals the step, and 1000
        // x 0.5² = 250 becomes Qmax. Settlement is 1 and nothing is removed.
        c.UpdateParameters();
        // Foundation: the step is twice the 0.25 m cell, the subgrade coefficient times step².
        Assert.Equal(new[] { 0.5f, 0.25f, 0.5f, 250f, 1f, 0f }, new[] { c.pileGridStep, c.cellSize, c.pileDiameter, c.defaultPileQmax, c.defaultPileSettlement, c.optRemovePercent });

        // The parse accepts no digit grouping, so a space inside the number throws rather than
        // being read as 1000.
        c.Vincler.text = "1 000";
        Assert.Throws<FormatException>(() => c.UpdateParameters());
    }

    [Fact]
    public void StatsAreRoundedMinMaxAndMidpoint()
    {
        var c = Controller();
        // Absolute values by default: 2, 3 and 10.25 give min 2, max 10.3 and midpoint (2 + 10.25)
        // / 2 = 6.125, shown as 6.1.
        Assert.Equal((2f, 10.3f, 6.1f), c.ComputeStats(new Dictionary<int, float> { [0] = -2f, [1] = 3f, [2] = 10.25f }));
        c.statsUseAbsolute = false;
        // Signed, with NaN skipped: (-2 + 10.25) / 2 = 4.125, shown as 4.1.
        Assert.Equal((-2f, 10.3f, 4.1f), c.ComputeStats(new Dictionary<int, float> { [0] = -2f, [1] = float.NaN, [2] = 10.25f }));

        // A marker text that an all-NaN input must reset to 0, along with returning the zero
        // triple.
        c.uiMinText.text = "x";
        Assert.Equal((0f, 0f, 0f), c.ComputeStats(new Dictionary<int, float> { [0] = float.NaN }));
        Assert.Equal("0", c.uiMinText.text);
    }
}
