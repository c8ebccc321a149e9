// Stand-in for the Unity engine (not Unity itself): UI rectangles. A RectTransform takes the place of
// its object's Transform; its rectangle is sizeDelta around the pivot (anchors are not modelled). A
// Canvas is a screen-space overlay: its rectangle is the screen, so UI world positions are pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            float x0 = -pivot.x * sizeDelta.x, y0 = -pivot.y * sizeDelta.y, x1 = x0 + sizeDelta.x, y1 = y0 + sizeDelta.y;
            fourCornersArray[0] = TransformPoint(new Vector3(x0, y0, 0));
            fourCornersArray[1] = TransformPoint(new Vector3(x0, y1, 0));
            fourCornersArray[2] = TransformPoint(new Vector3(x1, y1, 0));
            fourCornersArray[3] = TransformPoint(new Vector3(x1, y0, 0));
        }

        internal bool Contains(Vector2 screenPoint)
        {
            var local = InverseTransformPoint(screenPoint);
            return local.x >= -pivot.x * sizeDelta.x && local.x <= (1 - pivot.x) * sizeDelta.x
                && local.y >= -pivot.y * sizeDelta.y && local.y <= (1 - pivot.y) * sizeDelta.y;
        }
    }

    public static partial class RectTransformUtility
    {
        /// <summary>The screen point in the rectangle's local plane (overlay canvases: no camera).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        void Awake()
        {
            var rect = (RectTransform)transform;
            rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        }
    }

    public partial class GameObject
    {
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Adding a RectTransform turns the object's Transform into one, in the same place of the hierarchy.
        Component ToRectTransform()
        {
            if (transform is RectTransform existing) return existing;
            var rect = new RectTransform { gameObject = this };
            rect.Adopt(transform);
            components[0] = rect;
            return rect;
        }
    }

    public partial class Component
    {
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public partial class Transform
    {
        internal void Adopt(Transform old)
        {
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach (var child in old.children) { child.parentTransform = this; children.Add(child); }
            old.children.Clear();
            old.parentTransform = null;
            old.destroyed = true;
        }
    }
}
