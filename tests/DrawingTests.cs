/*
 * Drives the drawing and editing tools the way a user would, through simulated clicks, key presses
 * and engine frames, then checks the objects they leave in the scene. DrawingScene puts an
 * orthographic camera straight above the origin so a world point maps to a mouse position, and
 * supplies helpers for clicks, downward raycasts, input fields, the level dropdown and a prebuilt
 * slab. Built objects carry a record as the name of a child, a semicolon-separated list of levels,
 * sizes and coordinates in millimetres, which most tests compare field by field. Objects are found
 * by name prefix and layer number.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using L = AppText.LabelStrings;

/// <summary>A scene seen from 30 m above by an orthographic camera, with clicks at world points.</summary>
public abstract class DrawingScene : Scene
{
    /// <summary>
    /// orthographicSize 12 shows 24 m from top to bottom of the screen; the 90° turn about x points
    /// the view along −y from 30 m up.
    /// </summary>
    protected DrawingScene()
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = true; cam.orthographicSize = 12f;
        cam.transform.position = new Vector3(0, 30, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
    }

    /// <summary>
    /// With the camera looking straight down orthographically, only x and z change the screen
    /// position; y does not.
    /// </summary>
    protected static void Point(float x, float y, float z) { Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, z)); }
    /// <summary>
    /// The extra frame after the release lets the release be handled before the test's next step.
    /// </summary>
    protected static void Key(KeyCode key, int frames = 1) { Input.Press(key); EngineLoop.RunFrames(frames); Input.Release(key); EngineLoop.Frame(); }
    protected static void Click(float x, float y, float z, KeyCode held = KeyCode.None)
    {
        Point(x, y, z);
        Input.Press(held);
        Key(KeyCode.Mouse0);
        Input.Release(held);
    }
    /// <summary>Height where a ray straight down at (x, z) first hits, or null.</summary>
    protected static float? HitY(float x, float z, int mask = ~0)
    {
        RaycastHit hit;
        // The ray starts 50 m up and runs 100 m down, so it finds surfaces between heights 50 and
        // −50; the default mask takes every layer.
        return Physics.Raycast(new Ray(new Vector3(x, 50, z), Vector3.down), out hit, 100f, mask) ? hit.point.y : (float?)null;
    }
    protected static TMP_InputField Field(string text) { var f = Ui<TMP_InputField>("field"); f.text = text; return f; }
    protected static TMP_Dropdown Levels(int value)
    {
        var d = Ui<TMP_Dropdown>("levels");
        // Value 0 picks the option "0" and value 1 picks "3000".
        d.AddOptions(new List<string> { "0", "3000" });
        d.value = value;
        return d;
    }
    /// <summary>
    /// Only root objects count, so a record child, whose name starts with its parent's name and
    /// prefix, is never matched.
    /// </summary>
    protected static IEnumerable<GameObject> Named(string prefix) { return EngineLoop.Objects.Where(g => g.transform.parent == null && g.name.StartsWith(prefix)); }
    /// <summary>
    /// The index selects which child holds the record; the pylons keep theirs at index 1.
    /// </summary>
    protected static string Record(GameObject o, int child = 0) { return o.transform.GetChild(child).name; }

    /// <summary>A 6 x 4 m slab at level 3 m, 200 mm thick, as OpenSave builds it, with its record.</summary>
    protected static GameObject Slab(OpenSave save)
    {
        float[] xs = { 0, 6, 6, 0 }, zs = { 0, 0, 4, 4 };
        var points = Enumerable.Range(0, 4).Select(i => new GameObject("p") { transform = { position = new Vector3(xs[i], 3f, zs[i]) } }).ToList();
        var slab = save.MakeFloat(points, 0.2f, L.th() + "1");
        // Record layout: slab name, level 3000, thickness 200, then each corner as x;z in mm,
        // 0;0;6000;0;6000;4000;0;4000, ending with a semicolon.
        new GameObject(slab.name + ";3000;200;0;0;6000;0;6000;4000;0;4000;").transform.parent = slab.transform;
        // The corner objects are only inputs to MakeFloat and are removed so later name and
        // raycast checks don't see them.
        points.ForEach(Object.Destroy);
        return slab;
    }
    protected static OpenSave Save() { return Create<OpenSave>(s => s.CombineMat = new Material((Shader)null)); }
}

public class SurfaceTests : DrawingScene
{
    SurfaceBuilder Builder()
    {
        return Create<SurfaceBuilder>(s =>
        {
            s.PlanePanel = new GameObject("panel"); s.HolePlanePanel = new GameObject("holes"); s.PipePanel = new GameObject("loads");
            // Level 3000 on the dropdown and in Hlevel, thicknesses 200, a 1000 x 1000 rectangle
            // opening and a load of 5.
            s.HeightDropdown = Levels(1); s.Hlevel = Field("3000"); s.hplit = Field("200"); s.hplit2 = Field("200");
            s.Ahole = Field("1000"); s.Bhole = Field("1000"); s.Load = Field("5");
            s.PlaneOnOff = Ui<Toggle>("plane"); s.HoleOnOff = Ui<Toggle>("hole"); s.HoleOnOff2 = Ui<Toggle>("rect"); s.LoadAreaOnOff = Ui<Toggle>("load");
            s.PlaneMat = new Material((Shader)null);
        });
    }

    [Fact]
    public void ClicksAndReturnBuildTheSlabWithItsRecordAndTheLoadArea()
    {
        var b = Builder();
        b.PlaneOnOff.isOn = true;
        Click(0, 0, 0); Click(6, 0, 0); Click(6, 0, 4);
        // Three clicks leave the outline open; one object with the L.l() prefix exists while
        // drawing.
        Assert.Single(Named(L.l()));
        Click(0, 0, 4);
        // Return closes the four clicks into the slab: the clicks at y = 0 are lifted to level 3
        // m, as the record's 3000 and the hit at y = 3 show.
        Key(KeyCode.Return);
        var slab = Named(L.th()).Single();
        Assert.Equal(11, slab.layer);
        Assert.Equal(slab.name + ";3000;200;0;0;6000;0;6000;4000;0;4000;", Record(slab));
        Assert.Equal(3f, HitY(5, 3).Value, 3);
        // (7, 3) is outside the 6 x 4 slab.
        Assert.Null(HitY(7, 3));
        // Closing the slab removes the drawing helpers.
        Assert.Empty(Named(L.l()).Concat(Named(L.w())));

        b.LoadAreaOnOff.isOn = true;
        // A right triangle (8,0), (10,0), (10,2); at x = 9.5 it covers z from 0 to 1.5, so (9.5,
        // 0.5) lies inside.
        Click(8, 0, 0); Click(10, 0, 0); Click(10, 0, 2);
        Key(KeyCode.Return);
        // The area's name carries the load 5 typed in Load.
        var area = Named(L.ezw() + "5").Single();
        Assert.Equal(16, area.layer);
        Assert.Equal(0.05f, HitY(9.5f, 0.5f).Value, 3);
    }

    [Fact]
    public void OpeningsAreCutThroughTheSlabOneAfterTheOther()
    {
        var slab = Slab(Save());
        var b = Builder();
        // A fresh builder has no depth from a drawn slab: the rectangle takes it from the input.
        b.HoleOnOff2.isOn = true;
        // A 1 x 1 m opening around (4.5, 2): the point itself is empty afterwards while (4.5,
        // 3.7), 1.7 m away, is still slab.
        Click(4.5f, 3, 2);
        Key(KeyCode.Return);
        // The cut replaces the slab object, so the old reference compares equal to null once
        // destroyed.
        Assert.True(slab == null);
        Assert.Null(HitY(4.5f, 2));
        Assert.Equal(3f, HitY(4.5f, 3.7f).Value, 3);

        b.HoleOnOff.isOn = true;
        // A triangular opening (1,1), (2,1), (1.5,2.5); at z = 1.5 it spans x from about 1.17 to
        // 1.83, so (1.5, 1.5) is inside.
        Click(1, 3, 1); Click(2, 3, 1); Click(1.5f, 3, 2.5f);
        Key(KeyCode.Return);
        // The second cut again leaves one slab on layer 11 that keeps the first hole and is solid
        // at (3, 3).
        var cut = Named(L.th()).Single();
        Assert.Null(HitY(1.5f, 1.5f));
        Assert.Null(HitY(4.5f, 2));
        Assert.Equal(3f, HitY(3, 3).Value, 3);
        Assert.Equal(11, cut.layer);

        // Return with no slab clicked cuts nothing and throws nothing.
        b.HoleOnOff.isOn = true;
        // With no outline clicked, Return must leave the slab in place and log no exception.
        Key(KeyCode.Return);
        Assert.True(cut != null);
        Assert.DoesNotContain("Exception", Log);
    }
}

public class EditingTests : DrawingScene
{
    OpenSave save;
    PathEditor path;
    SelectionManager2 sel;
    Material highlight = new Material((Shader)null);

    /// <summary>
    /// Wires the path editor, selection manager and OpenSave to each other; clicks select main
    /// geometry on layers 11 and 14 and outline points on the layer L.jgl() names.
    /// </summary>
    public EditingTests()
    {
        save = Save();
        path = Create<PathEditor>(p => p.Hplita = Field(""));
        sel = Create<SelectionManager2>(s =>
        {
            s.Editor = path; s.highlightMaterial = highlight; s.ignoreUIPanels = new List<RectTransform>();
            // Slabs are built on layer 11 and the test's plain wall is put on layer 14.
            s.selectionLayersMainGeom = (1 << 11) | (1 << 14);
            s.selectionLayersPlanePoints = 1 << LayerMask.NameToLayer(L.jgl());
        });
        path.selectionManager = sel; path.SaveManager = save;
    }

    WallBuilder Walls()
    {
        return Create<WallBuilder>(w =>
        {
            w.WallPanel = new GameObject("panel"); w.WallOnOff = Ui<Toggle>("on"); w.WallType = Ui<Toggle>("type");
            // Level 0, width 200 mm and height 3000 mm, as the wall record later shows.
            w.HeightDropdown = Levels(0); w.WidthInput = Field("200"); w.HeightInput = Field("3000"); w.selectionManager = sel;
        });
    }

    [Fact]
    public void ShiftCtrlBoxEscapeAndDeleteDriveTheSelection()
    {
        var slab = Slab(save);
        // The cube's centre at z = 6 lies beyond the slab's z range of 0 to 4, so a click at (2,
        // 6) can hit only the wall.
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.layer = 14;
        wall.transform.position = new Vector3(2, 1.5f, 6);
        var original = wall.GetComponent<Renderer>().sharedMaterial;

        // Shift-click adds the wall and swaps in the highlight material; the later Ctrl-click
        // removes it and puts the original material back.
        Click(2, 3, 6, KeyCode.LeftShift);
        Assert.Equal(new[] { wall }, sel.ChoiseObject);
        Assert.Same(highlight, wall.GetComponent<Renderer>().sharedMaterial);
        // Twenty frames keep the next click on the same spot from counting as a double click,
        // which opens outline editing in the last test.
        EngineLoop.RunFrames(20);
        Click(2, 3, 6, KeyCode.LeftControl);
        Assert.Empty(sel.ChoiseObject);
        Assert.Same(original, wall.GetComponent<Renderer>().sharedMaterial);

        // Dragging from (−1, −1) to (7, 7) boxes the slab (0–6 by 0–4) and the wall at (2, 6);
        // ordering by layer puts slab 11 before wall 14.
        Point(-1, 3, -1);
        Input.Press(KeyCode.Mouse0); EngineLoop.Frame();
        Point(7, 3, 7); EngineLoop.Frame();
        Input.Release(KeyCode.Mouse0); EngineLoop.Frame();
        Assert.Equal(new[] { slab, wall }, sel.ChoiseObject.OrderBy(o => o.layer));
        Key(KeyCode.Escape);
        Assert.Empty(sel.ChoiseObject);

        Click(2, 3, 6, KeyCode.LeftShift);
        Key(KeyCode.Delete);
        // Runs frames until nothing is pending, so a deferred destruction has finished before the
        // checks.
        EngineLoop.RunUntilIdle();
        Assert.True(wall == null);
        Assert.True(slab != null);
    }

    [Fact]
    public void TwoClicksBuildAWallAndEditWallResizesTheSelectedOne()
    {
        var walls = Walls();
        walls.WallType.isOn = true;
        walls.WallOnOff.isOn = true;
        // Two clicks from (0, 6) to (5, 6) build one 5 m wall along x.
        Click(0, 0, 6); Click(5, 0, 6);
        var wall = Named(L.uk()).Single();
        // Fields 1–3 are level, width and height, fields 4–7 the start and end as x;z in mm, so
        // field 6 is the end x of 5000.
        var label = Record(wall).Split(';');
        Assert.Equal(13, label.Length);
        Assert.Equal(new[] { "0", "200", "3000", "0" }, new[] { label[1], label[2], label[3], label[4] });
        Assert.Equal(5000f, float.Parse(label[6]), 0);
        // Scale x is the 5 m length, y the 3 m height, z the 0.2 m thickness.
        Assert.Equal(new Vector3(5, 3, 0.2f), wall.transform.localScale);

        walls.WallOnOff.isOn = false;
        Click(2.5f, 3, 6, KeyCode.LeftShift);
        EngineLoop.Frame();
        walls.WidthInput.text = "300"; walls.HeightInput.text = "2500";
        // EditWall takes 300 and 2500 from the inputs: the centre drops to 1.25, half the new
        // height above level 0, and the thickness becomes 0.3.
        walls.EditWall();
        Assert.Equal(new[] { "300", "2500" }, Record(wall).Split(';').Skip(2).Take(2));
        Assert.Equal(1.25f, wall.transform.position.y, 4);
        Assert.Equal(0.3f, wall.transform.localScale.z, 4);
    }

    [Fact]
    public void AWallDrawnWithTwoClicksIsASupportOfTheSlabOnItsTop()
    {
        Slab(save);
        var walls = Walls();
        walls.WallType.isOn = true; walls.WallOnOff.isOn = true;
        Click(1, 0, 2); Click(5, 0, 2);
        // A wall from (1, 2) to (5, 2) runs under the slab; the one group crbPost(10) returns must
        // end with an entry named as the wall's record.
        Assert.Equal(Record(Named(L.uk()).Single()), Create<SlabSupportFinder>().crbPost(10).Single().Last().name);
    }

    [Fact]
    public void DraggingTheXArrowMovesTheSelectionAndRewritesTheRecords()
    {
        var slab = Slab(save);
        var walls = Walls();
        walls.WallType.isOn = true; walls.WallOnOff.isOn = true;
        Click(0, 0, 6); Click(5, 0, 6);
        walls.WallOnOff.isOn = false;
        var wall = Named(L.uk()).Single();

        // A hand-built arrow prefab: three 0.3 m boxes one unit along x, y and z, parked at y =
        // −100, below every downward ray the test casts.
        var arrows = new GameObject("Arrows") { transform = { position = new Vector3(0, -100, 0) } };
        foreach (var axis in new[] { "X_Axis", "Y_Axis", "Z_Axis" })
        {
            var a = new GameObject(axis) { layer = LayerMask.NameToLayer(L.ivy()) };
            a.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            a.transform.SetParent(arrows.transform, false);
            a.transform.localPosition = axis == "X_Axis" ? Vector3.right : axis == "Y_Axis" ? Vector3.up : Vector3.forward;
        }
        Create<AxisTransformTool>(t => { t.selectionManager = t.Selection = sel; t.SaveSystem = save; t.axisPrefab = arrows; t.axesLayerMask = 1 << LayerMask.NameToLayer(L.ivy()); });
        sel.AddObjectToSelection(slab);
        sel.AddObjectToSelection(wall);
        // One frame lets the tool place its widget for the two selected objects.
        EngineLoop.Frame();
        // The widget stands at the bottom centre of the selection, its arrows 2 m long (scale 2).
        var x = GameObject.Find("AxisWidget").transform.Find("X_Axis").position;
        Point(x.x, x.y, x.z);
        Input.Press(KeyCode.Mouse0); EngineLoop.RunFrames(12);
        Point(x.x + 1.5f, x.y, x.z); EngineLoop.Frame();
        Input.Release(KeyCode.Mouse0); EngineLoop.RunFrames(2);

        // Fields 4–7 of the wall record move from 0;6000;5000;6000 by 1500 along x, matching the
        // 1.5 m drag.
        Assert.Equal(new[] { "1500", "6000", "6500", "6000" }, Record(wall).Split(';').Skip(4).Take(4).Select(v => float.Parse(v).ToString("F0")));
        Assert.StartsWith(wall.name + ";", Record(wall));
        // The slab is rebuilt rather than moved: the old object is gone and the new record's
        // corners are all shifted by 1500 mm, so (7.2, 1) is now on it.
        Assert.True(slab == null);
        var moved = Named(L.th()).Single();
        Assert.EndsWith(";3000;200;1500;0;7500;0;7500;4000;1500;4000;", Record(moved));
        Assert.Equal(3f, HitY(7.2f, 1).Value, 3);
        // Both the moved wall and the rebuilt slab stay selected.
        Assert.Equal(new[] { moved, wall }, sel.ChoiseObject.OrderBy(o => o.layer));
    }

    [Fact]
    public void DoubleClickEditsTheOutlineInsertsAPointAndReturnRebuildsTheSlab()
    {
        var slab = Slab(save);
        Click(3, 3, 2, KeyCode.LeftShift);
        // Two shift-clicks with no frames between count as a double click: editing opens with one
        // tagged marker per corner and the thickness 200 copied into Hplita.
        Click(3, 3, 2, KeyCode.LeftShift);
        Assert.True(path.isEditing);
        Assert.Equal(4, GameObject.FindGameObjectsWithTag(L.jfx()).Length);
        Assert.Equal("200", path.Hplita.text);
        Key(KeyCode.Escape);
        Assert.False(path.isEditing);
        // The markers are gone one frame after Escape.
        EngineLoop.Frame();
        Assert.Empty(GameObject.FindGameObjectsWithTag(L.jfx()));

        Click(3, 3, 2, KeyCode.LeftShift);
        EngineLoop.RunFrames(20);
        Click(3, 3, 2, KeyCode.LeftShift);
        Click(3, 3, 2, KeyCode.LeftShift);
        EngineLoop.RunFrames(20);
        // After selecting and reopening editing, a double click at (3, 0) on the edge from (0,0)
        // to (6,0) inserts a corner there.
        Click(3, 3, 0); Click(3, 3, 0);
        // A height that is not a number keeps the edit open; once corrected, Return saves.
        path.Hplita.text = "abc";
        Key(KeyCode.Return);
        Assert.True(path.isEditing);
        Assert.True(slab != null);
        path.Hplita.text = "200";
        Key(KeyCode.Return);
        var rebuilt = Named(L.th()).Single();
        Assert.True(slab == null);
        // Five corners now, the new 3000;0 between the first two.
        Assert.EndsWith(";3000;200;0;0;3000;0;6000;0;6000;4000;0;4000;", Record(rebuilt));
        Assert.Equal(3f, HitY(5, 3).Value, 3);
    }
}

public class LineToolTests : DrawingScene
{
    [Fact]
    public void AxisLineGetsItsLabelsAndShowsTheLiveLength()
    {
        var drawer = Create<WallDrawer>(d =>
        {
            d.OsiPanel = new GameObject("panel"); d.OsiOnOff = Ui<Toggle>("on"); d.HeightDropdown = Levels(0);
            d.LabelInput = Field("A"); d.WallContainer = new GameObject("axes"); d.UItext = Ui<TextMeshProUGUI>("length").gameObject;
        });
        drawer.OsiOnOff.isOn = true;
        Click(0, 0, 8);
        Point(4, 0, 8); EngineLoop.Frame();
        // The live length is the distance in whole millimetres; 3999 is allowed where a float
        // length of 4 m rounds down.
        Assert.InRange(int.Parse(drawer.UItext.GetComponent<TextMeshProUGUI>().text), 3999, 4000);
        Click(4, 0, 8);
        var parts = drawer.WallContainer.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToList();
        // Two text parts show the label typed in LabelInput, the one part with a collider is 4 m
        // long, and the tool switches its own toggle off when done.
        Assert.Equal(2, parts.Count(g => g.GetComponent<TextMesh>()?.text == "A"));
        Assert.Equal(4f, parts.Single(g => g.GetComponent<BoxCollider>() != null).transform.localScale.x, 3);
        Assert.False(drawer.OsiOnOff.isOn);
    }

    [Fact]
    public void TwoClicksMeasureInMillimetresAndEscapeDropsTheUnfinishedLine()
    {
        var tool = Create<MeasurementTool>(m => m.heightDropdown = Levels(1));
        // The measuring button turns the tool on; the dropdown at 3000 puts the line at y = 3.
        Create<MeasurementUI>(u => u.measurementTool = tool).OnToggleMeasureButtonClick();
        EngineLoop.Frame();
        // Points (0,10) and (3,14) are 3 and 4 apart, so the distance is 5 m, shown as 5000 mm.
        Click(0, 0, 10); Click(3, 0, 14);
        var text = Object.FindObjectsByType<TextMesh>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single();
        Assert.Equal("5000 mm", text.text);
        Assert.Equal(3f, Object.FindObjectOfType<LineRenderer>().GetPosition(1).y, 3);

        // The click starts a new line; Escape must drop it, leaving only the finished
        // measurement's LineRenderer.
        Click(1, 0, 1);
        Key(KeyCode.Escape);
        Assert.Single(Object.FindObjectsByType<LineRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
    }
}

public class PileTests : DrawingScene
{
    [Fact]
    public void AreasAroundPilePointsAnchorsOnAxisLinesAndAreasAndMeshTriangles()
    {
        new GameObject(L.efm() + "1");
        new GameObject(L.efm() + "2") { transform = { position = new Vector3(4, 0, 0) } };
        var line = GameObject.CreatePrimitive(PrimitiveType.Cube);
        line.layer = LayerMask.NameToLayer(L.efv());
        // A thin box 10 m along x centred on z = 3, so its face nearest the piles is at z = 2.95.
        line.transform.position = new Vector3(2, 0, 3);
        line.transform.localScale = new Vector3(10, 1, 0.1f);
        GameObject.CreatePrimitive(PrimitiveType.Quad).name = L.efq() + "Face";
        var piles = Create<PilonPlacer>(p => { p.index2 = Ui<Text>("index"); p.radius = Ui<InputField>("r"); p.Pilon = p.AnchorMat = p.AreaPilonPoint = new Material((Shader)null); });
        piles.index2.text = "1"; piles.radius.text = "1.0";

        // Where the machine writes decimals with a comma, the radius typed with a dot is still 1.
        WithCommaDecimals(piles.AreaPilon);
        // Each area's x scale is the diameter, twice the radius of 1.
        Assert.Equal(new[] { 2f, 2f }, Named(L.efn()).Select(a => a.transform.localScale.x));
        EngineLoop.Frame();
        piles.PlaceAnchors();
        var anchors = Named(L.efu()).Select(a => a.transform.position).ToList();
        Assert.Contains(new Vector3(3, 0, 0), anchors);
        Assert.Contains(new Vector3(1, 0, 0), anchors);
        Assert.Contains(new Vector3(0, 0, 2.95f), anchors);
        // (1,0,0) and (3,0,0) lie one radius from each pile toward the other, and (0,0,2.95) is
        // straight off pile 1 on the near face of the box; eight anchors in all.
        Assert.Equal(8, anchors.Count);

        piles.BuildMeshTriangles();
        Assert.Equal(2, Named(L.efr()).Single().transform.childCount);
    }

    [Fact]
    public void PylonsAlongTheWallKeepTheirSpacingAndComeWithTheirRecord()
    {
        var arch = GameObject.CreatePrimitive(PrimitiveType.Cube);
        arch.transform.position = new Vector3(10, 1.5f, 0);
        arch.transform.localScale = new Vector3(20, 3, 0.2f);
        var bearing = GameObject.CreatePrimitive(PrimitiveType.Cube);
        bearing.transform.position = new Vector3(20, 1.5f, 2);
        // The bearing wall spans z 0 to 4 across x = 20, its inner face at 19.9.
        bearing.transform.localScale = new Vector3(0.2f, 3, 4);
        var layout = Create<PilonPlacer2>(p =>
        {
            p.SaveSystem = Save(); p.architecturalWalls = new List<GameObject> { arch }; p.bearingWalls = new List<GameObject> { bearing };
            p.slabPoints = new List<Vector3> { Vector3.zero, new Vector3(20, 0, 0), new Vector3(20, 0, 4), new Vector3(0, 0, 4) };
        });
        layout.RebuildPilonLayout();
        var pylons = Named(L.ui()).ToList();
        // Starting at 0.5 with at least 3.4 between and ending by 16.5, at most five fit: 0.5,
        // 3.9, 7.3, 10.7, 14.1.
        Assert.InRange(pylons.Count, 4, 5);
        foreach (var p in pylons)
        {
            Assert.Equal(0f, p.transform.position.z, 3);
            // The last pylon stays 3.4 m clear of the bearing wall's inner face: 20 − 0.1 − 3.4 =
            // 16.5.
            Assert.True(p.transform.position.x <= 20 - 0.1f - 3.4f);
            Assert.True(pylons.All(q => q == p || Vector3.Distance(p.transform.position, q.transform.position) >= 3.4f));
            // The record, in child 1, starts with x rounded to whole millimetres, followed by
            // fixed values.
            Assert.Equal(p.name + ";" + Mathf.RoundToInt(p.transform.position.x * 1000) + ";0;0;1000;200;3000;20;180;6;20;6;200;-370", Record(p, 1));
            Assert.Equal(3f, HitY(p.transform.position.x, 0).Value, 3);
        }
        // One pylon sits 0.5 m from the wall's start at x = 0.
        Assert.Contains(pylons, p => Mathf.Approximately(p.transform.position.x, 0.5f));
    }
}

public class HelperTests : DrawingScene
{
    [Fact]
    public void RedLoopJoinsTheMarkersAndTargetCleanUpRemovesIt()
    {
        foreach (var p in new[] { Vector3.zero, new Vector3(0, 0, 2), new Vector3(2, 0, 2) })
            new GameObject(L.w()) { transform = { position = p } };
        var manager = Create<SceneObjectManager>();
        manager.DrawRedLoopLines();
        var lines = Named(L.l()).Single().GetComponentsInChildren<LineRenderer>();
        // Segment ends run through the markers in order and close back to the first.
        Assert.Equal(new[] { new Vector3(0, 0, 2), new Vector3(2, 0, 2), Vector3.zero }, lines.Select(l => l.GetPosition(1)));
        manager.DestroyTargetMarkers();
        // The loop lines are gone a frame after DestroyTargetMarkers, while the loop object itself
        // stays.
        EngineLoop.Frame();
        Assert.Empty(Named(L.l()).Single().GetComponentsInChildren<LineRenderer>());
    }

    [Fact]
    public void ConnectorsSpanJointsBetweenOneAndTwoUnitsApart()
    {
        var root = new GameObject(L.clq() + "Root");
        new GameObject(L.clr() + "A");
        new GameObject(L.clr() + "B") { transform = { position = new Vector3(0, 1, 1) } };
        new GameObject(L.clr() + "C") { transform = { position = new Vector3(5, 0, 0) } };
        // Only A and B, about 1.41 apart, lie between one and two units; C is 5 m or more from
        // both.
        Create<ConnectorLineBuilder>();
        EngineLoop.Frame();
        var cylinders = root.GetComponentsInChildren<CapsuleCollider>();
        Assert.Equal(2, cylinders.Length);
        var axis = cylinders[0].transform.up;
        // The first capsule's up axis lies along the A–B direction, in either sense.
        Assert.Equal(1f, Mathf.Abs(Vector3.Dot(axis, new Vector3(0, 1, 1).normalized)), 3);
        Assert.Equal(2, root.GetComponentsInChildren<LineRenderer>().Length);
    }

    [Fact]
    public void MarkersNearWallsAreLogged()
    {
        new GameObject(L.kp() + "Wall");
        new GameObject(L.ch() + "near") { transform = { position = new Vector3(0.5f, 0, 0) } };
        new GameObject(L.ch() + "far") { transform = { position = new Vector3(3, 0, 0) } };
        Create<ProximityLogger>().LogNearbyObjectPairs();
        // The marker 0.5 m from the wall object at the origin is logged with two decimals; the one
        // 3 m away is not.
        Assert.Contains("(0.50, 0.00, 0.00)", Log);
        Assert.DoesNotContain("(3.00", Log);
    }
}
