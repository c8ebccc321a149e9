/*
 * Reads NVIDIA GPU memory through a native library call and shows used and total MB, a percentage
 * and the driver version in a text field. It refreshes that text on a timer and raises an
 * info-panel alert when usage passes 90%. Start loads an integer from a binary file in the
 * persistent data folder, which picks the alert message, then wires the graph toggle and does a
 * first read. Update drives the text refresh, while a coroutine that runs only while the toggle is
 * on samples the same call and pushes fractions into the graph. Both paths go through
 * TryReadStats, which reuses one StringBuilder for the driver string.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SharedState
{
    /// <summary>
    /// Static, so one value is shared by every user of the class for the app's lifetime; it starts
    /// at 1.
    /// </summary>
    public static int Mode = 1;
}

public class VramMonitor : MonoBehaviour
{
    #region Serialized Fields / Inspector Fields

    public TextMeshProUGUI VRAM;       // Terminal text (GPU usage %)
    public GameObject InfoPanel;
    public Toggle gpuGraphToggle;      // toggle for graph

    public GameObject graphRoot;       // Panel/Container that holds graph UI (hidden when toggle off)
    public VramUsageGraph graph;       // VramUsageGraph component reference

    public float textUpdateInterval = 2.0f; // Terminal text update (Hz = 1 / interval)
    /// <summary>
    /// GraphSampler clamps this to at least 0.1 s, so a value of 0.05 still samples at 10 Hz.
    /// </summary>
    public float graphSampleInterval = 0.25f; // Graph sample (4 Hz)

    #endregion

    #region Private Fields

    // Prometheus version key: 0 => "WebGL", 1 => "Desktop"
    private int _metric;

    // NVIDIA device index. Most systems use 0.
    public uint deviceIndex = 0;

    // StringBuilder buffer; must match your native buffer size.
    private readonly StringBuilder _driverVerSb = new StringBuilder(64);

    // Timing
    private float updateTimerText = 0f;

    // Alert timestamp
    private float lastAlertTime = -9999f;

    // Graph coroutine handle
    private Coroutine graphCo;

    #endregion

    #region Properties (Public)

    /// <summary>
    /// GPU usage percent (0..100). Returns -1 if unavailable.
    /// </summary>
    public double UsagePercent
    {
        get
        {
            // TotalMb stays 0 until RefreshUsageWarning has a successful read, so -1 means no data
            // yet; 6144 of 8192 MB gives 75.
            if (TotalMb <= 0) return -1.0;
            return (double)UsedMb / TotalMb * 100.0;
        }
    }

    /// <summary>
    /// Used VRAM in MB.
    /// </summary>
    public ulong UsedMb { get; private set; }

    /// <summary>
    /// Total VRAM in MB.
    /// </summary>
    public ulong TotalMb { get; private set; }

    /// <summary>
    /// NVIDIA driver version string (e.g., "535.183.01" or "536.99").
    /// </summary>
    public string DriverVersion { get; private set; } = "N/A";

    #endregion

    #region Unity Lifecycle

    private void Start()
    {
        // Loaded first so _metric is set before the RefreshUsageWarning call below can start an
        // alert.
        LoadVersionMetric();

        if (gpuGraphToggle != null)
            gpuGraphToggle.onValueChanged.AddListener(OnToggleChanged);

        // With no toggle assigned, the graph stays off and its root is hidden.
        bool on = (gpuGraphToggle != null && gpuGraphToggle.isOn);

        if (graphRoot != null)
            graphRoot.SetActive(on);

        if (on) StartGraph();
        // Refreshing once here means the text shows data without waiting for the first
        // textUpdateInterval.
        RefreshUsageWarning();
    }

        private void Update()
        {
        // Unscaled time keeps the text updating while Time.timeScale is 0.
        updateTimerText += Time.unscaledDeltaTime;

          if (updateTimerText >= textUpdateInterval)
            {
                // Resetting to zero drops any overshoot, so refreshes are at least
                // textUpdateInterval apart.
                updateTimerText = 0f;
                RefreshUsageWarning();
            }
        }

        private void OnDestroy()
        {
            // Removing the listener stops the toggle from calling back into this component after
            // it is destroyed.
            if (gpuGraphToggle != null)
                gpuGraphToggle.onValueChanged.RemoveListener(OnToggleChanged);
        }

    #endregion

    #region Graph

        private void OnToggleChanged(bool on)
        {
            if (graphRoot != null)
                graphRoot.SetActive(on);

            if (on) StartGraph();
            else StopGraph();
        }

        private void StartGraph()
        {
            // Without a graph component nothing starts, since GraphSampler calls graph.Push on
            // every tick.
            if (graph == null) return;
            graph.ResetGraph();
            // Stopping any running sampler first keeps at most one coroutine pushing into the
            // graph when the toggle turns on again.
            StopGraph();
            graphCo = StartCoroutine(GraphSampler());
        }

        private void StopGraph()
        {
            if (graphCo != null)
            {
                StopCoroutine(graphCo);
                graphCo = null;
            }
        }

        private IEnumerator GraphSampler()
        {
            // NOTE: If you want graph to show even when Time.timeScale = 0, use WaitForSecondsRealtime.
            var wait = new WaitForSecondsRealtime(Mathf.Max(0.1f, graphSampleInterval));

            while (true)
            {
                // The driver version is discarded here; only used and total feed the graph.
                if (TryReadStats(out ulong used, out ulong total, out _))
                {
                    // 0..1 for graph
                    double pct = (total > 0) ? ((double)used / (double)total * 100.0) : 0.0;
                    // For example, 3000 of 12000 MB gives 25, which is pushed as 0.25.
                    graph.Push((float)(pct / 100.0));
                }
                else
                {
                    // no data -> push 0
                    graph.Push(0f);
                }

                // One wait object is reused for every tick; the loop ends only through StopGraph
                // or when the GameObject is disabled or destroyed.
                yield return wait;
            }
        }

        #endregion

    #region NVML Read

        private bool TryReadStats(out ulong usedMB, out ulong totalMB, out string driverVersion)
        {
            // Defaults are set first because out parameters must be assigned on every path,
            // including the catch.
            usedMB = 0UL;
            totalMB = 0UL;
            driverVersion = "N/A";

            try
            {
                // Cleared on each call because the text refresh and the graph sampler share this
                // buffer.
                _driverVerSb.Clear();

                // Fills the used and total sizes and writes the driver string into the buffer
                // within its capacity; the free MB output is ignored.
                int status = QuaveZo_GetNvidiaStatsMB(
                    deviceIndex,
                    out usedMB,
                    out totalMB,
                    out _,
                    _driverVerSb,
                    _driverVerSb.Capacity
                );

                // Only status 1 counts as success; on any other value the method returns false,
                // though the sizes keep whatever the native call wrote.
                if (status == 1)
                {
                    driverVersion = _driverVerSb.ToString().Trim();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as the native library not being found, are logged and reported
                // as no data.
                Debug.LogWarning("[NVML_VRAM_MANAGER_LIB] Exception: " + ex.Message);
            }

            return false;
        }
    #endregion


    #region Update Display

    /// <summary>
    /// The buffer's capacity is passed as driverVerBytes, so the native side knows how many bytes
    /// it may write.
    /// </summary>
    [DllImport("QuaveZoGpuMem", EntryPoint = "QuaveZo_GetNvidiaStatsMB", CallingConvention = CallingConvention.Cdecl)]
    private static extern int QuaveZo_GetNvidiaStatsMB(
        uint deviceIndex,
        out ulong usedMB,
        out ulong totalMB,
        out ulong freeMB,
        StringBuilder driverVer,
        int driverVerBytes);

        public void RefreshUsageWarning()
        {
            // The properties change only on a successful read, so after a failure they keep the
            // last good values.
            if (TryReadStats(out ulong used, out ulong total, out string driver))
            {
                UsedMb = used;
                TotalMb = total;
                DriverVersion = driver;

                // Uses the same formula as UsagePercent, but gives 0 rather than -1 when total is
                // 0.
                double percent = (total > 0) ? ((double)used / total * 100.0) : 0.0;

                if (VRAM != null)
                {
                    VRAM.text = string.Format(
                        "<b><Kr>GPU Usage:</Kr></b> Used {0} MB / Total {1} MB — {2:F1}%\nDriver: {3}",
                        used, total, percent, DriverVersion);
                }

                // While usage stays above 90%, a new alert starts only once the last one has shown
                // for its 5000 s.
                if (percent > 90.0 && Time.unscaledTime - lastAlertTime >= 5000f)
                {
                    lastAlertTime = Time.unscaledTime;
                    // A new animator is created for each alert, and its ShowMessage runs as a
                    // coroutine on this component with a duration of 5000.
                    InfoPanelAnimator infoAnimator = new InfoPanelAnimator();

                    // _metric selects the message key; any value other than 0 or 1 shows no alert.
                    if (_metric == 0)
                        StartCoroutine(infoAnimator.ShowMessage(InfoPanel,
                            "DejaVuEvents/Important/GPUMemoryUsage/ElasticStructureFlow_GPU_ALERT_WEBGL", 5000f));

                    if (_metric == 1)
                        StartCoroutine(infoAnimator.ShowMessage(InfoPanel,
                            "prometheus_mode/Data/EventsBD/Important/GPUMemoryUsage/ElasticStructureFlow_GPU_ALERT_PC", 5000f));
                }
            }
            else
            {
                // Only the text changes on failure; UsedMb, TotalMb and DriverVersion keep their
                // previous values.
                if (VRAM != null)
                    VRAM.text = "GPU Usage data unavailable (NVIDIA driver/NVML not found).";
            }
        }

        #endregion

    #region ID - Version

        private void LoadVersionMetric()
        {
            try
            {
                string path = Application.persistentDataPath + "/PROM_Version_ID.dat";
                // A missing file defaults to 0, the first message variant.
                if (!File.Exists(path))
                {
                    _metric = 0;
                    return;
                }

                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    // The binder restricts reading to int[]; any other type throws, and the catch
                    // falls back to 0.
                    f.Binder = new IntArrayOnlyBinder();
                    int[] versionMetrics = (int[])f.Deserialize(stream);
                    // Only the first element is used; a null or empty array gives 0.
                    _metric = (versionMetrics != null && versionMetrics.Length > 0) ? versionMetrics[0] : 0;
                }
            }
            catch
            {
                // Any read or format failure leaves _metric at 0.
                _metric = 0;
            }
        }

        // Only an int array may be read from the version file.
        private sealed class IntArrayOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared; the assembly name is ignored.
                if (typeName == typeof(int[]).FullName)
                    return typeof(int[]);
                throw new SerializationException("Unexpected type in version file: " + typeName);
            }
        }
    #endregion


}
