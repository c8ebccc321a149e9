// Stand-in for the TextMeshPro package (not TextMeshPro itself): the 3D text label placed in the
// scene, with its layout settings held as values. Nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public partial class TMP_Text
    {
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing;
        /// <summary>The label's RectTransform; asking for it turns the object's Transform into one.</summary>
        public RectTransform rectTransform { get { return (RectTransform)gameObject.AddComponent(typeof(RectTransform)); } }
    }

    public partial class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }
}
