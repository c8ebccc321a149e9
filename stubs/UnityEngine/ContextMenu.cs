// Stand-in for the Unity engine (not Unity itself): the ContextMenu attribute that names a method the
// Inspector's component menu can call. The host and the tests call such methods directly.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public partial class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }
}
