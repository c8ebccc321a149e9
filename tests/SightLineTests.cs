/*
 * These tests drive a LineOfSightScanner in a scene built by the constructor: a room given as line
 * renderers and point objects, plus an agent object whose position the scanner reads. Each test
 * calls scanner methods and then advances the engine loop with Frame or RunFrames, so that
 * per-frame work runs. It then checks positions, layers, object counts, label texts and the saved
 * data file. Row is the shared helper for training data, and the order of its steps matters. Every
 * test starts from a fresh scene and data folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using L = AppText.LabelStrings;
using V = UnityEngine.Vector3;

public class SightLineTests : Scene
{
    readonly GameObject agent;
    readonly LineOfSightScanner scanner;

    // A 10 x 8 room drawn as wall lines, a support point at (7, 5), the outline points, the agent at
    // (5, 4) and the scanner with its Inspector fields.
    public SightLineTests()
    {
        // Corners are listed in order round the room; (i + 1) % 4 closes the outline, so for i = 3
        // the last line runs from (0,0,8) back to (0,0,0).
        var corners = new[] { new V(0, 0, 0), new V(10, 0, 0), new V(10, 0, 8), new V(0, 0, 8) };
        for (int i = 0; i < 4; i++)
        {
            Line(L.ob() + i, corners[i], corners[(i + 1) % 4]);
            new GameObject(L.w()).transform.position = corners[i];
        }
        new GameObject(L.ch()).transform.position = new V(7, 0, 5);
        agent = new GameObject(L.efm());
        agent.transform.position = new V(5, 0, 4);
        scanner = Create<LineOfSightScanner>(s =>
        {
            // Create calls this while the object is still inactive, so every public Text,
            // InputField, Toggle and Material field is filled before Awake/OnEnable can read it.
            foreach (var f in typeof(LineOfSightScanner).GetFields())
                if (f.FieldType == typeof(Text) || f.FieldType == typeof(InputField) || f.FieldType == typeof(Toggle)) f.SetValue(s, new GameObject(f.Name).AddComponent(f.FieldType));
                else if (f.FieldType == typeof(Material)) f.SetValue(s, new Material((Shader)null));
            s.constr = agent;
            s.fem = Ui<FemModel>("fem");
            // Numbers are typed with a dot; the later comma-decimal check depends on the width
            // 0.05 being written this way.
            s.index2.text = s.radius.text = "1"; s.LineWidth.text = "0.05"; s.Step.text = "0.5"; s.Procent.text = "30";
            s.Num.text = "2"; s.NumSubIter.text = "5"; s.time.text = s.timepause.text = "0.1";
        });
        // One frame lets the scanner's first update run before any test starts.
        EngineLoop.Frame();
    }

    static void Line(string name, V a, V b)
    {
        var line = new GameObject(name).AddComponent<LineRenderer>();
        line.SetPosition(0, a);
        line.SetPosition(1, b);
    }

    /// <summary>
    /// Positions compare as strings with two decimals, e.g. "(5.00, 0.00, 4.00)".
    /// </summary>
    static string At(GameObject g) { return g.transform.position.ToString(); }
    static int Count(string name) { return EngineLoop.Objects.Count(g => g.name == name); }

    // Training rows where the agent stands, labelled by the scanner's object name.
    void Row(string label, float x, float z)
    {
        // The frame must come after the move so the rays are measured from the new position before
        // SaveData writes them.
        scanner.gameObject.name = label;
        agent.transform.position = new V(x, 0, z);
        EngineLoop.Frame();
        scanner.SaveData();
    }

    [Fact]
    public void SightLinesAreDrawnFromTheAgentAndRedrawnWhenItMoves()
    {
        scanner.RebuildLineVisuals();
        scanner.togle.isOn = true;
        EngineLoop.Frame();
        // Straight ahead (+z) the wall's inner face stands at 7.9; the plane layer holds nothing.
        Assert.Equal(3.9, scanner.MeasureLength(L.GetRayName17()), 3);
        Assert.Equal(-10, scanner.MeasureLength(L.GetRayName1()));
        // A count of one shows that rebuilding the visuals does not leave duplicate rays.
        Assert.Equal(1, Count(L.GetRayName34()));
        Assert.Contains(EngineLoop.Objects, g => g.GetComponent<TextMesh>() != null && g.GetComponent<TextMesh>().text == "3.9");

        // The forward ray grows from 7.9 − 4 = 3.9 to 7.9 − 3 = 4.9. Its count stays at 1, so it
        // is replaced rather than added.
        agent.transform.position = new V(5, 0, 3);
        EngineLoop.RunFrames(2);
        Assert.Equal(1, Count(L.GetRayName17()));
        Assert.Equal(4.9, scanner.MeasureLength(L.GetRayName17()), 3);

        // Where the machine writes decimals with a comma, the width typed with a dot is still 0.05.
        WithCommaDecimals(scanner.DrawMeasurementRays);
        var wallLines = EngineLoop.Objects.Where(g => g.name.StartsWith(L.GetWallRayPrefix())).Select(g => g.GetComponent<LineRenderer>()).ToList();
        Assert.NotEmpty(wallLines);
        Assert.All(wallLines, l => Assert.Equal(0.05f, l.startWidth));
    }

    [Fact]
    public void LinesAndPointsBecomeWallsPlanesAndSupports()
    {
        Line(L.t() + "1", new V(0, 0, -2), new V(0, 0, 2));
        new GameObject(L.kv()).transform.position = new V(2, 0, 2);
        scanner.RebuildLineVisuals();
        var wall = GameObject.Find(L.eoc());
        // The room's first line, from (0,0,0) to (10,0,0), becomes a box centred at its midpoint.
        // It is 10 long, 3 high and 0.2 thick, on layer 9.
        Assert.Equal((9, "(5.00, 0.00, 0.00)", "(10.00, 3.00, 0.20)"), (wall.layer, At(wall), wall.transform.localScale.ToString()));
        Assert.Equal(0, V.Cross(wall.transform.right, V.right).magnitude, 3);
        var plane = GameObject.Find(L.cs());
        Assert.Equal(11, plane.layer);
        Assert.Equal(0, V.Cross(plane.transform.right, V.forward).magnitude, 3);
        var support = GameObject.Find(L.ejw());
        Assert.Equal((10, "(2.00, 1.50, 2.00)", L.efo()), (support.layer, support.transform.localScale.ToString(), support.transform.GetChild(0).name));
        // These are the same two names the placement run later clears to zero.
        Assert.Equal(5, Count(L.eoc()) + Count(L.efn()));
    }

    [Fact]
    public void SaveDataAppendsTheLengthsAndTheLabelAndNudgesTheAgent()
    {
        scanner.RebuildLineVisuals();
        Row(L.ems(), 5, 4);
        // Row already saved once, so this second save gives the two rows checked below.
        scanner.SaveData();
        var rows = File.ReadAllLines(Application.persistentDataPath + L.um() + L.enb() + L.enc());
        Assert.Equal(2, rows.Length);
        var cells = rows[0].Split(new[] { L.nn() }, System.StringSplitOptions.None);
        // Because the separator is split with StringSplitOptions.None, the final cell is kept even
        // when empty.
        Assert.Equal((50, L.epp(), "3.9", L.ky(), ""), (cells.Length, cells[0], cells[16], cells[48], cells[49]));
        Assert.Equal("(4.60, 0.00, 4.00)", At(agent));
    }

    [Fact]
    public void TheClassifierMovesTheAgentByItsNearestTrainingRows()
    {
        scanner.calculateNN2();
        // With no training rows yet, the result shows "0" and the agent does not move.
        Assert.Equal(("0", "(5.00, 0.00, 4.00)"), (scanner.mes2.text, At(agent)));

        scanner.RebuildLineVisuals();
        Row(L.egm(), 5, 4); Row(L.egm(), 5.3f, 4.3f);
        Row(L.emt(), 1.5f, 4); Row(L.emt(), 1.5f, 5); Row(L.emt(), 2, 3);
        Row(L.emv(), 5, 6.8f); Row(L.emu(), 5, 1.2f);
        // This point lies closest to the three rows recorded near x = 1.5–2, and the agent is
        // moved 0.5 along x.
        agent.transform.position = new V(1.8f, 0, 4.2f);
        EngineLoop.Frame();
        scanner.calculateNN2();
        Assert.Equal("(2.30, 0.00, 4.20)", At(agent));
        Assert.Equal((L.ego(), "60"), (scanner.mes.text, scanner.mes2.text));
    }

    [Fact]
    public void ThePlacementRunPlacesSupportsThenAnchorsClearsAndHandsOnTheModel()
    {
        Row(L.egm(), 5, 4);
        scanner.UpdateBoundsLabels();
        // The bounds come from the room's outline: 10 along x and 8 along z.
        Assert.Equal(("10", "8"), (scanner.Xmax.text, scanner.YMaxLabel.text));
        scanner.StartSaveCoroutine();
        EngineLoop.RunFrames(3);
        scanner.StopRoutines();
        // The 700 frames after stopping check that the stopped routine sends no further messages.
        EngineLoop.RunFrames(700);
        Assert.DoesNotContain("SendMessage", Log);

        scanner.StartRun();
        EngineLoop.RunFrames(700);
        Assert.Equal(0, Count(L.eoc()) + Count(L.efn()));
        var anchors = EngineLoop.Objects.Where(g => g.name == L.ch() && g.transform.childCount == 3).ToList();
        // Anchors are recognised as objects named like the support point that have exactly three
        // children.
        Assert.InRange(anchors.Count, 2, 3);
        Assert.All(anchors, a => Assert.True(a.transform.position.x > 0 && a.transform.position.x < 10));
        Assert.Contains("SendMessage RebuildFemModelOnSlab", Log);
        Assert.Contains("SendMessage FEMnetData1", Log);
    }

    [Fact]
    public void WithTheMagnetASupportSnapsToTheNearestFaceAndOneTooCloseIsRemoved()
    {
        scanner.CreatePilon();
        // With the magnet off, the support stands exactly at the agent's position.
        Assert.Equal(("(5.00, 0.00, 4.00)", "(2.00, 1.50, 2.00)"), (At(GameObject.Find(L.efn())), GameObject.Find(L.efn()).transform.localScale.ToString()));

        // The cube spans x 0–10 on layer 9, so its faces lie at z −1.5 and −0.5; from z = 2 the
        // nearest face is −0.5.
        var edge = GameObject.CreatePrimitive(PrimitiveType.Cube);
        edge.layer = 9;
        edge.transform.position = new V(5, 0, -1);
        edge.transform.localScale = new V(10, 1, 1);
        scanner.Magnet.isOn = true;
        agent.transform.position = new V(5, 0, 2);
        scanner.CreatePilon();
        agent.transform.position = new V(5.3f, 0, 2);
        // Placed 0.3 from the snapped support, this one is too close and is removed, so only two
        // supports remain.
        scanner.CreatePilon();
        EngineLoop.Frame();
        Assert.Equal(new[] { "(5.00, 0.00, 4.00)", "(5.00, 0.00, -0.50)" }, EngineLoop.Objects.Where(g => g.name == L.efn()).Select(At));
    }
}
