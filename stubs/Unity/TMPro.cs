// Stand-in for TextMeshPro (TMPro): TextMeshProUGUI, TMP_FontAsset, TMP_Settings, TMP_InputField and the
// alignment and overflow options. It is a stand-in: text is held, never laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, TopRight = 260, BottomLeft = 1025, Bottom = 1026, Center = 514 }

    public enum TextOverflowModes { Ellipsis = 1 }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public class TextMeshProUGUI : MaskableGraphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMax { get; set; }
        public float fontSizeMin { get; set; }
        public void ForceMeshUpdate() { }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; }
        public TextMeshProUGUI textComponent { get; set; }
    }
}
