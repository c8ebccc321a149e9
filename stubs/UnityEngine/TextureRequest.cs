// Stand-in for the Unity engine (not Unity itself): UnityWebRequestTexture.GetTexture, a GET request
// whose answer is kept as bytes (no image is decoded), and the UI's RawImage.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() }; }
    }
}

namespace UnityEngine.UI
{
    public partial class RawImage : Graphic
    {
        public Texture texture;
    }
}
