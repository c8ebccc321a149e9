// Stand-in for the Unity engine's UI, TextMeshPro and event packages (not Unity itself): controls
// hold their values and fire their events; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public partial class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
    public partial class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
    public partial class UnityEvent<T0, T1, T2>
    {
        readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { listeners.Add(call); }
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var l in listeners.ToList()) l(a, b, c); }
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public partial class Text : Graphic
    {
        public string text = "";
    }

    public partial class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public partial class Toggle : Selectable
    {
        public partial class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) { on = value; }
    }

    public partial class Slider : Selectable
    {
        public partial class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value as it is, so setting
        /// minValue to 5 keeps 0 until value is next set; Unity's Slider re-clamps on such changes.
        /// </summary>
        public float minValue = 0f, maxValue = 1f;
        float current;
        public float value
        {
            get { return current; }
            set { value = Mathf.Clamp(value, minValue, maxValue); if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }
    }

    public partial class Dropdown : Selectable
    {
        public partial class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public partial class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int current;
        /// <summary>
        /// Any int is stored and announced here, even one past the last option; Unity's Dropdown
        /// keeps the value within the option range.
        /// </summary>
        public int value { get { return current; } set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public partial class TMP_Text : Graphic
    {
        public string text = "";
    }
    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        public partial class OnChangeEvent : UnityEvent<string> { }
        public partial class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string current = "";
        public string text { get { return current; } set { value = value ?? ""; if (current == value) return; current = value; onValueChanged.Invoke(value); } }
    }

    public partial class TMP_Dropdown : Selectable
    {
        public partial class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public partial class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int current;
        /// <summary>
        /// As in Dropdown, the value is not kept within the options here, while TMP_Dropdown clamps
        /// it.
        /// </summary>
        public int value { get { return current; } set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
    }
}
