// Stand-in for the Unity engine (not Unity itself): SystemInfo read from this machine (it has no GPU:
// the Null graphics device with 0 MB), the rest of Application and Time, and the small helpers the
// start-up scripts call. The graphics values are fields so a test can play another machine.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                using (var sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(id)).Select(b => b.ToString("x2")));
            }
        }
        public static string operatingSystem = Environment.OSVersion.VersionString;
        public static string processorType = ProcInfo("/proc/cpuinfo", "model name") ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "";
        public static int systemMemorySize = (int)(long.Parse((ProcInfo("/proc/meminfo", "MemTotal") ?? "0 kB").Split(' ')[0]) / 1024);
        /// <summary>
        /// Unity reports the real device through read-only properties; these are writable fields.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Null;
        public static string graphicsDeviceName = "Null Device";
        public static string graphicsDeviceVendor = "";
        public static string graphicsDeviceVersion = "NULL 1.0 [1.0]";
        public static int graphicsMemorySize = 0;

        static string ProcInfo(string file, string key)
        {
            if (!File.Exists(file)) return null;
            var line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key));
            return line?.Substring(line.IndexOf(':') + 1).Trim();
        }
    }

    public static partial class Application
    {
        public static bool isEditor;
        public static string productName { get { return (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Name; } }
        public static string dataPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productName + "_Data"); } }
        /// <summary>
        /// Only prints a line and the program keeps running, whereas Unity's Quit closes the
        /// player.
        /// </summary>
        public static void Quit() { Console.WriteLine("Application.Quit"); }
    }

    public static partial class Time
    {
        /// <summary>
        /// Both equal Time.time here; in Unity, unscaledTime ignores timeScale and
        /// realtimeSinceStartup counts real time.
        /// </summary>
        public static float unscaledTime { get { return time; } }
        public static float realtimeSinceStartup { get { return time; } }
    }

    // Reusable: the wait starts when it is first checked and restarts after it ends.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public partial class Object
    {
        /// <summary>
        /// Empty here; Unity keeps the target alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    [AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.EventSystems
{
    public partial class EventSystem
    {
        public GameObject currentSelectedGameObject;
    }
}

namespace UnityEngine.UI
{
    public partial class Image : Graphic { }
}
