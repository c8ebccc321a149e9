/*
 * Tests camera, first-person, pointer, tooltip, theme and frame-rate components by creating them
 * in a Scene, feeding the simulated Input and stepping EngineLoop. The asserts check transforms,
 * UI text, Time settings and log lines. Expected numbers come from the simulated frame of 0.02 s,
 * which makes frame counts map to seconds, e.g. 1500 frames is 30 s, and from the 1920 x 1080
 * screen that the pointer tests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CameraTests : Scene
{
    /// <summary>
    /// The key is down for one frame and up on the next, so components see a press and a release as
    /// separate events.
    /// </summary>
    static void Click(KeyCode key) { Input.Press(key); EngineLoop.Frame(); Input.Release(key); EngineLoop.Frame(); }

    [Fact]
    public void DoubleMiddleClickFramesTheRootObjectsOfTheChosenLayersFromAbove()
    {
        // The MainCamera tag lets Camera.main find this camera.
        var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform;
        cam.position = new Vector3(0, 5, -10);
        // Two slabs sit on layer 8 and a third, far away, on layer 0; the mask 1 << 8 leaves the
        // far one out of the bounds.
        foreach (var (x, y, z, layer) in new[] { (-10, 0, -5, 8), (10, 2, 5, 8), (100, 0, 0, 0) })
            new GameObject("Slab") { layer = layer }.transform.position = new Vector3(x, y, z);
        Create<CameraFramer>(f => f.layersToConsider = 1 << 8);
        // Two clicks 20 frames apart are too far apart to count as a double click, so the camera
        // has not moved.
        EngineLoop.RunFrames(20);
        Click(KeyCode.Mouse2);
        EngineLoop.RunFrames(20);
        Click(KeyCode.Mouse2);
        Assert.True(cam.position == new Vector3(0, 5, -10));
        // This click follows the previous one directly, so together they count as a double click
        // and the camera frames the slabs.
        Click(KeyCode.Mouse2);
        EngineLoop.RunUntilIdle();
        // Spread 20 x 10: max(20, 10 * 1.5) * 1.5 = 30 above the centre.
        Assert.True(cam.position == new Vector3(0, 30, 0));
        // Looking straight down: 90 degrees of pitch.
        Assert.Equal(0f, Quaternion.Angle(cam.rotation, Quaternion.Euler(90, 0, 0)), 3);
    }

    [Fact]
    public void StartOrbitFliesToTheSlabBoundsThenCirclesThemOnce()
    {
        // Only colliders whose name starts with the th() label count as the slab; the Wall's far
        // vertex stays out of the bounds.
        var slab = new GameObject(AppText.LabelStrings.th() + "1").AddComponent<MeshCollider>();
        slab.sharedMesh = new Mesh { vertices = new[] { new Vector3(-2, 0, -2), new Vector3(2, 2, 2) } };
        new GameObject("Wall").AddComponent<MeshCollider>().sharedMesh = new Mesh { vertices = new[] { new Vector3(50, 0, 50) } };
        var orbit = Create<CameraOrbit>();
        orbit.StartOrbit();
        // 101 frames are enough to finish the flight to the orbit start.
        EngineLoop.RunFrames(101);
        // Bounds centre (0, 1, 0), half-diagonal 3, radius 3 * 1.2 at 35 degrees of elevation.
        var center = new Vector3(0, 1, 0);
        Vector3 p = orbit.transform.position;
        Assert.Equal(3.6f, Vector3.Distance(p, center), 2);
        Assert.Equal(3.6f * Mathf.Sin(35 * Mathf.Deg2Rad), p.y - 1, 2);
        Assert.True(Vector3.Dot(orbit.transform.forward, (center - p).normalized) > 0.9999f);
        // About halfway round, the camera is behind the slab at z < -2.
        EngineLoop.RunFrames(250);
        Assert.True(orbit.transform.position.z < -2f);
        // After one full circle the orbit stops, so ten more frames leave the position unchanged.
        EngineLoop.RunFrames(260);
        p = orbit.transform.position;
        EngineLoop.RunFrames(10);
        Assert.True(p == orbit.transform.position);
    }

    [Fact]
    public void WheelZoomsTheOrthographicCameraOnlyWhileOrthoToggleIsOn()
    {
        var toggle = Ui<Toggle>("Ortho");
        toggle.isOn = true;
        var cam = Create<CameraZoomController>(z => z.OrthoToggle = toggle).GetComponent<Camera>();
        EngineLoop.Frame();
        Assert.True(cam.orthographic);
        Input.SetAxis(AppText.LabelStrings.tp(), 2f);
        EngineLoop.Frame();
        // From Unity's default orthographic size of 5, a wheel value of 2 gives 3.
        Assert.Equal(3f, cam.orthographicSize);
        Input.SetAxis(AppText.LabelStrings.tp(), 50f);
        EngineLoop.Frame();
        // A large wheel value is clamped at the minimum size of 1.
        Assert.Equal(1f, cam.orthographicSize);
        // With the toggle off the camera switches to perspective and ignores the wheel, so the
        // size stays 1.
        toggle.isOn = false;
        Input.SetAxis(AppText.LabelStrings.tp(), -5f);
        EngineLoop.Frame();
        Assert.False(cam.orthographic);
        Assert.Equal(1f, cam.orthographicSize);
    }

    [Fact]
    public void OrbitCameraCirclesItsTargetAndShowsTheFrameRate()
    {
        var target = new GameObject("Target").transform;
        target.position = new Vector3(0, 0, 5);
        var orbit = Create<OrbitCamera>(o => o.target = target);
        EngineLoop.RunFrames(50);
        // The camera stays 10 units from the target and looks straight at it.
        Assert.Equal(10f, Vector3.Distance(orbit.transform.position, target.position), 3);
        Assert.True(Vector3.Dot(orbit.transform.forward, (target.position - orbit.transform.position).normalized) > 0.9999f);
        // The smoothed frame time moves 1% a frame from 0.5 s toward 0.02 s.
        Assert.Equal(new[] { AppText.LabelStrings.clo() + "3" }, EngineLoop.GuiLabels);
    }
}

public class FirstPersonTests : Scene
{
    [Fact]
    public void PlayerWalksJumpsTurnsAndShootsABullet()
    {
        // A 100 x 1 x 100 box centred at y -0.5 puts the ground's top at y 0.
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(100, 1, 100);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        var prefab = new GameObject("Bullet", typeof(Rigidbody));
        var muzzle = new GameObject("Muzzle").transform;
        muzzle.position = new Vector3(0, 1.5f, 1);
        var player = Create<FirstPersonController>(p => { p.transform.position = Vector3.up; p.bulletPrefab = prefab; p.bulletSpawnPoint = muzzle; });
        // Parented after creation, so the muzzle turns with the player.
        muzzle.parent = player.transform;

        Input.SetAxis("Vertical", 1f);
        // Full forward input for 50 frames moves the player to z 5: 0.1 per frame, or 5 units per
        // second.
        EngineLoop.RunFrames(50);
        Input.SetAxis("Vertical", 0f);
        Assert.True(player.transform.position == new Vector3(0, 1, 5));
        // The jump lifts the player above y 2 within 20 frames; after 60 more frames the player is
        // back on the ground at y 1.
        Input.Press(KeyCode.Space);
        EngineLoop.RunFrames(20);
        Assert.True(player.transform.position.y > 2f);
        EngineLoop.RunFrames(60);
        Assert.Equal(1f, player.transform.position.y, 4);

        // A Mouse X of 45 for one frame yaws the player 90 degrees, as the bullet's velocity
        // direction below shows.
        Input.SetAxis("Mouse X", 45f);
        EngineLoop.Frame();
        Input.SetAxis("Mouse X", 0f);
        Input.Press(KeyCode.Mouse0);
        EngineLoop.Frame();
        var bullet = GameObject.Find("Bullet(Clone)").GetComponent<Rigidbody>();
        Assert.True(bullet.transform.position == muzzle.position);
        // The bullet spawns at the muzzle and moves at 50 units per second along the player's new
        // forward.
        Assert.True(bullet.linearVelocity == Quaternion.Euler(0, 90, 0) * Vector3.forward * 50f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void GSwitchesToTheFpsCameraAndBackAndSlowMotionRampsTimeScaleBack()
    {
        var player = new GameObject("Player");
        var fpsCamera = new GameObject("FPS_Camera");
        fpsCamera.transform.parent = player.transform;
        fpsCamera.SetActive(false);
        var mainCamera = new GameObject("Main Camera");
        var fpsUi = new GameObject("FPS UI");
        var toolbar = new GameObject("Toolbar");
        // The GameManager registers itself as the static instance when it is created.
        var game = Create<GameManager>(g => { g.mainCamera = mainCamera; g.player = player; g.FPS_UI = fpsUi; g.uiElementsToHide = new List<GameObject> { toolbar }; });
        Assert.Same(game, GameManager.instance);
        EngineLoop.Frame();
        // The first G press enters FPS mode and the second leaves it; each press swaps cameras,
        // UI, toolbar visibility and cursor lock.
        foreach (bool fps in new[] { true, false })
        {
            Input.Press(KeyCode.G);
            EngineLoop.Frame();
            Input.Release(KeyCode.G);
            Assert.Equal(fps, fpsCamera.activeSelf);
            Assert.Equal(fps, fpsUi.activeSelf);
            Assert.Equal(!fps, mainCamera.activeSelf);
            Assert.Equal(!fps, toolbar.activeSelf);
            Assert.Equal(fps ? CursorLockMode.Locked : CursorLockMode.None, Cursor.lockState);
        }

        game.PlaySlowMotion();
        EngineLoop.RunFrames(50);
        // 50 frames into the first slow motion, the time scale has climbed back to between 0.5 and
        // 0.6.
        Assert.InRange(Time.timeScale, 0.5f, 0.6f);
        // A second call restarts the effect at about 0.1, and fixedDeltaTime follows as 0.02 times
        // the time scale.
        game.PlaySlowMotion();
        Assert.InRange(Time.timeScale, 0.1f, 0.12f);
        Assert.Equal(0.02f * Time.timeScale, Time.fixedDeltaTime, 6);
        // The ramp back to 1 takes about 100 frames, after which both values are restored.
        Assert.InRange(EngineLoop.RunUntilIdle(), 99, 101);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime);
    }
}

public class PointerTests : Scene
{
    // Looking along +z from z = -10: screen (960, 810) is world (0, 2.5); screen x 744 is world x -2.
    static void FrontCamera() { new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }; Camera.main.orthographic = true; Camera.main.transform.position = new Vector3(0, 0, -10); }

    // A 10 x 4 quad at depth z, textured with one row of pixels.
    static MeshRenderer Map(string name, float z, params Color[] pixels)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-5, -2, z), new Vector3(-5, 3, z), new Vector3(5, 3, z), new Vector3(5, -2, z) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 },
            uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) },
        };
        go.AddComponent<MeshCollider>();
        // The texture is one pixel wide per colour, so the u coordinate of the hit picks the pixel
        // index.
        var texture = new Texture2D(pixels.Length, 1);
        for (int i = 0; i < pixels.Length; i++) texture.SetPixel(i, 0, pixels[i]);
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.material = new Material((Shader)null) { mainTexture = texture };
        return renderer;
    }

    [Fact]
    public void CursorReadoutShowsThePointUnderTheCursorAndCursorFollowerReachesUser32()
    {
        FrontCamera();
        Map("Plate", 0, Color.red);
        Input.mousePosition = new Vector3(960, 810);
        var text = Ui<TextMeshProUGUI>("Position");
        Create<CursorPositionDisplay>(c => c.cursorPositionText = text);
        EngineLoop.Frame();
        Assert.Equal(string.Format(AppText.LabelStrings.tx(), 0f, 0f, 2.5f), text.text);
        // Screen y 1079 is about world y 5, above the quad's top edge at 3; with no hit the
        // readout keeps its last value.
        Input.mousePosition = new Vector3(960, 1079);
        EngineLoop.Frame();
        Assert.Equal(string.Format(AppText.LabelStrings.tx(), 0f, 0f, 2.5f), text.text);

        var follower = Create<CursorFollower>(f => f.somethingToTest = new GameObject("Target"));
        // The follower calls into user32, so on other platforms the call fails to load that type.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) Assert.ThrowsAny<TypeLoadException>(() => follower.CenterCursorOnTarget());
    }

    [Fact]
    public void TouchesOnTheMaskedLayersLogTheHitOnce()
    {
        FrontCamera();
        var plate = Map("Plate", 0, Color.red);
        // Mask 1 selects only layer 0, where the plate starts.
        Create<TouchRaycaster>(t => { t.rayLength = 100; t.layerMask = 1; });
        Input.BeginTouch(new Vector2(960, 810));
        EngineLoop.RunFrames(2);
        // One touch held over two frames is logged once, as two lines: the first all zeros, the
        // second the hit point (0, 2.5, 0).
        Assert.Equal("(0.00, 0.00, 0.00)\n(0.00, 2.50, 0.00)\n", Log.Replace("\r", ""));
        // On layer 3 the plate is outside the mask, so a new touch adds no lines.
        plate.gameObject.layer = 3;
        Input.BeginTouch(new Vector2(960, 810));
        EngineLoop.Frame();
        Assert.Equal(2, Log.Split('\n').Length - 1);
    }

    [Fact]
    public void MapReadoutTurnsTheHoveredColourIntoTheNamedRangeSkippingTransparentPixels()
    {
        FrontCamera();
        Color clear = new Color(1, 0, 0, 0.5f), blue4 = new Color(0f, 0.88f, 1f);
        Map("0;95", 0, Color.blue, blue4, Color.green, Color.yellow, Color.red);
        // The glass quad lies nearer the camera with half-transparent pixels, which the inspector
        // skips to reach the map behind.
        var glass = Map("0;19", -1, clear, clear, clear, clear, clear);
        var info = Ui<TextMeshProUGUI>("Info");
        var panel = new GameObject("Panel");
        Create<TextureColorInspector>(i => { i.mainCamera = Camera.main; i.layerMask = 1; i.infoPanel = panel; i.infoText = info; i.infoTextTransform = Ui<RectTransform>("InfoRect"); });
        // World x -2 on a quad from -5 to 5 is u 0.3, which falls on pixel 1 of 5, the blue4
        // colour; within the map's range it reads as 20.
        Input.mousePosition = new Vector3(744, 540);
        EngineLoop.Frame();
        Assert.Equal($"값: {20f:F15}", info.text);
        ((Texture2D)glass.material.mainTexture).SetPixel(1, 0, Color.red);
        // Even with an opaque pixel and a renamed glass quad, the readout stays at 20.
        glass.name = "0;1;9";
        EngineLoop.Frame();
        Assert.Equal($"값: {20f:F15}", info.text);
        // With the panel inactive, the text falls back to the plain label.
        panel.SetActive(false);
        EngineLoop.Frame();
        Assert.Equal("정보", info.text);
    }

    [Fact]
    public void TooltipOpensAfterItsDelayInsideTheScreenAndClosesOnExit()
    {
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var tip = new GameObject("Tooltip");
        var rect = tip.AddComponent<RectTransform>();
        rect.parent = canvas.transform;
        var label = Ui<TextMeshProUGUI>("Label");
        label.gameObject.AddComponent<RectTransform>();
        label.transform.parent = tip.transform;
        Create<TooltipHandler>(h =>
        {
            // A 160 x 40 handler placed near the right edge of a 1920-wide screen.
            h.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(160, 40);
            h.transform.position = new Vector3(1850, 100, 0);
            h.tooltip = tip;
            h.tooltipText = "hint";
        });
        Input.mousePosition = new Vector3(1850, 100);
        // 45 frames (0.9 s) are not enough for the delay; by 90 frames (1.8 s) the tooltip is
        // open.
        EngineLoop.RunFrames(45);
        Assert.False(tip.activeSelf);
        EngineLoop.RunFrames(45);
        Assert.True(tip.activeSelf);
        Assert.Equal("hint", label.text);
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // The tooltip is pushed left so that its right edge sits exactly on the screen edge.
        Assert.Equal(1920f, corners[2].x, 3);
        Assert.True(rect.localScale == Vector3.one);
        // Moving the pointer off the handler closes the tooltip on the next frame.
        Input.mousePosition = new Vector3(600, 600);
        EngineLoop.Frame();
        Assert.False(tip.activeSelf);
    }

    [Fact]
    public void ThemeChoiceSwitchesTheIconsBetweenLightAndDarkSprites()
    {
        var icon = Ui<Image>("Save");
        Sprite light = new Sprite(), dark = new Sprite();
        var dropdown = Ui<TMP_Dropdown>("Theme");
        dropdown.AddOptions(new List<string> { "System", "Light", "Dark" });
        dropdown.value = 2;
        Create<UIThemeSwitcher>(s =>
        {
            s.themeDropdown = dropdown;
            // The icons array is private and set by reflection; its second entry is empty and
            // needs no image.
            typeof(UIThemeSwitcher).GetField("icons", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(s, new[] { new ThemedIcon { targetImage = icon, lightIcon = light, darkIcon = dark }, new ThemedIcon() });
        });
        EngineLoop.Frame();
        Assert.Same(dark, icon.sprite);
        // Changing the dropdown swaps the sprites at once, without a frame.
        dropdown.value = 1;
        Assert.Same(light, icon.sprite);
        // The System option resolves to the light sprites in this environment.
        dropdown.value = 0;
        Assert.Same(light, icon.sprite);
    }
}

public class FrameRateTests : Scene
{
    [Fact]
    public void IdleDropsTheTargetFrameRateToTheMinimumAndInputRestoresTheMaximum()
    {
        var limiter = Create<FrameRateLimiter>(l =>
        {
            l.MaxFPS = Ui<TMP_InputField>("Max"); l.MaxFPS.text = "120";
            // The padded minimum is still read as 15.
            l.MinFPS = Ui<TMP_InputField>("Min"); l.MinFPS.text = " 15 ";
        });
        // Any input sets the maximum rate and turns vSync off so that targetFrameRate applies.
        Input.Press(KeyCode.A);
        EngineLoop.Frame();
        Input.Release(KeyCode.A);
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // 1480 frames is 29.6 s idle, still at the maximum; 40 more frames reach 30.4 s and the
        // limiter drops to the minimum.
        EngineLoop.RunFrames(1480);
        Assert.Equal(120, Application.targetFrameRate);
        EngineLoop.RunFrames(40);
        Assert.Equal(15, Application.targetFrameRate);
        // The new maximum is read again, so the click restores 90 rather than 120.
        limiter.MaxFPS.text = "90";
        EngineLoop.Frame();
        Input.Press(KeyCode.Mouse0);
        EngineLoop.Frame();
        Assert.Equal(90, Application.targetFrameRate);
    }

    [Fact]
    public void SlowdownRampsTimeScaleAfterItsDelayAndShowsTheFrameRate()
    {
        // Creating the counter resets the time scale to 1.
        Time.timeScale = 0.5f;
        Create<SlowdownFpsCounter>();
        Assert.Equal(1f, Time.timeScale);
        // The slowdown waits 2 s (100 frames); 75 frames later it is partway down toward 0.3.
        EngineLoop.RunFrames(100);
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.RunFrames(75);
        Assert.InRange(Time.timeScale, 0.63f, 0.67f);
        Assert.Equal(0.02f * Time.timeScale, Time.fixedDeltaTime, 6);
        // After 100 more frames the ramp has settled at 0.3, and the single label shows about 50
        // FPS from the 0.02 s frame.
        EngineLoop.RunFrames(100);
        Assert.Equal(0.3f, Time.timeScale);
        Assert.Contains(EngineLoop.GuiLabels.Single(), new[] { "FPS: 49", "FPS: 50" });
    }

    [Fact]
    public void MainMenuBlocksBeyondTheLineGetMat1AndSlideBack()
    {
        var parent = new GameObject("Blocks");
        // Blocks at z 8 and 7.5 lie beyond the menu's line; the one at 6 does not.
        var blocks = new[] { 8f, 7.5f, 6f }.Select(z =>
        {
            var b = new GameObject("Block").AddComponent<MeshRenderer>();
            b.transform.position = new Vector3(0, 0, z);
            b.transform.parent = parent.transform;
            return b;
        }).ToArray();
        var mat = new Material((Shader)null);
        Create<NewMainMenu>(m => { m.ParentObj = parent; m.mat1 = mat; });
        // After 300 frames the two far blocks have the new material and have slid back to between
        // 6.4 and 6.9; the near block is unchanged.
        EngineLoop.RunFrames(300);
        foreach (var b in blocks.Take(2))
        {
            Assert.Same(mat, b.material);
            Assert.InRange(b.transform.position.z, 6.4f, 6.9f);
        }
        Assert.Equal(6f, blocks[2].transform.position.z);
    }
}
