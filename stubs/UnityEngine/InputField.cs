// Stand-in for the Unity engine (not Unity itself): the legacy UI input field, holding its text.
namespace UnityEngine.UI
{
    public partial class InputField : Selectable
    {
        public string text = "";
    }
}
