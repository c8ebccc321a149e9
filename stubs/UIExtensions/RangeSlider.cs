// Replacement for the Unity UI Extensions RangeSlider (not that package itself): a two-handle slider
// that holds its low and high values; it renders nothing. Only the members the program calls.
namespace UnityEngine.UI.Extensions
{
    public partial class RangeSlider : Selectable
    {
        public float LowValue { get; set; }
        public float HighValue { get; set; }

        /// <summary>Sets both handles at once; the program shows its progress as the high handle.</summary>
        public void SetWarningLevels(float low, float high)
        {
            LowValue = low;
            HighValue = high;
        }
    }
}
