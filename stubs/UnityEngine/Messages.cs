// Stand-in for the Unity engine (not Unity itself): SendMessage, which calls the named method on every
// script of the object and, as the engine does, reports a message that no script receives.
using System.Linq;

namespace UnityEngine
{
    public partial class GameObject
    {
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) received |= EngineLoop.Send(b, methodName);
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public partial class Component
    {
        public void SendMessage(string methodName) { go.SendMessage(methodName); }
    }
}
