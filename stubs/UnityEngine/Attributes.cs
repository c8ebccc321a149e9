// Stand-in for the Unity engine (not Unity itself): the script attributes the program uses. A
// RequireComponent type is added before the component that asks for it (GameObject.AddComponent).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public partial class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
