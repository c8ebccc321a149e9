// Stand-in for the Unity engine (not Unity itself): the UI members that set a control's value without
// firing its change event, Selectable.IsInteractable, and the EventSystem's selected object setter.
namespace UnityEngine.UI
{
    public partial class Selectable
    {
        public bool IsInteractable() { return interactable; }
    }
}

namespace TMPro
{
    public partial class TMP_InputField
    {
        public void SetTextWithoutNotify(string input) { current = input ?? ""; }
    }

    public partial class TMP_Dropdown
    {
        public void SetValueWithoutNotify(int input) { current = input; }
    }
}

namespace UnityEngine.EventSystems
{
    public partial class EventSystem
    {
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}
