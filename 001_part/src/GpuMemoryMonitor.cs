/*
 * Polls a native plugin every few seconds for NVIDIA VRAM usage and driver version, writes the
 * figures to the VRAM text, and switches among the Green, Yelow and Red objects while adding
 * advisory lines to the Info text. Start reads an int from TorsaLix.dat in the persistent data
 * path into load, which picks between two wordings of each message, so Start must have run before
 * the first readout counts on it. Update only handles timing. UpdateVramReadout makes the native
 * call, does the parsing and all UI changes, and keeps the last good values in the public
 * properties.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using TMPro;
using UnityEngine;

public class GpuMemoryMonitor : MonoBehaviour
{
    /// <summary>
    /// The caller treats a return of 1 as success and anything else as failure; the driver string
    /// is written into the passed builder, with its capacity given as the buffer size (64 here).
    /// </summary>
    [DllImport("QuaveZoGpuMem", CallingConvention = CallingConvention.Cdecl)]
    private static extern int QuaveZo_GetNvidiaStatsMB(
        uint deviceIndex,
        out ulong usedMB,
        out ulong totalMB,
        out ulong freeMB,
        System.Text.StringBuilder driverVer,
        int driverVerBytes
    );

    /// <summary>
    /// Set by Start from the data file. Values 0 and 1 select between two wordings of each message,
    /// and any other value leaves Info empty after every readout.
    /// </summary>
    private int load;

    public TMPro.TextMeshProUGUI VRAM;
    public TMPro.TextMeshProUGUI Info;

    public GameObject Green;
    public GameObject Yelow;
    public GameObject Red;

    public ulong TotalMB
    {
        get;
        private set;
    }

    public ulong UsedMB
    {
        get;
        private set;
    }

    public string DriverVersion
    {
        get;
        private set;
    } = "N/A";

    // 0 = first NVIDIA adapter found by the plugin, 1 = second, etc.
    public uint deviceIndex = 0;

    /// <summary>
    /// Percent of VRAM in use from the last successful readout, where -1 means no nonzero total has
    /// been read yet; for example, 2048 of 8192 MB gives 25.0.
    /// </summary>
    public double UsagePercent => TotalMB == 0 ? -1 : (double)UsedMB / TotalMB * 100.0;

    // UI refresh control
    public float updateInterval = 2.0f; // seconds
    private float _timer;

    /// <summary>
    /// The first readout happens only after updateInterval seconds have built up, not on the first
    /// frame; the timer resets to zero rather than subtracting the interval, so leftover time is
    /// dropped.
    /// </summary>
    void Update()
    {
        _timer += Time.unscaledDeltaTime; // unscaled so UI keeps updating even if timeScale = 0
        if (_timer < updateInterval) return;
        _timer = 0f;

        UpdateVramReadout();
    }

    /// <summary>
    /// The checks below are separate ifs, not else-if, so a later branch overwrites the indicator
    /// set by an earlier one and either appends to Info or, in the final green branch, replaces it.
    /// </summary>
    void UpdateVramReadout()
    {
        try
        {
            var sb = new System.Text.StringBuilder(64);
            ulong used, total, free;

            int ok = QuaveZo_GetNvidiaStatsMB(deviceIndex, out used, out total, out free, sb, sb.Capacity);
            if (ok == 1)
            {
                UsedMB = used;
                TotalMB = total;
                DriverVersion = sb.ToString().Trim();

                // The percent falls back to 0 when total is 0, which lands in the under-20%
                // branch; 4096 of 8192 MB gives 50.0, which counts as the 20–50 band, not above
                // 50.
                double pct = total > 0 ? (double)used / total * 100.0 : 0.0;
                VRAM.text = $"<b>NVIDIA:</b> {DriverVersion}\n" + $"VRAM: <b>{used} MB</b> / {total} MB ({pct:0.0}%)";

                // The trimmed driver string must parse as an invariant-culture number. If it does
                // not, float.Parse throws and the catch logs it: the VRAM text set above stays,
                // while the indicators and Info keep their previous state.
                float driverThreshold = float.Parse(DriverVersion.Trim(), System.Globalization.CultureInfo.InvariantCulture);

                // Cleared here so the appends below start fresh on each readout.
                Info.text = string.Empty;

                // A driver value exactly equal to 591.44 matches neither this check nor the green
                // check at the end.
                if (driverThreshold < 591.44f)
                {
                    Green.SetActive(false);
                    Yelow.SetActive(true);
                    Red.SetActive(false);
                    if (load == 0)
                    {
                        Info.text = "\r\nNvidia driver version does not comply with TorsaLix requirements.";
                    }
                    if (load == 1)
                    {
                        Info.text = "\r\nBouwtekeningen driver version does not comply with TorsaLix requirements.";
                    }
                }
                if (pct < 20.0)
                {
                    Green.SetActive(false);
                    Yelow.SetActive(true);
                    Red.SetActive(false);
                    if (load == 0)
                    {
                        Info.text = Info.text + "\r\nThe required VRAM for your GPU did not reach the 20% capacity.";
                    }
                    if (load == 1)
                    {
                        Info.text = Info.text + "\r\nThe required VRAM for your GPU did not reach the 20% capacity.";
                    }
                }
                // Exactly 20.0 and exactly 50.0 both fall in this band.
                if (pct <= 50 && pct >= 20.0)
                {
                    Green.SetActive(false);
                    Yelow.SetActive(true);
                    Red.SetActive(false);
                    if (load == 0)
                    {
                        Info.text = Info.text + "\r\nThe collected VRAM for your GPU is adequate but it requires monitoring.";
                    }
                    if (load == 1)
                    {
                        Info.text = Info.text + "\r\nThe required VRAM for your GPU is adequate but it requires monitoring.";
                    }
                }
                // Only this band turns Red on; with a low driver and usage over 50%, the result is
                // Red with both the driver and VRAM lines.
                if (pct > 50)
                {
                    Green.SetActive(false);
                    Yelow.SetActive(false);
                    Red.SetActive(true);
                    if (load == 0)
                    {
                        Info.text = Info.text + "\r\nThe collected VRAM for your GPU will cause crashes if you don't unload the application.";
                    }
                    if (load == 1)
                    {
                        Info.text = Info.text + "\r\nThe required VRAM for your GPU will cause crashes if you don't unload the application.";
                    }
                }
                // Runs last and assigns rather than appends, so the low-VRAM line added above is
                // replaced and the green state shows only this text.
                if (pct < 20.0 && driverThreshold > 591.44f)
                {
                    Green.SetActive(true);
                    Yelow.SetActive(false);
                    Red.SetActive(false);
                    if (load == 0)
                    {
                        Info.text = "Premium SuperFast Course member";
                    }
                    if (load == 1)
                    {
                        Info.text = "Premium SuperFast Course member";
                    }
                }
            }
            else
            {
                Debug.LogWarning("[GpuMemProbe] QuaveZo_GetNvidiaStatsMB returned 0 (not supported / not NVIDIA index / query failed).");
            }

        }
        catch (Exception e)
        {
            // Catches failures from the native call, such as a missing plugin library, and from
            // parsing; polling carries on at the next interval.
            Debug.LogWarning("[GpuMemProbe] GPU query exception: " + e.Message);
        }


    }

    /// <summary>
    /// TorsaLix.dat must already exist because FileMode.Open does not create it. Start has no
    /// catch, so a missing file, bad contents or an empty array throws here and load stays 0.
    /// </summary>
    void Start()
    {
        int[] playerscore = new int[1];
        System.IO.FileStream file = new System.IO.FileStream(Application.persistentDataPath + "/TorsaLix.dat", System.IO.FileMode.Open);
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        // The binder allows only int[] by full type name; any other type in the stream raises
        // SerializationException.
        bf.Binder = new IntArrayBinder();
        playerscore = (int[])bf.Deserialize(file);
        file.Close();

        load = playerscore[0];
    }

    private sealed class IntArrayBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(int[]).FullName)
            {
                return typeof(int[]);
            }
            throw new SerializationException("Unexpected type in data file: " + typeName);
        }
    }
}
