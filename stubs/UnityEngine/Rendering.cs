// Stand-in for the Unity engine (not Unity itself): renderer material slots (reading `material`
// gives this renderer its own copy, as the engine does), material settings, shaders by name, line
// renderers, 3D text, immediate-mode GL and the IMGUI calls. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}

namespace UnityEngine
{
    public partial class Renderer
    {
        Material[] slots = new Material[0];
        Material[] ownCopies = new Material[0];
        public bool receiveShadows = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        public Material[] sharedMaterials
        {
            get { return (Material[])slots.Clone(); }
            set { slots = (Material[])(value ?? new Material[0]).Clone(); ownCopies = new Material[slots.Length]; }
        }
        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set { if (slots.Length == 0) sharedMaterials = new[] { value }; else { slots[0] = value; ownCopies[0] = null; } }
        }
        /// <summary>This renderer's own copies of its materials, made on first read.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i] != null && ownCopies[i] != slots[i]) { var own = slots[i].Copy(); own.name = slots[i].name + " (Instance)"; slots[i] = ownCopies[i] = own; }
                return sharedMaterials;
            }
            set { sharedMaterials = value; ownCopies = (Material[])slots.Clone(); }
        }
        /// <summary>A material assigned here is this renderer's own: reading it back gives that one.</summary>
        public Material material
        {
            get { return slots.Length == 0 ? null : materials[0]; }
            set { sharedMaterial = value; ownCopies[0] = value; }
        }
    }

    public partial class Shader
    {
        /// <summary>The shaders are assets; any name gives a shader of that name.</summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public partial class Material
    {
        public int renderQueue = 2000;
        internal Material Copy() { return (Material)MemberwiseClone(); }
        /// <summary>
        /// The value is dropped in this stub. Unity stores it on the material.
        /// </summary>
        public void SetInt(string name, int value) { }
        /// <summary>
        /// Nothing is activated and true is always returned, unlike Unity.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public partial class Texture2D
    {
        /// <summary>
        /// A new 1×1 texture is made on each read. Unity returns one shared white texture.
        /// </summary>
        public static Texture2D whiteTexture { get { return new Texture2D(1, 1); } }
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount
        {
            get { return points.Length; }
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; }
        }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public partial class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public FontStyle fontStyle;
        public Color color = Color.white;
    }

    public static partial class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void End() { }
    }

    public partial class GUIContent
    {
        public static GUIContent none { get { return new GUIContent(); } }
    }
    public partial class GUIStyleState
    {
        public Texture2D background;
    }
    public partial class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }
    public static partial class GUI
    {
        public static Color color = Color.white;
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
    }
}
