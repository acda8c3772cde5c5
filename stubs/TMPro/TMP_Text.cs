// Stand-in for TextMeshPro's text components, input field and font asset (TextMeshPro package, not available from a registry).
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : Graphic
    {
        static readonly Regex Tags = new Regex("<[^<>]*>");

        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public bool isRightToLeftText { get; set; }

        string[] Lines => Tags.Replace(text ?? "", "").Split('\n');
        /// <summary>
        /// The size is a rough guess from character count and font size, one half of the font size
        /// per character and 1.2 per line; TextMeshPro measures the real glyphs of the font asset.
        /// </summary>
        public float preferredWidth => Lines.Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => (string.IsNullOrEmpty(text) ? 0 : Lines.Length) * fontSize * 1.2f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
    }
}
