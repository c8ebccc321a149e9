// Stand-in for the Streamline upscaling and frame-generation binding (not that binding itself): the
// types DlssController2 fills and the four calls it makes. Streamline is a GPU vendor's device layer
// and this machine has no such device, so every call answers eErrorNoDevice: initialisation fails and
// no feature function is handed out.
using System;
using System.Runtime.InteropServices;

namespace SL
{
    public enum SlResult { eOk = 0, eErrorNoDevice = 1 }

    [Flags] public enum PreferenceFlags : ulong { eAllowOTA = 1 << 0, eLoadDownloadedPlugins = 1 << 1 }
    public enum EngineType { eUnity = 1 }
    public enum Feature : uint { kFeatureDLSS = 0, kFeatureDLSS_G = 1 }
    public enum DLSSMode : uint { eOff = 0, eBalanced = 1 }
    public enum DLSSPreset : uint { eDefault = 0 }
    public enum DLSSGMode : uint { eOff = 0, eOn = 1 }
    [Flags] public enum DLSSGFlags : uint { eNone = 0 }
    public enum DLSSGQueueParallelismMode : uint { eBlockPresentingClientQueue = 0 }

    [StructLayout(LayoutKind.Sequential)]
    public struct Preferences
    {
        public uint structVersion;
        public PreferenceFlags flags;
        public IntPtr logMessageCallback, allocateCallback, releaseCallback, onAPIErrorCallback;
        public EngineType engineType;
        public int engineVersion;
        public bool showConsole;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ViewportHandle { public uint handle; }

    [StructLayout(LayoutKind.Sequential)]
    public struct DLSSOptions
    {
        public uint structVersion;
        public DLSSMode mode;
        public uint outputWidth, outputHeight;
        public float sharpness, preExposure, exposureScale;
        public uint colorBuffersHDR, indicatorInvertAxisX, indicatorInvertAxisY;
        public DLSSPreset dlaaPreset, qualityPreset, balancedPreset, performancePreset, ultraPerformancePreset, ultraQualityPreset;
        public uint useAutoExposure, alphaUpscalingEnabled;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DLSSGOptions
    {
        public uint structVersion;
        public DLSSGMode mode;
        public uint numFramesToGenerate;
        public DLSSGFlags flags;
        public uint dynamicResWidth, dynamicResHeight, numBackBuffers, mvecDepthWidth, mvecDepthHeight, colorWidth, colorHeight;
        public uint colorBufferFormat, mvecBufferFormat, depthBufferFormat, hudLessBufferFormat, uiBufferFormat;
        public IntPtr onErrorCallback;
        public byte bReserved15;
        public DLSSGQueueParallelismMode queueParallelismMode;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate SlResult PFun_slDLSSSetOptions(ref ViewportHandle viewport, ref DLSSOptions options);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate SlResult PFun_slDLSSGSetOptions(ref ViewportHandle viewport, ref DLSSGOptions options);
}

/// <summary>The binding's calls. With no device, none succeeds.</summary>
public static class ls
{
    /// <summary>
    /// The preferences and applicationId are never read, and the answer is the same for any input;
    /// Streamline's own slInit reads these preferences.
    /// </summary>
    public static SL.SlResult slInit(ref SL.Preferences preferences, ulong applicationId) { return SL.SlResult.eErrorNoDevice; }
    public static SL.SlResult slSetFeatureLoaded(SL.Feature feature, bool loaded) { return SL.SlResult.eErrorNoDevice; }
    public static SL.SlResult slGetFeatureFunction(SL.Feature feature, string functionName, out IntPtr function)
    {
        function = IntPtr.Zero;
        return SL.SlResult.eErrorNoDevice;
    }
    public static SL.SlResult slShutdown() { return SL.SlResult.eErrorNoDevice; }
}
