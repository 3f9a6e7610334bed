// Stand-in for TextMeshPro (not its code): text components that hold their text and style.
// Nothing is measured or drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public float fontSizeMin = 18f, fontSizeMax = 72f;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public float alpha { get => color.a; set => color.a = value; }

        /// <summary>A plain estimate: half the font size a character, one font size a line.</summary>
        public Bounds textBounds
        {
            get
            {
                var lines = string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n');
                float width = 0f;
                foreach (var line in lines) width = System.Math.Max(width, line.Length * fontSize * 0.5f);
                return new Bounds(Vector3.zero, new Vector3(width, lines.Length * fontSize, 0f));
            }
        }
        public int sortingOrder;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
