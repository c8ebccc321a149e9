// Stand-in for the Unity engine (not Unity itself): rectangles of UI panels on screen, the legacy input field, the rigid body type and the Collections package's
// unsafe-utility namespace, and the log call with a context object, as far as the drawing tools
// name them.
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>A UI panel's rectangle, in screen pixels around its position.</summary>
    public partial class RectTransform : Transform
    {
        public Rect rect;
    }

    public static partial class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var p = rect.position;
            return new Rect(p.x + rect.rect.x, p.y + rect.rect.y, rect.rect.width, rect.rect.height).Contains(screenPoint);
        }
    }

    public partial class Rigidbody : Component { }
}

namespace UnityEngine.UI
{
    public partial class InputField : Selectable
    {
        public string text = "";
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static partial class UnsafeUtility { }
}

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void LogWarning(object message, Object context) { LogWarning(message); }
    }
}
