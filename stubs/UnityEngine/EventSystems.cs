// Stand-in for the Unity engine's event system (not Unity itself): pointer enter and exit. Each frame
// the EventSystem compares Input.mousePosition with the rectangles of the UI objects that handle
// pointer events and sends OnPointerEnter/OnPointerExit as the pointer comes and goes; the pointer is
// over the UI while one of the UI objects it is inside draws a Graphic.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public partial class EventSystem
    {
        readonly HashSet<GameObject> hovered = new HashSet<GameObject>();

        void OnEnable() { current = this; }

        public bool IsPointerOverGameObject() { return hovered.Any(go => go != null && go.activeInHierarchy && go.GetComponent<UI.Graphic>() != null); }

        void Update()
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            foreach (var go in EngineLoop.Objects.Where(g => g.activeInHierarchy && g.transform is RectTransform).ToList())
            {
                bool inside = ((RectTransform)go.transform).Contains(data.position);
                if (inside && hovered.Add(go)) foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
                else if (!inside && hovered.Remove(go)) foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
            }
        }
    }
}
