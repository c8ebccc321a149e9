using System;
using System.Diagnostics;
using System.Linq;

/// <summary>The native modules loaded in this process.</summary>
public static class NativeModules
{
    /// <summary>
    /// The handle (base address) of the loaded module with that file name, case ignored, or
    /// IntPtr.Zero when no such module is loaded.
    /// </summary>
    public static IntPtr GetModuleHandle(string moduleName)
    {
        ProcessModule module = Process.GetCurrentProcess().Modules.Cast<ProcessModule>()
            .FirstOrDefault(m => string.Equals(m.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase));
        return module == null ? IntPtr.Zero : module.BaseAddress;
    }
}
