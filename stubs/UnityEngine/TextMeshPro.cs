// Stand-in for the TextMeshPro package (not TextMeshPro itself): the text size, held as a value.
namespace TMPro
{
    public partial class TMP_Text
    {
        public float fontSize = 36f;
    }
}
