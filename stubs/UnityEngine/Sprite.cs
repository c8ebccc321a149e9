// Stand-in for the Unity engine (not Unity itself): sprites (named, no pixels) and the UI Image that
// shows one.
namespace UnityEngine
{
    public partial class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public partial class Image : Graphic
    {
        public Sprite sprite;
    }
}
