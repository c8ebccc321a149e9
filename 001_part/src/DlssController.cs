/*
 * Bridges a Unity component to a native upscaling library through four imported entry points,
 * turning inspector toggles into native calls. Enabling the component initializes the library and
 * disabling it shuts it down; Update forwards changes only while initialization has succeeded.
 * Each toggle is compared with a remembered previous value, so the native setter runs once per
 * change rather than every frame. Start only logs device information and does not affect this
 * flow.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class DlssController : MonoBehaviour
{
    /// <summary>
    /// The selected value is sent only when the upscaling toggle changes; changing the quality
    /// alone issues no native call.
    /// </summary>
    [Tooltip("Выбор режима качества DLSS")]
    public DLSSQuality dlssQuality = DLSSQuality.Quality;

    public bool enableUpscaling = false;
    public bool enableFrameGeneration = false;

    #region Streamline API Import
    [DllImport("sl.interposer", EntryPoint = "SL_Initialize")]
    private static extern int SL_Initialize();

    [DllImport("sl.interposer", EntryPoint = "SL_Shutdown")]
    private static extern int SL_Shutdown();

    [DllImport("sl.interposer", EntryPoint = "SL_SetDLSSMode")]
    private static extern int SL_SetDLSSMode(bool enable, int qualityMode);

    [DllImport("sl.interposer", EntryPoint = "SL_SetFrameGenerationMode")]
    private static extern int SL_SetFrameGenerationMode(bool enable);
    #endregion

    // 0 – Ultra Performance, 1 – Performance, 2 – Balanced, 3 – Quality.
    public enum DLSSQuality { UltraPerformance = 0, Performance = 1, Balanced = 2, Quality = 3 }

    private const string StreamlineInterposerDll = "sl.interposer";

    /// <summary>
    /// Set only by a zero result from SL_Initialize and cleared only by a zero result from
    /// SL_Shutdown; Update does nothing while it is false.
    /// </summary>
    private bool isSLInitialized = false;

    /// <summary>
    /// Both remembered states start false, so a toggle that is already true in the inspector is
    /// applied on the first Update after initialization.
    /// </summary>
    private bool previousUpscalingState = false;

    private bool previousFrameGenState = false;

    void OnEnable()
    {
        // Инициализируем DLSS
        InitializeDLSS();
    }

    void Start()
    {
        CheckGpu();
    }

    void CheckGpu()
    {
        Debug.Log("OS: " + SystemInfo.operatingSystem);
        Debug.Log("GPU: " + SystemInfo.graphicsDeviceName);
        Debug.Log("Graphics API: " + SystemInfo.graphicsDeviceType.ToString());
        Debug.Log("Graphics API Version: " + SystemInfo.graphicsDeviceVersion);

        if (SystemInfo.graphicsDeviceName.Contains("NVIDIA"))
        {
            Debug.Log("GPU is compatible with DLSS.");
        }
        else
        {
            Debug.LogWarning("DLSS might not be supported on non-NVIDIA GPUs without plugins.");
        }
    }

    void Update()
    {
        if (!isSLInitialized)
            return;


        // Если toggle для апскейлинга изменился, вызываем обновление
        if (enableUpscaling != previousUpscalingState)
        {
            // The stored state is updated even when the native call reports an error, so a failed
            // change is not retried until the toggle flips again.
            UpdateSLDLSSCombined(enableUpscaling);
            previousUpscalingState = enableUpscaling;
        }

        // Если toggle для фрейм-генерации изменился, вызываем его обновление
        if (enableFrameGeneration != previousFrameGenState)
        {
            UpdateFrameGeneration(enableFrameGeneration);
            previousFrameGenState = enableFrameGeneration;
        }
    }

    void OnDisable()
    {
        // Очистка ресурсов
        ShutdownDLSS();
    }

    /// <summary>
    /// Инициализация DLSS через Streamline SDK.
    /// </summary>
    private void InitializeDLSS()
    {
        if (isSLInitialized)
            return;

        // A missing module is only logged; SL_Initialize is still attempted afterward.
        if (!CheckIfSLInterposerLoaded("sl.interposer"))
            Debug.LogError("sl.interposer.dll is not loaded in the current process.");

        int result = SL_Initialize();
        Debug.Log("SL_Initialize returned: " + result);
        // Zero is treated as success; any other return code leaves the component uninitialized.
        if (result == 0)
        {
            isSLInitialized = true;
            Debug.Log("DLSS initialized successfully.");
        }
        else
        {
            isSLInitialized = false;
            Debug.LogError("DLSS initialization failed with error code: " + result);
        }
    }

    /// <summary>
    /// Завершение работы DLSS.
    /// </summary>
    private void ShutdownDLSS()
    {
        if (!isSLInitialized)
            return;

        int result = SL_Shutdown();
        Debug.Log("SL_Shutdown returned: " + result);
        if (result == 0)
        {
            // Resetting the remembered states means a later OnEnable followed by Update replays
            // any toggles that are still true. If shutdown returns nonzero the flag stays true, so
            // the next disable calls SL_Shutdown again.
            isSLInitialized = false;
            previousUpscalingState = false;
            previousFrameGenState = false;
            Debug.Log("DLSS shutdown successfully.");
        }
        else
        {
            Debug.LogWarning("DLSS shutdown returned error code: " + result);
        }
    }

    /// <summary>
    /// Активация DLSS апскейлинга и установка выбранного режима.
    /// </summary>
    private void UpdateSLDLSSCombined(bool enable)
    {
        // The enum is passed as its integer value, so Quality is sent as 3 and UltraPerformance as
        // 0.
        int result = SL_SetDLSSMode(enable, (int)dlssQuality);
        Debug.Log($"SL_SetDLSSMode ({enable}, {dlssQuality}) returned: {result}");
        if (result == 0)
        {
            Debug.Log($"DLSS {(enable ? "enabled" : "disabled")} successfully. Mode: {dlssQuality}");
        }
        else
        {
            Debug.LogError("Failed to set DLSS mode. Error code: " + result +
                           $" (enable: {enable}, mode: {dlssQuality})");
        }
    }

    /// <summary>
    /// Активация Frame Generation.
    /// </summary>
    private void UpdateFrameGeneration(bool enable)
    {
        int result = SL_SetFrameGenerationMode(enable);
        Debug.Log($"SL_SetFrameGenerationMode ({enable}) returned: {result}");
        if (result == 0)
        {
            Debug.Log($"Frame Generation {(enable ? "enabled" : "disabled")} successfully.");
        }
        else
        {
            Debug.LogError($"Failed to set Frame Generation. Error code: {result} (enable: {enable})");
        }
    }

    private bool CheckIfSLInterposerLoaded(string dllName)
    {
        // The name is passed with ".dll" appended, and a zero handle is read as the module not
        // being present.
        IntPtr handle = NativeModules.GetModuleHandle(dllName + ".dll");
        return handle != IntPtr.Zero;
    }
}
