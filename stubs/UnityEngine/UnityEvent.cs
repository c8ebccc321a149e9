// Stand-in for the Unity engine's events (not Unity itself): removing a listener.
namespace UnityEngine.Events
{
    public partial class UnityEvent<T0>
    {
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
    }
}
