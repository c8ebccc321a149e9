// Stand-in for the Unity engine (not Unity itself): a light that holds its colour, intensity and range.
// Nothing is lit.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }
}
