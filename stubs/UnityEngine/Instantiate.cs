// Stand-in for the Unity engine (not Unity itself): Instantiate copies an object with its components
// (their serialized and private fields) and its children, then wakes the copy. References between the
// copied parts still point at the original's.
using System;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var copy = Copy(source, null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(source.activeSelf);
            return original is GameObject ? (T)(object)copy : (T)(object)copy.GetComponent(original.GetType());
        }

        // Built inactive, so nothing wakes before its fields are set.
        static GameObject Copy(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActive(false);
            copy.transform.SetParent(parent, false);
            foreach (var c in source.GetComponents<Component>())
            {
                var made = c is Transform ? (c is RectTransform ? copy.AddComponent(typeof(RectTransform)) : copy.transform) : copy.AddComponent(c.GetType());
                if (made is Transform t) { t.localPosition = c.transform.localPosition; t.localRotation = c.transform.localRotation; t.localScale = c.transform.localScale; }
                if (made is Behaviour b) b.enabled = ((Behaviour)c).enabled;
                for (var type = c.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(Transform); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(made, f.GetValue(c));
            }
            foreach (Transform child in source.transform) Copy(child.gameObject, copy.transform).SetActive(child.gameObject.activeSelf);
            return copy;
        }
    }
}
