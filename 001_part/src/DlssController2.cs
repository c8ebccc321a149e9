/*
 * Sets up the DLSS and DLSS_G features once, when the component starts. Start calls ls.slInit and
 * stops if the result is not eOk. Otherwise it sets each feature's loaded state from the inspector
 * flags. For each enabled feature it then looks up that feature's options function by name, turns
 * the pointer into a delegate and sends one options struct sized to the current screen. Each
 * result is logged and none of them changes later control flow. Only a successful slInit sets
 * isInitialized, which lets OnDestroy call ls.slShutdown a single time.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class DlssController2 : MonoBehaviour
{
    /// <summary>
    /// Set only when slInit returns eOk. OnDestroy checks it, so shutdown never runs after a failed
    /// init.
    /// </summary>
    bool isInitialized;
    /// <summary>
    /// Read only in Start. Changing it afterwards does nothing in this class.
    /// </summary>
    public bool frameGenEnabled = false;

    public bool dlssEnabled = true;
    public SL.DLSSMode dlssMode = SL.DLSSMode.eBalanced;
    public float dlssSharpness = 0.5f;

    /// <summary>
    /// Delegates built from native function pointers. They are assigned only when the lookup
    /// succeeds and are not used after Start.
    /// </summary>
    private SL.PFun_slDLSSSetOptions dlssSetOptions;
    private SL.PFun_slDLSSGSetOptions dlssgSetOptions;

    void Start()
    {
        SL.Preferences pref = new SL.Preferences();
        pref.structVersion = 1;
        pref.flags = SL.PreferenceFlags.eAllowOTA | SL.PreferenceFlags.eLoadDownloadedPlugins;
        // Zero pointers mean no logging, allocation, release or error callbacks are passed.
        pref.logMessageCallback = IntPtr.Zero;
        pref.allocateCallback = IntPtr.Zero;
        pref.releaseCallback = IntPtr.Zero;
        pref.onAPIErrorCallback = IntPtr.Zero;
        pref.engineType = SL.EngineType.eUnity;
        pref.engineVersion = 2022;
        pref.showConsole = false;
        ulong appId = 0x1FFFFFDAC;

        SL.SlResult result = ls.slInit(ref pref, appId);
        UnityEngine.Debug.Log($"slInit PROTON (nvngx_dlss.dll): {result}");
        // On failure no feature is loaded or configured, and OnDestroy skips shutdown.
        isInitialized = (result == SL.SlResult.eOk);
        if (!isInitialized)
            return;

        // Both features are always passed their flag, so a disabled feature is explicitly set to
        // not loaded.
        SL.SlResult frameGenLoaded = ls.slSetFeatureLoaded(SL.Feature.kFeatureDLSS, dlssEnabled);
        UnityEngine.Debug.Log($"slSetFeatureLoaded(kFeatureDLSS) [{dlssEnabled}] (nvngx_dlss.dll): {frameGenLoaded}");
        SL.SlResult slSetFeatureLoadedResult = ls.slSetFeatureLoaded(SL.Feature.kFeatureDLSS_G, frameGenEnabled);
        UnityEngine.Debug.Log($"slSetFeatureLoaded(kFeatureDLSS_G) [{frameGenEnabled}] (nvngx_dlss.dll): {slSetFeatureLoadedResult}");

        if (dlssEnabled)
        {
            IntPtr dlssSetOptionsPtr;
            SL.SlResult dlssGetFunctionResult = ls.slGetFeatureFunction(SL.Feature.kFeatureDLSS, "slDLSSSetOptions", out dlssSetOptionsPtr);
            // Both checks are needed: GetDelegateForFunctionPointer throws on a zero pointer.
            if (dlssGetFunctionResult == SL.SlResult.eOk && dlssSetOptionsPtr != IntPtr.Zero)
            {
                dlssSetOptions = Marshal.GetDelegateForFunctionPointer<SL.PFun_slDLSSSetOptions>(dlssSetOptionsPtr);

                UnityEngine.Debug.Log("slDLSSSetOptions found");

                SL.ViewportHandle viewport = new SL.ViewportHandle();
                // Both options calls target viewport handle 0.
                viewport.handle = 0;

                SL.DLSSOptions options = new SL.DLSSOptions();
                options.structVersion = 3;
                options.mode = dlssEnabled ? (SL.DLSSMode)dlssMode : SL.DLSSMode.eOff;
                // The output size is captured once at Start. A later window resize is not sent.
                options.outputWidth = (uint)Screen.width;
                options.outputHeight = (uint)Screen.height;
                options.sharpness = dlssSharpness;
                options.preExposure = 1f;
                options.exposureScale = 1f;
                options.colorBuffersHDR = 0;
                options.indicatorInvertAxisX = 0;
                options.indicatorInvertAxisY = 0;
                options.dlaaPreset = SL.DLSSPreset.eDefault;
                options.qualityPreset = SL.DLSSPreset.eDefault;
                options.balancedPreset = SL.DLSSPreset.eDefault;
                options.performancePreset = SL.DLSSPreset.eDefault;
                options.ultraPerformancePreset = SL.DLSSPreset.eDefault;
                options.ultraQualityPreset = SL.DLSSPreset.eDefault;
                options.useAutoExposure = 0;
                options.alphaUpscalingEnabled = 0;

                // The result is only logged. A failed call leaves everything else unchanged.
                SL.SlResult dlssOptionsResult = dlssSetOptions(ref viewport, ref options);
                UnityEngine.Debug.Log($"slDLSSSetOptions result: {dlssOptionsResult}");
            }
        }

        if (frameGenEnabled)
        {
            IntPtr fgSetOptionsPtr;
            SL.SlResult fgGetFunctionResult = ls.slGetFeatureFunction(SL.Feature.kFeatureDLSS_G, "slDLSSGSetOptions", out fgSetOptionsPtr);
            if (fgGetFunctionResult == SL.SlResult.eOk && fgSetOptionsPtr != IntPtr.Zero)
            {
                dlssgSetOptions = Marshal.GetDelegateForFunctionPointer<SL.PFun_slDLSSGSetOptions>(fgSetOptionsPtr);

                UnityEngine.Debug.Log("slDLSSGSetOptions found");

                SL.ViewportHandle viewport = new SL.ViewportHandle();
                viewport.handle = 0;

                SL.DLSSGOptions options = new SL.DLSSGOptions();
                options.structVersion = 3;
                options.mode = frameGenEnabled ? SL.DLSSGMode.eOn : SL.DLSSGMode.eOff;
                options.numFramesToGenerate = 1;
                options.flags = SL.DLSSGFlags.eNone;
                options.dynamicResWidth = 0;
                options.dynamicResHeight = 0;
                options.numBackBuffers = 2;
                // Motion vector, depth and color extents are all set to the full screen size read
                // at Start.
                options.mvecDepthWidth = (uint)Screen.width;
                options.mvecDepthHeight = (uint)Screen.height;
                options.colorWidth = (uint)Screen.width;
                options.colorHeight = (uint)Screen.height;
                options.colorBufferFormat = 0;
                options.mvecBufferFormat = 0;
                options.depthBufferFormat = 0;
                options.hudLessBufferFormat = 0;
                options.uiBufferFormat = 0;
                options.onErrorCallback = IntPtr.Zero;
                options.bReserved15 = 0;
                options.queueParallelismMode = SL.DLSSGQueueParallelismMode.eBlockPresentingClientQueue;

                SL.SlResult fgOptionsResult = dlssgSetOptions(ref viewport, ref options);
                UnityEngine.Debug.Log($"slDLSSGSetOptions result: {fgOptionsResult}");
            }
        }
    }

    void OnDestroy()
    {
        if (isInitialized)
        {
            // The flag is cleared after shutdown, so a repeated call would not shut down a second
            // time.
            SL.SlResult result = ls.slShutdown();
            UnityEngine.Debug.Log($"slShutdown result: {result}");
            isInitialized = false;
        }
    }
}
