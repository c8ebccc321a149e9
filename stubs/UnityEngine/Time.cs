// Stand-in for the Unity engine (not Unity itself): time scale, physics step and frame-rate settings,
// held as the values the program sets. The simulated frame step (Time.deltaTime) is not scaled.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float unscaledDeltaTime { get { return deltaTime; } }
    }

    public static partial class Application
    {
        public static int targetFrameRate = -1;
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount = 1;
    }
}
