/*
 * These tests drive three small components through the simulated engine loop and then read back
 * scene state. The first component is an info-panel animator that shows a timed message and moves
 * its transform from keys and the mouse. The second pair are destroyers, one timed and one
 * triggered by a click. The last is a table holder whose private list fields are checked by
 * reflection. Each test builds its objects, runs frames through EngineLoop and asserts on what
 * changed.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InfoPanelAnimatorTests : Scene
{
    [Fact]
    public void ShowMessageWritesThePanelTextAndHoldsForItsDuration()
    {
        var panel = new GameObject("InfoPanel");
        var t = panel.transform;
        // Each new object is parented to the previous one, so the label added next ends up three
        // levels deep under the panel, which is where ShowMessage must write.
        foreach (var name in new[] { AppText.LabelStrings.foa(), AppText.LabelStrings.fob(), AppText.LabelStrings.nt() })
            t = new GameObject(name) { transform = { parent = t } }.transform;
        var label = new GameObject(AppText.LabelStrings.foc()).AddComponent<TextMeshProUGUI>();
        label.transform.parent = t;
        // The panel starts inactive, so the first assertion proves that ShowMessage activates it.
        panel.SetActive(false);

        var animator = Create<InfoPanelAnimator>(a => a.ModeToggle = Ui<Toggle>("Mode"));
        animator.StartCoroutine(animator.ShowMessage(panel, "saved", 1f));
        Assert.True(panel.activeSelf);
        Assert.Equal("saved", label.text);
        Assert.True(EngineLoop.Pending);
        int frames = EngineLoop.RunUntilIdle();
        // The hold is the number of frames run times Time.deltaTime, and it must land between the
        // 1 s duration and 1.05 s.
        Assert.InRange(frames * Time.deltaTime, 1f, 1.05f);
    }

    [Fact]
    public void FreeFlyMovesWithKeysAndLooksWithTheRightMouseButton()
    {
        var animator = Create<InfoPanelAnimator>(a => a.ModeToggle = Ui<Toggle>("Mode"));
        Input.Press(KeyCode.W);
        EngineLoop.RunFrames(10);
        Input.Release(KeyCode.W);
        // W is held for ten frames, so z should be 10 frames × 10 units/s × deltaTime, compared to
        // three decimals.
        Assert.Equal(10 * 10f * Time.deltaTime, animator.transform.position.z, 3);

        Input.Press(KeyCode.Mouse1);
        EngineLoop.Frame();
        Input.SetAxis(AppText.LabelStrings.sk(), 10f);
        EngineLoop.Frame();
        // The axis is set to 10 for one frame and the yaw must then read 30 degrees, so the right
        // button both turns the view and locks the cursor until it is released.
        Assert.Equal(30f, animator.transform.eulerAngles.y, 2);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Input.Release(KeyCode.Mouse1);
        EngineLoop.Frame();
        Assert.True(Cursor.visible);
    }
}

public class DestroyerTests : Scene
{
    [Fact]
    public void TimedDestroyerWaitsAtLeastATenthOfASecond()
    {
        var d = Create<TimedDestroyer>();
        // The delay is negative, but the object still lives through 4 frames and is destroyed
        // between 0.1 s and 0.15 s, which shows the 0.1 s floor.
        d.DestroyAfterMinimumDelay(-5f);
        EngineLoop.RunFrames(4);
        Assert.True(d.gameObject != null);
        EngineLoop.RunUntilIdle();
        Assert.True(d.gameObject == null);
        Assert.InRange(Time.time, 0.1f, 0.15f);
    }

    [Fact]
    public void ClickingTheObjectDestroysItsParent()
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        var parent = new GameObject("Dimension");
        var handle = Create<ClickDestroyParent>(c => c.gameObject.AddComponent<BoxCollider>());
        handle.transform.parent = parent.transform;

        // The camera sits 10 units back on −z and looks along +z, so a ray through the screen
        // centre hits the box collider at the origin.
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Input.Press(KeyCode.Mouse0);
        EngineLoop.Frame();
        Assert.True(parent == null);
        Assert.True(handle == null);
    }
}

public class StringPairTablesTests : Scene
{
    [Fact]
    public void ConstructionFillsEveryPairFromTheStringTable()
    {
        var tables = Create<StringPairTables>();
        for (int i = 1; i <= 295; i++)
        {
            // The fields lineBuffer1 to lineBuffer295 are private, so each one is read by
            // reflection and must hold exactly two strings.
            var list = (List<string>)typeof(StringPairTables).GetField("lineBuffer" + i, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tables);
            Assert.Equal(2, list.Count);
        }
        var first = (List<string>)typeof(StringPairTables).GetField("lineBuffer1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tables);
        Assert.Equal(new[] { AppText.LabelStrings.crp(), AppText.LabelStrings.crq() }, first);
    }
}
