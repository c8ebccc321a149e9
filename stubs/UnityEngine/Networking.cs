// Stand-in for the Unity engine (not Unity itself): the UnityEngine.Networking namespace. Of it,
// FrameRateLimiter only names the namespace; what the licence start-up calls is issue 3's.
namespace UnityEngine.Networking
{
    public partial class UnityWebRequest { }
}
