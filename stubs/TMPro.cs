/*
 * Stand-in for TextMeshPro (TMPro): text components that hold their text and style; nothing is
 * rendered.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center, Right }

    public class TMP_FontAsset : Object
    {
    }

    public abstract class TMP_Text : Graphic
    {
        public string text;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public TMP_FontAsset font;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
