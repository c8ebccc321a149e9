// Stand-in for the Unity engine (not Unity itself): LineRenderer holding its points and widths, and
// TextMesh holding its text; neither draws anything.
namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public float startWidth = 1f, endWidth = 1f;
        public bool loop;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public partial class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
        public TextAnchor anchor;
        public Color color = Color.white;
    }
}
