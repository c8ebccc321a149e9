/*
 * These tests cover ground building, a CPU/GPU benchmark, shattering and destructible boxes,
 * instanced drawing, the two DLSS controllers, FBX/IFC export, image loading and mesh colouring,
 * each on a fresh Scene. EngineLoop drives time explicitly: Frame and RunFrames advance frames,
 * RunUntilIdle drains pending work, and Collide injects a collision at a contact point.
 * Graphics.instancesDrawn counts instanced draws, and private buffers are read through reflection.
 * UI parts come from Ui<T>, and components are set up through the Create callback before use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GroundTests : Scene
{
    /// <summary>
    /// Only the mesh bounds matter here: x-1..x+1, z -1..1 and y..y+0.2; no triangles are set.
    /// </summary>
    static GameObject Slab(string name, float x, float y)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(x - 1, y, -1), new Vector3(x + 1, y + 0.2f, 1) };
        return go;
    }

    /// <summary>
    /// The dropdown holds "500" and the requested size, and value 1 selects the requested size as
    /// the mesh size.
    /// </summary>
    static GroundBuilder Builder(string mm)
    {
        return Create<GroundBuilder>(g =>
        {
            g.groundComputeShader = new ComputeShader();
            g.FEMsize = Ui<TMP_Dropdown>("FEMsize");
            g.FEMsize.AddOptions(new List<string> { "500", mm });
            g.FEMsize.value = 1;
            g.timer = Ui<TextMeshProUGUI>("timer");
            g.NumFEM = Ui<TextMeshProUGUI>("NumFEM");
        });
    }

    [Fact]
    public void OneBuildingGetsTheFoundationQuadUnderIt()
    {
        Slab("ModelFloor_1", 20f, 0f);
        // The second slab stands where its transform puts it, its mesh made at the origin.
        Slab("ModelFloor_2", 0f, 3f).transform.position = new Vector3(20f, 0f, 0f);
        var ground = Builder("1000");
        ground.RunCreateGround();
        EngineLoop.Frame();

        var foundation = GameObject.Find("FoundationBuilding");
        // The foundation sits at the shared slab position (20, 0, 0).
        Assert.Equal(new Vector3(20f, 0f, 0f), foundation.transform.position);
        var verts = foundation.GetComponent<MeshFilter>().sharedMesh.vertices;
        // Relative to that position, the first corner lies 2 m out on both X and Z and 10 m below.
        Assert.Equal(new Vector3(-2f, -10f, -2f), verts[0]);
        Assert.Equal("0 s", ground.timer.text);
    }

    [Fact]
    public void SeveralBuildingsGetGroundChunksThatTheClearButtonsRemove()
    {
        Slab("ModelFloor_1", 0f, 0f);
        // Slabs at x 0 and x 20 do not overlap, so the builder makes ground chunks instead of a
        // foundation quad.
        Slab("ModelFloor_2", 20f, 0f);
        var ground = Builder("2000");
        ground.RunCreateGround();
        EngineLoop.Frame();

        // x -3..23 and z -3..3 with 2 m cells: 13 x 3 columns of 8 segments, 12 triangles each.
        var chunk = GameObject.Find("GroundChunk_0").GetComponent<MeshFilter>().sharedMesh;
        // 13 × 3 × 8 × 8 = 2496 vertices, which is 8 per segment.
        Assert.Equal(13 * 3 * 8 * 8, chunk.vertexCount);
        // NumFEM shows the triangle count: 13 × 3 × 8 × 12 = 3744.
        Assert.Equal((13 * 3 * 8 * 12).ToString(), ground.NumFEM.text);
        // The chunk reaches down to -10, the same depth as the foundation quad.
        Assert.Equal(-10f, chunk.vertices.Min(v => v.y));

        ground.ClearGroundAssets();
        Assert.Null(GameObject.Find("GroundComputeShader"));

        // Without a shader the build logs the error, yet the GroundComputeShader container is
        // recreated with no children.
        ground.groundComputeShader = null;
        ground.RunCreateGround();
        EngineLoop.Frame();
        Assert.Contains("groundComputeShader is not assigned", Log);
        Assert.Equal(0, GameObject.Find("GroundComputeShader").transform.childCount);
    }
}

public class BenchmarkTests : Scene
{
    [Fact]
    public void TimersShowMillisecondsAndBadCountsThrowBeforeAnyTime()
    {
        var bench = Create<BenchmarkRunner>(b =>
        {
            b.computeShader = new ComputeShader();
            b.NumIter = Ui<TMP_InputField>("NumIter");
            b.TimerGPU = Ui<TextMeshProUGUI>("TimerGPU");
            b.TimerMultiCPU = Ui<TextMeshProUGUI>("TimerMultiCPU");
        });
        // int.Parse accepts surrounding whitespace, so " 2 " runs two iterations.
        bench.NumIter.text = " 2 ";
        bench.TestMultiCPU();
        // The multi-CPU timer shows whole milliseconds, and even two iterations take at least 50
        // ms.
        Assert.InRange(int.Parse(bench.TimerMultiCPU.text), 50, 60000);
        bench.TestGPU();
        Assert.InRange(int.Parse(bench.TimerGPU.text), 0, 60000);

        bench.NumIter.text = "many";
        bench.TimerGPU.text = "";
        // "many" throws FormatException before any timing starts, so the GPU timer keeps its empty
        // text.
        Assert.Throws<FormatException>(() => bench.TestGPU());
        Assert.Equal("", bench.TimerGPU.text);
    }
}

public class ShatterTests : Scene
{
    static ShatterOnImpact Bullet(GameObject piece)
    {
        // Each piece is a 0.25 cube that lives 0.5 s; the bullet moves forward at one unit per
        // second.
        var bullet = Create<ShatterOnImpact>(b => { b.particleCubePrefab = piece; b.cubeSize = 0.25f; b.baseLifetime = 0.5f; });
        bullet.gameObject.AddComponent<Rigidbody>().linearVelocity = Vector3.forward;
        bullet.gameObject.AddComponent<BoxCollider>();
        return bullet;
    }

    [Fact]
    public void AHitSplitsTheTargetIntoTimedPiecesPushedAwayInSlowMotion()
    {
        Create<GameManager>();
        var piece = new GameObject("Piece");
        piece.AddComponent<Rigidbody>();
        piece.AddComponent<TimedDestroyer>();
        var target = new GameObject("pm_i2_wall");
        // The bounds are 1 × 0.5 × 0.5, which 0.25 cubes split into 4 × 2 × 2 = 16 pieces.
        target.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0.5f, 0.5f) };
        target.AddComponent<MeshRenderer>();
        target.AddComponent<BoxCollider>();
        var other = new GameObject("Wall");
        other.AddComponent<BoxCollider>();
        var bullet = Bullet(piece);
        EngineLoop.Frame();

        // A hit on "Wall" must leave both objects intact; the assertion after the shatter checks
        // other still exists.
        EngineLoop.Collide(bullet.gameObject, other, Vector3.zero);
        // The contact point (0, 0.25, 0.25) is the centre of the target's bounds.
        EngineLoop.Collide(bullet.gameObject, target, new Vector3(0f, 0.25f, 0.25f));
        // The bullet turns kinematic inside the collision call itself, before any frame runs.
        Assert.True(bullet.GetComponent<Rigidbody>().isKinematic);
        EngineLoop.Frame();

        var pieces = EngineLoop.Objects.Where(g => g.name == "Piece(Clone)").ToList();
        Assert.Equal(4 * 2 * 2, pieces.Count);
        foreach (var p in pieces)
            Assert.True(Vector3.Dot(p.GetComponent<Rigidbody>().linearVelocity, p.transform.position - new Vector3(0f, 0.25f, 0.25f)) > 0);
        // Destroyed Unity objects compare equal to null, so the target and the bullet are gone.
        Assert.True(target == null && bullet == null && other != null);
        Assert.True(Time.timeScale < 1f);

        // Running until idle lets each TimedDestroyer expire and slow motion end, restoring
        // timeScale to 1.
        EngineLoop.RunUntilIdle();
        Assert.DoesNotContain(EngineLoop.Objects, g => g.name == "Piece(Clone)");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ACollisionBreaksTheBoxOnceIntoFragmentsWithAFadingFlash()
    {
        // Three subdivisions per axis give 3³ = 27 fragments.
        var box = Create<DestructibleBox>(b => { b.fragmentShader = new ComputeShader(); b.subBoxPrefab = new GameObject("Fragment"); b.subdivisions = 3; b.fragmentLifetime = 1f; });
        box.gameObject.AddComponent<BoxCollider>();
        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>();
        EngineLoop.Frame();

        EngineLoop.Collide(box.gameObject, ground, Vector3.zero);
        // The second collision must not break the box again, so the count stays at 27.
        EngineLoop.Collide(box.gameObject, ground, Vector3.zero);
        EngineLoop.Frame();
        var fragments = EngineLoop.Objects.Where(g => g.name == "Fragment(Clone)").ToList();
        Assert.Equal(27, fragments.Count);
        Assert.All(fragments, f => Assert.Equal(CollisionDetectionMode.ContinuousDynamic, f.GetComponent<Rigidbody>().collisionDetectionMode));
        Assert.True(box == null);

        var flash = EngineLoop.Objects.Single(g => g.name.StartsWith("COLLAPSE_")).GetComponent<Light>();
        float first = flash.intensity;
        EngineLoop.RunFrames(50);
        // After 50 frames the flash has dimmed to at most half its start intensity, give or take
        // 0.1, but not below 0.1.
        Assert.InRange(flash.intensity, 0.1f, first / 2f + 0.1f);
        // Sixty more frames outlast the one-second fragment lifetime and the flash, so both are
        // removed.
        EngineLoop.RunFrames(60);
        Assert.True(flash == null);
        Assert.DoesNotContain(EngineLoop.Objects, g => g.name == "Fragment(Clone)");
    }
}

public class InstancingTests : Scene
{
    [Fact]
    public void TerrainBuildsItsBoxGridAndDrawsItEveryFrame()
    {
        // terrainSize 4 gives a 4 × 4 grid of 16 boxes spaced by boxSize 2.
        var terrain = Create<TerrainBoxRenderer>(t => { t.terrainSize = 4; t.boxSize = 2f; t.terrainComputeShader = new ComputeShader(); t.cubeMaterial = new Material((Shader)null); });
        EngineLoop.Frame();
        Assert.Equal(16, Graphics.instancesDrawn);
        var boxes = new float[16 * 4];
        ((ComputeBuffer)typeof(TerrainBoxRenderer).GetField("boxDataBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terrain)).GetData(boxes);
        // Each box is a float4: the first sits at (-4, 0, -4) and the last at (2, 0, 2), stepping
        // 2 along each axis, with a fourth component of 1.
        Assert.Equal(new[] { -4f, 0f, -4f, 1f }, boxes.Take(4));
        Assert.Equal(new[] { 2f, 0f, 2f, 1f }, boxes.Skip(15 * 4));
        EngineLoop.Frame();
        // The second frame draws the same 16 instances from the same buffer.
        Assert.Equal(16, Graphics.instancesDrawn);
    }

    [Fact]
    public void TornadoMovesItsInstancesEachFrameInBatchesOf1023()
    {
        var tornado = Create<TornadoInstancer>(t => { t.instance = 1500; t.heightOfTornado = 10f; t.radiusOfTornadoBase = 1f; t.radiusOfTornadoTop = 4f; t.tornadoSpeed = 1f; t.positionChangeSpeed = 5f; });
        EngineLoop.Frame();
        var batches = (List<List<InstanceTransform>>)typeof(TornadoInstancer).GetField("batches", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tornado);
        // Graphics.DrawMeshInstanced takes at most 1023 instances per call, so 1500 instances
        // split into 1023 + 477.
        Assert.Equal(new[] { 1023, 477 }, batches.Select(b => b.Count));
        Assert.Equal(1500, Graphics.instancesDrawn);
        // Index 476 is the last instance of the second batch, so this checks that the tail batch
        // is also moved each frame.
        var before = batches[1][476].Position;
        EngineLoop.Frame();
        Assert.NotEqual(before, batches[1][476].Position);
    }
}

public class DlssTests : Scene
{
    [Fact]
    public void NativeStreamlineIsMissingSoInitFailsAndTogglesAreNotApplied()
    {
        var dlss = Create<DlssController>();
        // Creating the controller already attempts native init and logs the missing library.
        Assert.Contains("sl.interposer.dll is not loaded", Log);
        Assert.Contains("DllNotFoundException", Log);
        dlss.enableUpscaling = true;
        EngineLoop.RunFrames(2);
        // Turning upscaling on after a failed init never reaches the mode call.
        Assert.DoesNotContain("SL_SetDLSSMode", Log);
        UnityEngine.Object.DestroyImmediate(dlss);
        Assert.DoesNotContain("SL_Shutdown", Log);
    }

    [Fact]
    public void TheBindingFindsNoDeviceSoNothingIsLoadedOrShutDown()
    {
        var dlss = Create<DlssController2>();
        EngineLoop.Frame();
        // Init reports no device, so the feature is never loaded, and destroying the controller
        // skips shutdown.
        Assert.Contains("slInit PROTON (nvngx_dlss.dll): eErrorNoDevice", Log);
        UnityEngine.Object.DestroyImmediate(dlss);
        Assert.DoesNotContain("slSetFeatureLoaded", Log);
        Assert.DoesNotContain("slShutdown", Log);
    }
}

public class ExportTests : Scene
{
    [Fact]
    public void PrefixedObjectsGoToTheFbxExporterAndTheIfcProgramIsStarted()
    {
        // Only objects whose name starts with the L.exy() prefix are exported; "Column" has no
        // prefix and stays out.
        var beam = new GameObject(AppText.LabelStrings.exy() + "Beam");
        beam.transform.position = new Vector3(0, 3, 0);
        beam.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
        beam.GetComponent<MeshFilter>().mesh.triangles = new[] { 0, 1, 2 };
        new GameObject("Column").AddComponent<MeshFilter>().mesh.vertices = new[] { Vector3.one };
        ModelExporter.ExportFBXGameObjects();

        // The file name joins the current time in the L.rx() format, an underscore, the object's
        // instance ID and the L.exz() extension.
        string file = Path.Combine(Application.persistentDataPath, AppText.LabelStrings.dmg(), DateTime.Now.ToString(AppText.LabelStrings.rx()) + "_" + beam.GetInstanceID() + AppText.LabelStrings.exz());
        string fbx = File.ReadAllText(file);
        // The vertices are written in world space: with the position (0, 3, 0) added, (1,0,0),
        // (0,1,0) and (0,0,1) become 1,3,0, 0,4,0 and 0,3,1.
        Assert.Contains("a: 1,3,0,0,4,0,0,3,1", fbx);
        // FBX marks the last index of a polygon as its bitwise complement, so the triangle 0, 1, 2
        // is written as 0, 1, -3.
        Assert.Contains("a: 0,1,-3", fbx);
        Assert.DoesNotContain("Column", fbx);

        // The exporter program is not installed here: starting it fails.
        Assert.Throws<System.ComponentModel.Win32Exception>(() => Create<ModelExporter>().IfcExport());
    }
}

public class ImageAndColourTests : Scene
{
    [Fact]
    public void ThePickedImageIsShownAndACancelledPickRequestsNothing()
    {
        string image = Path.Combine(Directory.CreateDirectory(DataPath).FullName, "blank.png");
        // The screenshot has the screen's size, which the shown texture must match.
        ScreenCapture.CaptureScreenshot(image);
        var loader = Create<ImageLoader>(l => l.rawImage = Ui<RawImage>("Image"));
        var input = Console.In;
        try
        {
            // Console input stands in for the file picker: the path followed by a newline is the
            // chosen file.
            Console.SetIn(new StringReader(image + "\n"));
            loader.LoadIceImage();
            Assert.Contains("Pick a .xlsx file:", Log);
            // The load stays pending until the loop runs, and only then is the texture assigned.
            Assert.True(EngineLoop.Pending);
            EngineLoop.RunUntilIdle();
            var shown = (Texture2D)loader.rawImage.texture;
            Assert.Equal(new[] { Screen.width, Screen.height }, new[] { shown.width, shown.height });

            // Empty input means the pick was cancelled, so no load is queued.
            Console.SetIn(new StringReader(""));
            loader.LoadYtImage();
            Assert.False(EngineLoop.Pending);
        }
        finally { Console.SetIn(input); }
    }

    [Fact]
    public void BlueNodesTurnBlueWhenTheirMeanHeightIsAboveHalfAMetre()
    {
        // The mean vertex height is the parent's y plus the local 0.1: 0.6 lies above 0.5 and
        // turns blue, while 0.2 stays white.
        var high = Node("蓝色节点1", 0.5f);
        var low = Node("蓝色节点2", 0.1f);
        // The name does not match, so the node stays white despite its height of 5.1.
        var other = Node("Node", 5f);
        Create<MeshColorizer>().ColorHighMeshes();
        Assert.Equal(Color.blue, high.material.color);
        Assert.Equal(Color.white, low.material.color);
        Assert.Equal(Color.white, other.material.color);
    }

    /// <summary>
    /// Each node gets its own "Results" parent at parentY, with three identical vertices at local
    /// height 0.1.
    /// </summary>
    static Renderer Node(string name, float parentY)
    {
        var parent = new GameObject("Results");
        parent.transform.position = new Vector3(0, parentY, 0);
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(0, 0.1f, 0), new Vector3(0, 0.1f, 0), new Vector3(0, 0.1f, 0) };
        var r = go.AddComponent<MeshRenderer>();
        r.material = new Material((Shader)null);
        return r;
    }
}
