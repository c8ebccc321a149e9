// Replacement for the Unity UI Extensions RangeSlider (not that package itself): the other names
// CityWallBuilder uses for the two handles. Each value has one member: lowValue and v2 (the
// calculation's progress, which its twin UpdateLoadProgress writes to LowValue) are the low handle,
// highValue the high one.
namespace UnityEngine.UI.Extensions
{
    public partial class RangeSlider
    {
        public float lowValue { get { return LowValue; } set { LowValue = value; } }
        public float highValue { get { return HighValue; } set { HighValue = value; } }
        public float v2 { get { return LowValue; } set { LowValue = value; } }
    }
}
