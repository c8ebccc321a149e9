// Replacement for the Unity UI Extensions BoxSlider (not that package itself): a two-axis slider that
// holds the lower corner of its box as two values; it renders nothing. Only the members the program
// calls.
namespace UnityEngine.UI.Extensions
{
    public partial class BoxSlider : Selectable
    {
        public float XMin { get; set; }
        public float YMin { get; set; }
    }
}
