// Replacement for the Unity UI Extensions RangeSlider (not that package itself): setting both handles
// without notifying (nothing listens here).
namespace UnityEngine.UI.Extensions
{
    public partial class RangeSlider
    {
        public void SetValueWithoutNotify(float low, float high)
        {
            LowValue = low;
            HighValue = high;
        }
    }
}
