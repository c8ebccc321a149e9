// Stand-in for the Unity engine (not Unity itself): UnityWebRequestTexture.GetTexture, a GET request
// whose answer DownloadHandlerTexture.GetContent reads as a PNG into a texture, and the UI's RawImage.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() }; }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var texture = new Texture2D(2, 2);
            ImageConversion.LoadImage(texture, www.downloadHandler.data);
            return texture;
        }
    }
}

namespace UnityEngine.UI
{
    public partial class RawImage : Graphic
    {
        public Texture texture;
    }
}
