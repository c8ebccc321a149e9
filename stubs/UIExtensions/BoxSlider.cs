// Replacement for the Unity UI Extensions BoxSlider (not that package itself): a two-axis slider whose
// handle gives the wind direction as its X and Z values; it renders nothing. Only the members the
// program calls.
namespace UnityEngine.UI.Extensions
{
    public partial class BoxSlider : Selectable
    {
        public float WindX;
        public float WindZ;
    }
}
