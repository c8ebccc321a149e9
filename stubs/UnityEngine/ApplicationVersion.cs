// Stand-in for the Unity engine (not Unity itself): Application.version, the player's version, taken
// here from the running program's assembly version.
using System.Reflection;

namespace UnityEngine
{
    public static partial class Application
    {
        public static string version { get { return (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version.ToString(); } }
    }
}
