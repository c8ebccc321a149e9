// Stand-in for the Unity engine (not Unity itself): slider values set without their event, whole-
// number sliders, and a button's Image (the Image on the button's own object, as the engine's menu
// makes a button).
namespace UnityEngine.UI
{
    public partial class Slider
    {
        public bool wholeNumbers;
        public void SetValueWithoutNotify(float input) { current = Mathf.Clamp(input, minValue, maxValue); }
    }

    public partial class Selectable
    {
        public Image image { get { return GetComponent<Image>(); } }
    }
}
