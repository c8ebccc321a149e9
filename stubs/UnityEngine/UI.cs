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

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
    public class UnityEvent<T0, T1, T2>
    {
        readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { listeners.Add(call); }
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var l in listeners.ToList()) l(a, b, c); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) { on = value; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        float current;
        public float value
        {
            get { return current; }
            set { value = Mathf.Clamp(value, minValue, maxValue); if (current == value) return; current = value; onValueChanged.Invoke(value); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int current;
        public int value { get { return current; } set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string current = "";
        public string text { get { return current; } set { value = value ?? ""; if (current == value) return; current = value; onValueChanged.Invoke(value); } }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int current;
        public int value { get { return current; } set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
    }
}
