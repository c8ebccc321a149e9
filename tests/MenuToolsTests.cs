/*
 * Exercises the menu-side components by calling their public handlers directly instead of clicking
 * them. `MenuScene.Wired` stands each component up the way a scene would: its Inspector fields are
 * filled before it wakes. Most tests then advance `EngineLoop` frames so that destroyed objects
 * and `Start` calls take effect. They check the resulting scene objects, the files under
 * `persistentDataPath` or `DataPath`, and the log. The gate test runs against a refusing
 * validation server and shows that the panel toggles stop working once its answer has been
 * processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;
using static AppText.LabelStrings;
using Object = UnityEngine.Object;

/// <summary>
/// Helpers shared by the menu tests below: building a wired component, and faking the current UI
/// selection that click handlers read.
/// </summary>
static class MenuScene
{
    /// <summary>The component as a scene holds it: every Inspector field (objects, UI controls,
    /// materials, shaders) filled with a new one, then it wakes.</summary>
    public static T Wired<T>(Action<T> wire = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The object starts inactive so that `AddComponent` does not run `Awake` or `OnEnable`
        // before the fields below are filled.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        // `GetFields()` without flags sees only public fields, so private state keeps the
        // component's own initial values.
        foreach (var f in typeof(T).GetFields())
        {
            var t = f.FieldType;
            // `GameObject` and `Transform` fields get a new object named after the field.
            // Components from other assemblies (UI, TextMeshPro, renderers) are added to their own
            // new object. Non-component engine objects such as materials are constructed directly.
            // Components from the tested assembly itself stay null, so no other scripts are
            // created.
            object value = t == typeof(GameObject) ? new GameObject(f.Name)
                : t == typeof(Transform) ? new GameObject(f.Name).transform
                : typeof(Component).IsAssignableFrom(t) && t.Assembly != typeof(T).Assembly ? new GameObject(f.Name).AddComponent(t)
                : typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) ? Activator.CreateInstance(t, true) : null;
            // Only non-null values are written, so fields of every other type (strings, numbers,
            // lists) keep what the component's initialisers gave them.
            if (value != null) f.SetValue(c, value);
        }
        // The optional callback runs while the object is still inactive, so whatever it sets is
        // already in place when the component wakes on activation.
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Handlers that act on "the button pressed" read
    /// `EventSystem.current.currentSelectedGameObject`; this sets it, creating an `EventSystem`
    /// when the scene has none.
    /// </summary>
    public static void Select(GameObject button)
    {
        (EventSystem.current ?? new GameObject("EventSystem").AddComponent<EventSystem>()).currentSelectedGameObject = button;
    }
}

public class MenuToolsGateTests : ServerScene
{
    [Fact]
    public void ToolPanelsOpenOneAtATimeAndNotAtAllOnceRefused()
    {
        // Points the licence check at the test server, whose validate endpoint refuses.
        InputValidator.apiUrl = Server + "validate";
        var m = MenuScene.Wired<SmartRebarMenu>();
        m.CloseEditLevelPos();
        // Opening a second tool panel closes the first one, and pressing `FEMnet` again closes
        // that panel as well.
        m.OpenCombinePanel();
        Assert.True(m.CombinePanel.activeSelf);
        m.OpenFEMnetPanel();
        Assert.True(m.FEMnetPanel.activeSelf);
        Assert.False(m.CombinePanel.activeSelf);
        m.OpenFEMnetPanel();
        Assert.False(m.FEMnetPanel.activeSelf);

        // Once the refusing server has answered, the toggles change nothing.
        EngineLoop.RunUntilIdle();
        m.OpenCombinePanel();
        Assert.False(m.CombinePanel.activeSelf);
    }
}

public class SmartRebarMenuTests : Scene
{
    [Fact]
    public void SlabWallAndPylonCommandsActOnPrefixedObjectsOnly()
    {
        var m = MenuScene.Wired<SmartRebarMenu>();
        // Three slab-prefixed objects: one with a real cube mesh, one with an empty mesh and one
        // with no `MeshFilter`. Only the first should survive the cleaner.
        var full = GameObject.CreatePrimitive(PrimitiveType.Cube);
        full.name = SlabPrefix() + "Full";
        new GameObject(SlabPrefix() + "Empty").AddComponent<MeshFilter>().sharedMesh = new Mesh();
        new GameObject(SlabPrefix() + "Bare");
        var others = new[] { ConcreteWallPrefix(), ArchWallPrefix(), PylonPrefix() }.Select(p => new GameObject(p + "0000000000")).ToList();
        // Shares the digit tail but not the prefix, so it shows that deletion matches by prefix
        // only.
        var kept = new GameObject("Wall0000000000");

        // Each call swaps the whole `sharedMaterials` array for a single material, alternating
        // between transparent and normal.
        m.ChangeMatPlane();
        Assert.Same(m.transparentMaterial, full.GetComponent<Renderer>().sharedMaterials.Single());
        m.ChangeMatPlane();
        Assert.Same(m.normalMaterial, full.GetComponent<Renderer>().sharedMaterials.Single());

        m.PlaneCleaner();
        m.DeleteConcrWall();
        m.DeleteArchWall();
        m.DeletePylons();
        // `Object.Destroy` takes effect at the end of a frame, so the checks below need this frame
        // first.
        EngineLoop.Frame();
        Assert.Equal(new[] { full.name }, EngineLoop.Objects.Select(o => o.name).Where(n => n.StartsWith(SlabPrefix())));
        // The two removed slabs leave different log lines: one for the empty mesh and one for the
        // missing component.
        Assert.Contains(LogRemovedByMeshFilter(), Log);
        Assert.Contains(LogRemovedInvalid(), Log);
        // Unity's `==` reports destroyed objects as null, which is what these checks rely on.
        Assert.All(others, o => Assert.True(o == null));
        Assert.True(kept != null);

        m.DeletePlane();
        EngineLoop.Frame();
        Assert.True(full == null);
    }

    [Fact]
    public void StartReadsTheLanguageTheLanguageScreenWroteForTheCaptureHint()
    {
        // The language screen is wired first with dropdown value 1, so the menu's `Start` finds
        // that choice already written.
        MenuScene.Wired<LanguageInfoController>(c => c.Langvich.value = 1);
        var m = MenuScene.Wired<SmartRebarMenu>();
        // Builds the nested chain `InfoPanel/foa/fob/nt` with the `foc` text at the end, the path
        // by which the hint text is found.
        Transform parent = m.InfoPanel.transform;
        foreach (var name in new[] { foa(), fob(), nt() })
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            parent = child.transform;
        }
        var text = new GameObject(foc()).AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(parent);
        // Lets `Start` run on both components before the hint is requested.
        EngineLoop.Frame();

        m.InfoSaveCaptures();
        Assert.Equal(RusSaveCaptures(), text.text);
    }

    [Fact]
    public void FieldHelpersRoundClampCopyAndPlace()
    {
        var m = MenuScene.Wired<SmartRebarMenu>();
        // `147` is shown as `140`. Values above and below the allowed range are replaced by the
        // max and min strings rather than by a number.
        foreach (var (typed, shown) in new[] { ("147", "140"), ("905", MaxPilonLength()), ("139", MinPilonLength()) })
        {
            m.PilonLenth.text = typed;
            m.ChangedPilonLenth();
            Assert.Equal(shown, m.PilonLenth.text);
        }

        // The level count is copied to the pylon field as a number, dropping the leading zeros.
        m.NumLevelBuildingSolver.text = "007";
        m.ChangedNumLevel();
        Assert.Equal("7", m.NumLevelCreatePylon.text);

        m.Ground.transform.position = new Vector3(4, 0, 9);
        m.PosGound.text = "1500";
        m.Hfound.text = "300";
        // Ground height is `(1500 - 300) / 1000` = 1.2 m. The ground's x and z are left unchanged.
        m.ChangeGroundPos();
        Assert.True(m.Ground.transform.position == new Vector3(4, 1.2f, 9));

        var light = m.lightShadow.AddComponent<Light>();
        light.shadows = LightShadows.Hard;
        // The first call turns hard shadows off and the second turns them back to hard.
        m.OnOffShadow();
        Assert.Equal(LightShadows.None, light.shadows);
        m.OnOffShadow();
        Assert.Equal(LightShadows.Hard, light.shadows);
    }

    [Fact]
    public void HelpOpensItsPageAndTheExportFolderIsMadeUnderHome()
    {
        // Runs the menu in the host. `HelpSmartCity` logs the manual URL as an `OpenURL` line, and
        // `OpenExportFolder` creates the nested export folder chain under `DataPath`.
        string output = RunHost("object Menu SmartRebarMenu", "press Menu.HelpSmartCity", "press Menu.OpenExportFolder");
        Assert.Contains("OpenURL: " + SmartcityManual(), output);
        Assert.True(Directory.Exists(Path.Combine(DataPath, AppFolderLevel1(), AppFolderLevel2(), AppFolderLevel3(), AppFolderLevel4(), StatisticsFolder(), SpecificationsFolder())));
    }

    [Fact]
    public void ScreenshotsLandInTheCaptureFolderThatTheGalleryShowsAndDeletes()
    {
        MenuScene.Wired<SmartRebarMenu>().CaptureScreenShot();
        string folder = Application.persistentDataPath + ScreenshotDirectory();
        string shot = Directory.GetFiles(folder).Single();
        Assert.EndsWith(PngExtension(), shot);
        // A copy under another name gives the gallery two files to show, so deleting one can be
        // told apart from clearing all of them.
        File.Copy(shot, Path.Combine(folder, "second" + PngExtension()));

        var geo = MenuScene.Wired<GeometryMenuController>();
        geo.LoadGalleryPhotos();
        Assert.Equal(2, geo.GallaryPanel.childCount);
        // Each file becomes one `RawImage` child, loaded at screen size.
        Assert.Equal(Screen.height, geo.GallaryPanel.GetChild(0).GetComponent<RawImage>().texture.height);

        var panel = new GameObject(GalleryPanelName());
        // The delete handler reads the selected button's name: the file name plus the delete
        // suffix picks the file to remove.
        MenuScene.Select(new GameObject(Path.GetFileName(shot) + DeleteButtonSuffix()));
        geo.actionToButton();
        // After deletion the gallery is rebuilt under the panel found by name, with one image
        // left. The frame lets the old children go.
        EngineLoop.Frame();
        Assert.Equal(new[] { "second" + PngExtension() }, Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.Equal(1, panel.transform.childCount);
        Assert.Equal(Screen.width, panel.transform.GetChild(0).GetComponent<RawImage>().texture.width);
    }
}

public class GeometryMenuControllerTests : Scene
{
    static GameObject Token(string name, Vector3 at)
    {
        var token = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        token.name = name;
        token.transform.position = at;
        return token;
    }

    [Fact]
    public void SavedModelsAreListedLoadedBackWholeAndDeletedByTheirButtons()
    {
        // The save name is read from a `Text` on the `SaveInputField` object, which `Wired` leaves
        // without one.
        var geo = MenuScene.Wired<GeometryMenuController>(g => g.SaveInputField.AddComponent<Text>());
        geo.InputScaleValue.text = "1.5";
        var pilon = Token(PilonTokenName() + "1", new Vector3(1, 0, 2));
        // The pylon token carries its data as three `Text` children, which must come back in the
        // same order on load.
        foreach (var (name, value) in new[] { (PilonDataName(), "400"), (PilonMetalPlateName(), "20"), (PilonPlateThicknessName(), "12") })
        {
            var child = new GameObject(name);
            child.AddComponent<Text>().text = value;
            child.transform.SetParent(pilon.transform);
        }
        var wall = Token(WallTokenName() + "1", new Vector3(5, 0, 5));
        var line = new GameObject(AnchorLineName() + "1").AddComponent<LineRenderer>();
        line.SetPosition(1, new Vector3(3, 0, 0));
        foreach (var name in new[] { "tower", "arch", "bridge" })
        {
            geo.SaveInputField.GetComponent<Text>().text = name;
            geo.SaveModelToCurrentFolder();
        }
        // Saves go to `persistentDataPath` plus the save folder, as name plus extension.
        string file = Application.persistentDataPath + SaveFolderPath() + "bridge" + SaveFileExtension();
        byte[] saved = File.ReadAllBytes(file);
        wall.transform.position = Vector3.zero;
        // Saving again under an existing name, after the wall has moved, leaves that file's bytes
        // unchanged.
        geo.SaveModelToCurrentFolder();
        Assert.Equal(saved, File.ReadAllBytes(file));

        // The originals are destroyed and the frame below completes that, so every
        // `GameObject.Find` afterwards can only hit loaded objects. The scale field is emptied so
        // the loaded value can be seen.
        Object.Destroy(pilon); Object.Destroy(wall); Object.Destroy(line.gameObject);
        geo.InputScaleValue.text = "";
        var panel = new GameObject(LoadPanelName());
        var model = new GameObject(ModelNameTextName()).AddComponent<Text>();
        new GameObject(PilonGeneratorPanelName());
        var scale = new GameObject(ScaleInputName()).AddComponent<InputField>();
        EngineLoop.Frame();
        geo.LoadSavedFilesIntoPanel();
        // Each listed item has a delete button as child 0, a load button as child 1 and a
        // file-name text as child 2.
        var item = panel.transform.Cast<Transform>().Single(i => i.GetChild(2).GetComponent<Text>().text == "bridge" + SaveFileExtension());
        MenuScene.Select(item.GetChild(1).gameObject);
        // `LoadStats` rebuilds the tokens from the selected item's file. `NameOfModel` then writes
        // the model name, without extension, to the panel text and the report field.
        geo.LoadStats();
        geo.NameOfModel();

        var loaded = GameObject.Find(PilonTokenName());
        Assert.True(loaded.transform.position == new Vector3(1, 0, 2));
        Assert.Equal(new[] { "400", "20", "12" }, loaded.transform.Cast<Transform>().Select(c => c.GetComponent<Text>().text));
        Assert.True(GameObject.Find(WallTokenName()).transform.position == new Vector3(5, 0, 5));
        Assert.True(GameObject.Find(AnchorLineName()).GetComponent<LineRenderer>().GetPosition(1) == new Vector3(3, 0, 0));
        Assert.Equal("1.5", scale.text);
        Assert.Equal("bridge", model.text);
        Assert.Equal("bridge", geo.ReportName.text);

        MenuScene.Select(item.GetChild(0).gameObject);
        // Deleting through child 0 removes the file and rebuilds the list from the files that
        // remain.
        geo.UpdateLoadModel();
        EngineLoop.Frame();
        Assert.False(File.Exists(file));
        // Each rebuilt item is named and labelled after its own file.
        var items = panel.transform.Cast<Transform>().OrderBy(i => i.GetChild(0).name).ToList();
        Assert.Equal(new[] { "arch", "tower" }.Select(n => n + SaveFileExtension() + 1), items.Select(i => i.GetChild(0).name));
        Assert.Equal(new[] { "arch", "tower" }.Select(n => n + SaveFileExtension()), items.Select(i => i.GetChild(2).GetComponent<Text>().text));
    }

    [Fact]
    public void PanelsSwitchSlideAndTurn()
    {
        var geo = MenuScene.Wired<GeometryMenuController>();
        geo.ShowWallPanel();
        Assert.False(geo.MainGeometryPanel.activeSelf);
        Assert.True(geo.WallPanel.activeSelf);
        geo.CloseWallPanel();
        Assert.True(geo.MainGeometryPanel.activeSelf);
        Assert.False(geo.WallPanel.activeSelf);

        geo.SlideMainGeometryOpen();
        // Sliding open moves the panel to x = 100 and hides the open button; closing returns it to
        // the origin.
        Assert.True(geo.MainGeometryPanel.transform.position == new Vector3(100, 0, 0));
        Assert.False(geo.MainOpen.activeSelf);
        geo.SlideMainGeometryClose();
        Assert.True(geo.MainGeometryPanel.transform.position == Vector3.zero);

        geo.HideMenusAndRotateScale();
        Assert.True(geo.Scale.transform.forward == Vector3.right);
    }

    [Fact]
    public void RescaleMultipliesThePlanInXAndZ()
    {
        var geo = MenuScene.Wired<GeometryMenuController>();
        var plan = new GameObject(RescaleTargetName());
        plan.transform.localScale = new Vector3(3, 5, 4);
        geo.RescalePic.text = "2";
        geo.ApplyRescaleUnit();
        // Rescale multiplies x and z by the entered 2 (3 → 6, 4 → 8) and sets y to 1 instead of
        // scaling 5.
        Assert.True(plan.transform.localScale == new Vector3(6, 1, 8));
    }
}

public class RebarCageAndMergeTests : Scene
{
    static RebarCageBuilder Cage(string beamName)
    {
        // A 0.4 × 0.5 × 6 m beam centred at y = 0.25, so it spans y 0 to 0.5. The cage is expected
        // to find it by its name.
        var beam = new GameObject("Beam1");
        beam.AddComponent<BoxCollider>();
        beam.transform.position = new Vector3(0, 0.25f, 3);
        beam.transform.localScale = new Vector3(0.4f, 0.5f, 6);
        beam.layer = LayerMask.NameToLayer("Beam");
        return MenuScene.Wired<RebarCageBuilder>(c =>
        {
            // The bounding box copies the beam, giving the cage its extent. The name text tells
            // which beam to parent under.
            c.BoundBox.transform.position = beam.transform.position;
            c.BoundBox.transform.localScale = beam.transform.localScale;
            c.name.AddComponent<TextMeshProUGUI>().text = beamName;
            c.TopHeight.text = "30"; c.BottomHeight.text = "30"; c.Hbok.text = "25";
            // Each bar dropdown gets a single option, so its default selection yields that
            // diameter or spacing.
            foreach (var (d, v) in new[] { (c.ArmVerhDX, "12"), (c.ArmVerhShagX, "200"), (c.ArmVerhDY, "8"), (c.ArmVerhShagY, "200"),
                (c.BottomBarDiameterX, "16"), (c.ArmNizShagX, "200"), (c.BottomBarDiameterY, "8"), (c.ArmNizShagY, "200") })
                d.AddOptions(new List<string> { v });
            c.ArmToggle1.isOn = true;
        });
    }

    /// <summary>
    /// The name the cage builder is expected to give this cage.
    /// </summary>
    const string CageName = "0.016 Сетка Wire_11.9m";

    [Fact]
    public void StandardCageIsOneRedMeshInsideTheCoversUnderTheBeam()
    {
        Cage("Beam1").BuildStandardCage();
        EngineLoop.Frame();
        var cage = GameObject.Find(CageName);
        // The cage is parented under the beam named in its text and put on layer 14 with a
        // collider.
        Assert.Equal("Beam1", cage.transform.parent.name);
        Assert.Equal(14, cage.layer);
        Assert.NotNull(cage.GetComponent<BoxCollider>());
        var mesh = cage.GetComponent<MeshFilter>().sharedMesh;
        // Two top and two bottom bars along the beam, 30 bars across on each face.
        Assert.Equal(64 * 24, mesh.vertexCount);
        // 32-bit indices are used even though 1536 vertices would fit 16-bit ones.
        Assert.Equal(IndexFormat.UInt32, mesh.indexFormat);
        Assert.True(mesh.colors.All(col => col.Equals(Color.red)));
        // The 30 mm covers put the cage between 0 + 0.03 and 0.5 − 0.03 m.
        Assert.Equal(0.03f, mesh.bounds.min.y, 3);
        Assert.Equal(0.47f, mesh.bounds.max.y, 3);
        // The temporary bar objects the mesh was built from are gone after the frame.
        Assert.DoesNotContain(EngineLoop.Objects, o => o.name == "Proceduralemf");
    }

    [Fact]
    public void CageOfAnUnknownBeamStaysAtTheRootAndItsBarsGo()
    {
        Cage("NoSuchBeam").BuildStandardCage();
        EngineLoop.Frame();
        Assert.Null(GameObject.Find(CageName).transform.parent);
        Assert.DoesNotContain(EngineLoop.Objects, o => o.name == "Proceduralemf");
    }

    static GameObject Bar(float x, float y, float z)
    {
        // A unit cube scaled so that its long axis is the bar length and the other two its
        // diameter.
        var bar = GameObject.CreatePrimitive(PrimitiveType.Cube);
        bar.transform.localScale = new Vector3(x, y, z);
        return bar;
    }

    [Theory]
    [InlineData("MergeRebarsLayoutOne", "thepart_")]
    [InlineData("MergeRebarsLayoutTwo", "elbow_")]
    [InlineData("MergeRebarsLayoutThree", "ubend_")]
    [InlineData("MergeRebarsLayoutFour", "Ibent_")]
    public void MergeMakesOneNamedPartPerListUnderTheParent(string method, string prefix)
    {
        var merger = MenuScene.Wired<RebarMerger>();
        var frame = new GameObject("Frame");
        var parts = new List<GameObject> { Bar(2, 0.012f, 0.012f), Bar(3, 0.012f, 0.012f), Bar(0.016f, 0.016f, 4), new GameObject("no mesh") };
        // Each layout method is public and takes the parts, an offset and the parent; reflection
        // picks it by the theory's name.
        var merged = (GameObject)typeof(RebarMerger).GetMethod(method).Invoke(merger, new object[] { parts, Vector3.zero, frame });
        EngineLoop.Frame();
        // The name groups the total length per diameter: the two 0.012 bars give 2 + 3 = 5 m, and
        // the 0.016 bar gives 4 m.
        Assert.Equal(prefix + "0.012Rx5m_0.016Rx4m_", merged.name);
        Assert.Same(frame.transform, merged.transform.parent);
        Assert.NotNull(merged.GetComponent<BoxCollider>());
        // 3 meshed bars of 24 vertices each; the object without a mesh adds none.
        Assert.Equal(72, merged.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // The part without a mesh gets no dispatches; each bar one for its vertices, one for its indices.
        Assert.Equal(6, merger.mergeShader.dispatchCount);
        // All inputs are destroyed, including the part that had no mesh.
        Assert.All(parts, p => Assert.True(p == null));
    }
}
