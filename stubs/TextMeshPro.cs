// Stand-in for TextMesh Pro (TMPro.TextMeshPro, TMP_FontAsset): a 3D text that holds its text and font.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public class TextMeshPro : Behaviour
    {
        public string text = "";
        public TMP_FontAsset font;
    }
}
