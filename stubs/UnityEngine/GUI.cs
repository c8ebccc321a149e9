// Stand-in for the Unity engine's immediate-mode GUI and gizmos (not Unity itself). Nothing is drawn:
// the labels given in the last frame's OnGUI are kept as text (EngineLoop.GuiLabels); gizmos do nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GUIStyleState
    {
        public Color textColor;
    }

    public partial class GUIStyle
    {
        public int fontSize;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; normal.textColor = other.normal.textColor; }
    }

    public partial class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static partial class GUI
    {
        internal static readonly List<string> shown = new List<string>();
        internal static int shownFrame = -1;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (shownFrame != Time.frameCount) { shown.Clear(); shownFrame = Time.frameCount; }
            shown.Add(text);
        }
    }

    public static partial class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static partial class EngineLoop
    {
        /// <summary>The labels that OnGUI gave in the last frame.</summary>
        public static IEnumerable<string> GuiLabels { get { return GUI.shownFrame == Time.frameCount ? new List<string>(GUI.shown) : new List<string>(); } }
    }
}
