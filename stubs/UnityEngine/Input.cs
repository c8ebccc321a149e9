// Stand-in for the Unity engine (not Unity itself): "any key" and scripted touches. BeginTouch puts a
// finger on the screen: the touch is in its Began phase during the next frame and gone after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public partial struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static partial class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static int touchFrame = -1;

        public static bool anyKey { get { return held.Count > 0; } }
        public static int touchCount { get { return Time.frameCount == touchFrame ? touches.Count : 0; } }
        public static Touch GetTouch(int index) { return touches[index]; }

        public static void BeginTouch(Vector2 position)
        {
            if (touchFrame != Time.frameCount + 1) touches.Clear();
            touchFrame = Time.frameCount + 1;
            touches.Add(new Touch { fingerId = touches.Count, position = position, phase = TouchPhase.Began });
        }
        internal static void ClearTouches() { touches.Clear(); touchFrame = -1; }
    }
}
