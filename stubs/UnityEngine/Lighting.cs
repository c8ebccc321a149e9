// Stand-in for the Unity engine (not Unity itself): the camera's background colour, a light's shadow
// mode and Color32 read as a Color. They are held as values; nothing is drawn or lit.
namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public partial class Light
    {
        public LightShadows shadows;
    }

    public partial class Camera
    {
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
    }

    public partial struct Color32
    {
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }
}
