/*
 * Runs the start-up components (licence checks, the static licence gate, the user-info poster,
 * graphics and memory checks, the rate panel and the profile backup) against an HTTP listener on
 * the loopback interface that refuses every request. ServerScene owns that listener and redirects
 * HOME into the scene's data path for the length of one test. Its Dispose restores HOME and resets
 * InputValidator's static cache, so each test's first IsLicensed call starts from the same state.
 * Tests drive the components frame by frame through EngineLoop and assert on UI text, files and
 * the shared Log, where the listener records each request's method, path and body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

/// <summary>Start-up tests talk to the refusing licence-server stand-in on this machine.</summary>
public abstract class ServerScene : Scene, IDisposable
{
    /// <summary>
    /// Base URL ending in a slash, so tests append only the endpoint name, e.g. Server +
    /// "validate".
    /// </summary>
    protected readonly string Server;
    readonly System.Net.HttpListener listener;
    /// <summary>
    /// Captured before the constructor overwrites HOME, so Dispose can put the user's value back.
    /// </summary>
    readonly string home = Environment.GetEnvironmentVariable("HOME");

    protected ServerScene()
    {
        // Binding to port 0 makes the OS choose an unused port; the probe is stopped before the
        // listener starts so the listener can bind that same port.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = "http://127.0.0.1:" + port + "/";
        listener = LocalServer.Start(Server);
        // Code that resolves the home directory now reads and writes inside the test data path.
        Environment.SetEnvironmentVariable("HOME", DataPath);
    }

    /// <summary>
    /// The name carries its own separator and is appended to persistentDataPath unchanged, so
    /// "/state.dat" and a backslash name both work. The file holds the serialized int array.
    /// </summary>
    protected void WriteInts(string name, params int[] values)
    {
        using (var f = new FileStream(Application.persistentDataPath + name, FileMode.Create)) new BinaryFormatter().Serialize(f, values);
    }

    /// <summary>
    /// Finds public or non-public instance fields by exact name; a misspelt name makes GetField
    /// return null and the SetValue call throw.
    /// </summary>
    protected static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// Hides the base Dispose. The listener stops and HOME is restored before the base scene is
    /// torn down.
    /// </summary>
    public new void Dispose()
    {
        listener.Stop();
        Environment.SetEnvironmentVariable("HOME", home);
        // lastResult goes back to true, nextCheckTime to 0 and requestPending to false, so the
        // next IsLicensed call answers true and sends exactly one new request.
        foreach (var f in new[] { "lastResult", "nextCheckTime", "requestPending" })
            typeof(InputValidator).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, f == "lastResult" ? (object)true : f == "nextCheckTime" ? (object)0f : false);
        base.Dispose();
    }
}

public class LicenseManagerTests : ServerScene
{
    /// <summary>
    /// Every UI reference the manager touches is assigned before it first runs, because Create
    /// applies this setup first.
    /// </summary>
    LicenseManager Manager()
    {
        return Create<LicenseManager>(m =>
        {
            m.apiUrl = Server + "validate";
            m.Langvich = Ui<Dropdown>("Langvich");
            m.Langvich.value = 1;
            m.RunBIM = Ui<Button>("RunBIM").gameObject; m.ButtonLic = Ui<Image>("ButtonLic").gameObject;
            m.StatusConnect = Ui<TextMeshProUGUI>("Status").gameObject; m.InfoDate = Ui<TextMeshProUGUI>("InfoDate").gameObject;
            m.TextButton = Ui<TextMeshProUGUI>("TextButton").gameObject; m.serialIDUI = Ui<TMP_InputField>("serial");
            m.FemnNetPro = Ui<Toggle>("Pro"); m.FemnNet = Ui<Toggle>("Std"); m.FemnNetMini = Ui<Toggle>("Mini");
            m.InfoText = Ui<TextMeshProUGUI>("InfoText"); m.InfoPanel = new GameObject("InfoPanel");
        });
    }

    [Fact]
    public void TheRefusingServerDeniesAccessAndDeletesTheStoredLicence()
    {
        // A stored state of a single 0 exists before the manager starts.
        WriteInts("/state.dat", 0);
        var m = Manager();
        // Runs frames until nothing is pending, so the POST to the listener and its refusal both
        // reach the UI before the asserts.
        EngineLoop.RunUntilIdle();

        Assert.Equal(SystemInfo.deviceUniqueIdentifier, m.serialIDUI.text);
        Assert.StartsWith("No internet connection", m.StatusConnect.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Access is denied, please contact your service administrator", m.InfoDate.GetComponent<TextMeshProUGUI>().text);
        Assert.False(m.RunBIM.GetComponent<Button>().interactable);
        // The device id shown in the serial field is the same value posted as the JSON body.
        Assert.Contains("POST /validate {\"serial\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}", Log);
    }

    [Fact]
    public void ModelTogglesAndTheVideoMemoryCheckSetTheMode()
    {
        WriteInts("/state.dat", 0);
        var m = Manager();
        var events = Create<EventSystem>();
        // Mini is turned on without firing callbacks; Pro is then switched on and selected, so
        // OnAnyToggled treats Pro as the chosen model, turns Mini off and leaves Mode at 0.
        m.FemnNetMini.SetIsOnWithoutNotify(true);
        m.FemnNetPro.isOn = true;
        events.currentSelectedGameObject = m.FemnNetPro.gameObject;
        m.OnAnyToggled();
        Assert.Equal(0, SharedState.Mode);
        Assert.False(m.FemnNetMini.isOn);

        // With the scene's graphics memory at 0, the video-memory check falls back to Mode 1 and
        // Std, locks Pro and explains why in the info panel.
        EngineLoop.Frame();
        m.CheckVideoMemory();
        Assert.Equal(1, SharedState.Mode);
        Assert.True(m.FemnNet.isOn && !m.FemnNetPro.isOn);
        Assert.False(m.FemnNetPro.interactable);
        Assert.True(m.InfoPanel.activeSelf);
        Assert.StartsWith("Insufficient GPU memory", m.InfoText.text);
    }
}

public class LicenseControllerTests : ServerScene
{
    // A licence table in the layout CheckDeviceLicense reads: start date in column 3, days in 4, device in 5.
    void WriteTable(string path, params string[][] rows)
    {
        // All rows go into one sheet named "s".
        Xlsx.Write(path, new[] { new KeyValuePair<string, string[][]>("s", rows) });
    }

    [Fact]
    public void TheDownloadFailsHereAndATableThatGrantsNothingIsRefused()
    {
        var c = Create<LicenseController>(l =>
        {
            l.Langvich = Ui<Dropdown>("Langvich"); l.Langvich.value = 1;
            l.serialID = Ui<TMP_InputField>("serial"); l.UserDomainInput = Ui<TMP_InputField>("d");
            l.UserNameInput = Ui<TMP_InputField>("u"); l.MachineNameInput = Ui<TMP_InputField>("m");
            l.StatusConnect = Ui<TextMeshProUGUI>("Status").gameObject; l.InfoDate = Ui<TextMeshProUGUI>("InfoDate").gameObject;
            l.Infotech = Ui<TextMeshProUGUI>("Infotech").gameObject; l.ButtonLic = Ui<Image>("ButtonLic").gameObject;
            l.TextButton = Ui<TextMeshProUGUI>("TextButton").gameObject;
            // The run button starts disabled, so the later false assert shows that nothing enabled
            // it.
            l.RunBIM = Ui<Button>("RunBIM").gameObject; l.RunBIM.GetComponent<Button>().interactable = false;
        });
        string table = Application.persistentDataPath + "/bim31032022.txt";
        // Two frames are enough for the download to fail: no table file is written and the status
        // shows the Russian not-connected text.
        EngineLoop.RunFrames(2);
        Assert.False(File.Exists(table));
        Assert.StartsWith("Соединение не установлено", c.StatusConnect.GetComponent<TextMeshProUGUI>().text);

        // Neither row grants access. The first runs 365 days from yesterday but names another
        // device; the second names this device, but its 30 days from 2000-01-01 ended long ago.
        WriteTable(table,
            new[] { "1", "a", "b", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "365", "another-device" },
            new[] { "2", "a", "b", "2000-01-01", "30", SystemInfo.deviceUniqueIdentifier });
        // One frame reads the hand-written table, refuses it, marks the state "New" and deletes
        // the file.
        EngineLoop.Frame();
        Assert.Equal(" NO ACTIVATION", c.InfoDate.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("New", c.Infotech.GetComponent<TextMeshProUGUI>().text);
        Assert.False(c.RunBIM.GetComponent<Button>().interactable);
        Assert.False(File.Exists(table));
    }
}

public class InputValidatorTests : ServerScene
{
    [Fact]
    public void TheGateAsksTheServerOnceAndThenKeepsItsRefusal()
    {
        InputValidator.apiUrl = Server + "validate";
        // The first call returns the cached true and starts the request; after one frame the
        // refusal is cached. Ten more frames bring no second POST, as the single matching log line
        // shows.
        Assert.True(InputValidator.IsLicensed());
        EngineLoop.Frame();
        Assert.False(InputValidator.IsLicensed());
        EngineLoop.RunFrames(10);
        Assert.False(InputValidator.IsLicensed());
        Assert.Single(Log.Split('\n'), l => l.Contains("POST /validate"));
    }

    [Fact]
    public void AFailedRequestIsARefusalEvenWhenTheUrlIsALocalFileOfAnAnswer()
    {
        // The URL is a local file whose content looks like a valid answer, yet after one frame the
        // gate still refuses.
        InputValidator.apiUrl = Path.Combine(Directory.CreateDirectory(DataPath).FullName, "answer.json");
        File.WriteAllText(InputValidator.apiUrl, "{\"status\":\"valid\",\"days\":30}");
        Assert.True(InputValidator.IsLicensed());
        EngineLoop.Frame();
        Assert.False(InputValidator.IsLicensed());
    }
}

public class UserLoggerTests : ServerScene
{
    [Fact]
    public void TheDeviceInfoIsPostedToTheEndpointAndAnEmptyEndpointOnlyWarns()
    {
        // With no endpoint set, the logger only warns; the absence of the listener's "[local
        // server]" prefix in Log shows that no request was made.
        var logger = Create<QuaveZoUserLogger>();
        logger.SendUserInfo();
        Assert.Contains("Missing endpoint", Log);
        Assert.DoesNotContain("[local server]", Log);

        // The endpoint field is written by reflection, so it may be private.
        SetField(logger, "endpoint", Server + "track.php");
        logger.SendUserInfo();
        Assert.Contains("POST /track.php {\"UserID\":\"" + SystemInfo.deviceUniqueIdentifier + "\"", Log);
        // The GPU fields come from the scene's default graphics values.
        Assert.Contains("\"GPU_Gb\":1,\"GPU_type\":\"Integrated\"", Log);
    }
}

public class GraphicsChecksTests : ServerScene
{
    GraphicsCompatibilityCheck Check()
    {
        return Create<GraphicsCompatibilityCheck>(c =>
        {
            c.InfoText = Ui<TextMeshProUGUI>("InfoText"); c.InfoPanel = new GameObject("InfoPanel"); c.InfoPanel.SetActive(false);
            c.RunButton = new GameObject("RunButton");
        });
    }

    [Fact]
    public void WeakOrUnsupportedGraphicsWarnAndRemoveTheRunButton()
    {
        // This path uses a backslash separator, unlike the other data files.
        WriteInts(@"\LaminateAcademy_Translation.dat", 1);
        // The default Null device type yields both the graphics-API warning and the device
        // notification, and the run button is destroyed; Unity's == null is true for destroyed
        // objects.
        var here = Check();
        EngineLoop.Frame();
        Assert.StartsWith("In the device used, there are problems with the graphic API", here.InfoText.text);
        Assert.Contains("Device notification!", here.InfoText.text);
        Assert.True(here.RunButton == null);

        // These global SystemInfo values are restored in finally, so later tests see the Null
        // device again.
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
        SystemInfo.graphicsMemorySize = 8192;
        try
        {
            // With a supported API, an integrated-graphics name still removes the run button; the
            // text starts with a newline because the API part is empty.
            SystemInfo.graphicsDeviceName = "Intel(R) UHD Graphics";
            var intel = Check();
            EngineLoop.Frame();
            Assert.StartsWith("\nDevice notification!", intel.InfoText.text);
            Assert.True(intel.RunButton == null);

            // A discrete-GPU name with 8192 MB passes: the panel stays hidden and the button
            // survives.
            SystemInfo.graphicsDeviceName = "NVIDIA GeForce RTX 4070";
            var nvidia = Check();
            EngineLoop.Frame();
            Assert.False(nvidia.InfoPanel.activeSelf);
            Assert.True(nvidia.RunButton != null);
        }
        finally
        {
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null; SystemInfo.graphicsMemorySize = 0; SystemInfo.graphicsDeviceName = "Null Device";
        }
    }

    [Fact]
    public void ApiButtonsRelaunchWithTheForcedApiAndQuit()
    {
        // RunHost runs a separate host process from script lines: create the switcher, run one
        // frame, press the DX12 button. Its output shows a relaunch with -force-d3d12 followed by
        // a quit.
        string output = RunHost("object Switcher GraphicsApiSwitcher", "frames 1", "press Switcher.OnClick_SwitchToDX12");
        Assert.Contains("host.exe\" args: " + Path.Combine(DataPath, "test.run") + " -force-d3d12", output);
        Assert.Contains("Application.Quit", output);

        var switcher = Create<GraphicsApiSwitcher>(s => { s.currentApiText = Ui<TextMeshProUGUI>("api"); s.infoText = Ui<TextMeshProUGUI>("info"); });
        EngineLoop.Frame();
        Assert.Equal("Текущий API: Null", switcher.currentApiText.text);
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
        // Asking for the API that is already active only refreshes the label and logs no restart.
        try { switcher.OnClick_SwitchToVulkan(); }
        finally { SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null; }
        Assert.Equal("Текущий API: Vulkan", switcher.currentApiText.text);
        Assert.DoesNotContain("Перезапуск", Log);
    }

    [Fact]
    public void MemoryMonitorsTakeTheirErrorPathWithoutTheNativeProbe()
    {
        WriteInts("/TorsaLix.dat", 1);
        Create<GpuMemoryMonitor>(g => { g.VRAM = Ui<TextMeshProUGUI>("VRAM"); g.Info = Ui<TextMeshProUGUI>("Info"); });
        var vram = Create<VramMonitor>(v =>
        {
            v.VRAM = Ui<TextMeshProUGUI>("VRAM"); v.gpuGraphToggle = Ui<Toggle>("toggle"); v.graph = Ui<VramUsageGraph>("graph");
            v.graphRoot = new GameObject("graphRoot");
        });
        // Without the native probe the monitor reports data as unavailable and keeps the graph
        // root hidden.
        EngineLoop.Frame();
        Assert.StartsWith("GPU Usage data unavailable", vram.VRAM.text);
        Assert.False(vram.graphRoot.activeSelf);

        // Once the toggle is on, the graph keeps sampling; each probe failure is logged and
        // recorded as a 0 sample.
        vram.gpuGraphToggle.isOn = true;
        EngineLoop.RunFrames(100);
        Assert.InRange(vram.graph.samples.Count, 7, 9);
        Assert.All(vram.graph.samples, s => Assert.Equal(0f, s));
        Assert.Contains("[GpuMemProbe] GPU query exception", Log);

        // Turning the toggle off stops sampling, so the count stays the same over 50 more frames.
        vram.gpuGraphToggle.isOn = false;
        int samples = vram.graph.samples.Count;
        EngineLoop.RunFrames(50);
        Assert.Equal(samples, vram.graph.samples.Count);
    }
}

public class RateAndBackupTests : ServerScene
{
    [Fact]
    public void TheRatePanelShowsOnTheSixthLaunchOnlyAndItsButtonsOpenLinks()
    {
        // Each loop pass creates a fresh controller, standing for one launch; the launch count
        // must persist between instances for the panel to appear only on the sixth.
        var shown = new List<bool>();
        for (int launch = 1; launch <= 7; launch++)
        {
            var rate = Create<RatePanelController>(r => { r.RatePanel = new GameObject("RatePanel"); r.RatePanel.SetActive(false); });
            EngineLoop.Frame();
            shown.Add(rate.RatePanel.activeSelf);
            if (launch == 6)
            {
                // Dismissing on the sixth launch hides the panel and opens the review link, which
                // shows in Log as an OpenURL line.
                rate.DismissRatePanelAndOpenReviewLink();
                Assert.False(rate.RatePanel.activeSelf);
            }
        }
        Assert.Equal(new[] { false, false, false, false, false, true, false }, shown);
        Assert.Contains("OpenURL: " + AppText.LabelStrings.cqh(), Log);
    }

    [Fact]
    public void TheBackupCopiesTheListedFoldersThatExist()
    {
        // The working directory is moved into the data path and always restored in finally.
        string cwd = Environment.CurrentDirectory;
        Directory.CreateDirectory(DataPath);
        Environment.CurrentDirectory = DataPath;
        try
        {
            // The source tree holds a listed folder BC with a nested file and an unlisted
            // NOT_LISTED folder.
            string source = @"C:\Users\" + Environment.UserName + @"\AppData\Roaming\prometheus_cad\CAD_MenuSupport\EventsDatabase";
            Directory.CreateDirectory(Path.Combine(source, "BC", "deep"));
            File.WriteAllText(Path.Combine(source, "BC", "deep", "events.txt"), "events");
            Directory.CreateDirectory(Path.Combine(source, "NOT_LISTED"));
            Create<ProfileBackup>();
            EngineLoop.Frame();

            string dest = @"C:\Users\" + Environment.UserName + @"\Prometheus_Structure_Program\Prom_Dbase_\Systems_Files\prometheus_cad\CAD_MenuSupport\EventsDatabase";
            // Listed folders are copied recursively; the unlisted one is skipped, and a listed but
            // missing BS only logs.
            Assert.Equal("events", File.ReadAllText(Path.Combine(dest, "BC", "deep", "events.txt")));
            Assert.False(Directory.Exists(Path.Combine(dest, "NOT_LISTED")));
            Assert.Contains("Source path not found for folder: BS", Log);
        }
        finally { Environment.CurrentDirectory = cwd; }
    }
}
