// Replacement for the Unity UI Extensions BoxSlider (not that package itself): a two-axis slider whose
// handle holds its values (the wind direction as X and Z, the lower corner of its box as XMin and
// YMin); it renders nothing. Only the members the program calls.
namespace UnityEngine.UI.Extensions
{
    public partial class BoxSlider : Selectable
    {
        public float WindX;
        public float WindZ;
        public float XMin { get; set; }
        public float YMin { get; set; }
    }
}
