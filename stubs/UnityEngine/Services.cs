// Stand-in for the Unity engine (not Unity itself): log, application paths, scenes, cursor, screen and
// scripted input. Application.persistentDataPath is the folder named by the environment variable
// UNITY_PERSISTENT_DATA_PATH (default ./persistentData), given with a trailing separator so that the
// program's "persistentDataPath + name" paths land inside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public static partial class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.CurrentDirectory, "persistentData");
                Directory.CreateDirectory(dir);
                return dir.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            }
        }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static partial class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static partial class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum KeyCode
    {
        None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// Input as scripted by the host or a test: Press/Release keys and mouse buttons, SetAxis, and
    /// mousePosition. A key pressed in one frame is "down" for that frame only.
    /// </summary>
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); mousePosition = Vector3.zero; }

        // The engine's own mouse messages: a left press raycasts from the main camera and sends
        // OnMouseDown to the behaviours of the object hit.
        internal static void SendMouseEvents()
        {
            RaycastHit hit;
            if (!GetMouseButtonDown(0) || Camera.main == null || !Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out hit)) return;
            foreach (var b in hit.collider.gameObject.GetComponents<MonoBehaviour>().Where(b => b.enabled)) EngineLoop.Send(b, "OnMouseDown");
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
    }

    public static partial class SceneManager
    {
        internal static Scene active;
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName)
        {
            active = new Scene { name = sceneName };
            Console.WriteLine("LoadScene: " + sceneName);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
    }
}
