// Stand-in for the Unity engine (not Unity itself): the LineRenderer's loop flag (its points and widths
// are in Rendering.cs); it draws nothing.
namespace UnityEngine
{
    public partial class LineRenderer
    {
        public bool loop;
    }
}
