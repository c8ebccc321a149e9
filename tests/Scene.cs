using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays in an empty scene, with its own persistentDataPath folder.</summary>
public abstract class Scene : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter consoleOut = Console.Out;
    readonly StringWriter log = new StringWriter();

    protected Scene()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        EngineLoop.Reset();
        Console.SetOut(log);
    }

    /// <summary>What the program logged so far.</summary>
    protected string Log { get { return log.ToString(); } }

    /// <summary>Creates an object the way a scene does: fields set first, then Awake/OnEnable.</summary>
    protected static T Create<T>(Action<T> wire = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    protected static T Ui<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

    /// <summary>Runs the action where the machine writes decimals with a comma (de-DE).</summary>
    protected static void WithCommaDecimals(Action action)
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { action(); }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    /// <summary>Runs the host program on the given run file lines, in its own process, with this
    /// scene's data folder and HOME; returns what it printed.</summary>
    protected string RunHost(params string[] lines)
    {
        Directory.CreateDirectory(DataPath);
        string run = Path.Combine(DataPath, "test.run");
        File.WriteAllLines(run, lines);
        var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host.exe") + "\" \"" + run + "\"")
        { UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["UNITY_PERSISTENT_DATA_PATH"] = DataPath;
        start.EnvironmentVariables["HOME"] = DataPath;
        using (var host = System.Diagnostics.Process.Start(start))
        {
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return output;
        }
    }

    public void Dispose()
    {
        Console.SetOut(consoleOut);
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }
}
