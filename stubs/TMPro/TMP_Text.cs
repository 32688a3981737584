// Stand-in for TextMesh Pro's text (TMPro, Unity package): TMP_Text and TextMeshProUGUI with the text preprocessor
// (TMP 3.2+: applied to the text when it is set or re-parsed), rich-text tags stripped for display, <link> spans
// recorded, and a plain measure for layout: each character is half the font size wide, each line 1.2 font sizes
// high, wrapped at word boundaries to the rect's width when wrapping is on. TMP_TextUtilities.FindIntersectingLink
// maps a screen point onto that layout (text laid out from the rect's upper-left corner).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : ScriptableObject { }

    public interface ITextPreprocessor
    {
        string PreprocessText(string text);
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string m_Id, m_Text;

        public string GetLinkID() => m_Id ?? string.Empty;
        public string GetLinkText() => m_Text ?? string.Empty;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        /// <summary>
        /// This pattern strips any tag-shaped text, whether or not the tag is known. TextMesh Pro
        /// removes only the rich-text tags it recognises and shows other angle-bracket text as
        /// written.
        /// </summary>
        static readonly Regex s_Tag = new Regex(@"<(/?)([#a-zA-Z][\w-]*)\s*(?:=\s*""?([^"">]*)""?)?[^<>]*>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        ITextPreprocessor m_TextPreprocessor;
        string m_Visible;
        readonly List<TMP_LinkInfo> m_Links = new List<TMP_LinkInfo>();
        readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                Parse();
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public ITextPreprocessor textPreprocessor { get => m_TextPreprocessor; set { m_TextPreprocessor = value; m_Visible = null; SetVerticesDirty(); } }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        /// <summary>
        /// Style flags are only stored here and change neither the visible text nor the measure.
        /// TextMesh Pro applies them: for example, UpperCase changes the letters shown and Bold
        /// widens them.
        /// </summary>
        public FontStyles fontStyle { get => m_fontStyle; set { m_fontStyle = value; SetVerticesDirty(); } }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set { m_TextWrappingMode = value; SetVerticesDirty(); SetLayoutDirty(); } }
        /// <summary>
        /// The mode is only stored here, so overflowing text is never cut or given an ellipsis.
        /// TextMesh Pro does both when it builds the mesh.
        /// </summary>
        public TextOverflowModes overflowMode { get => m_overflowMode; set { m_overflowMode = value; SetVerticesDirty(); } }

        protected override void OnEnable() { m_Visible = null; base.OnEnable(); }

        // The displayed text: the source run through the preprocessor, rich-text tags stripped, links recorded.
        string Visible => m_Visible ?? Parse();

        string Parse()
        {
            var source = m_text ?? string.Empty;
            if (m_TextPreprocessor != null) source = m_TextPreprocessor.PreprocessText(source);
            var visible = new StringBuilder();
            m_Links.Clear();
            int last = 0, linkStart = -1;
            string linkId = null;
            foreach (Match tag in s_Tag.Matches(source))
            {
                visible.Append(source, last, tag.Index - last);
                last = tag.Index + tag.Length;
                if (!tag.Groups[2].Value.Equals("link", System.StringComparison.OrdinalIgnoreCase)) continue;
                if (tag.Groups[1].Length == 0) { linkStart = visible.Length; linkId = tag.Groups[3].Value.Trim(); }
                else if (linkStart >= 0)
                {
                    m_Links.Add(new TMP_LinkInfo
                    {
                        textComponent = this, linkTextfirstCharacterIndex = linkStart, linkTextLength = visible.Length - linkStart,
                        m_Id = linkId, m_Text = visible.ToString(linkStart, visible.Length - linkStart)
                    });
                    linkStart = -1;
                }
            }
            visible.Append(source, last, source.Length - last);
            return m_Visible = visible.ToString();
        }

        internal override void Rebuild() => Parse();

        float CharWidth => m_fontSize * 0.5f;
        float LineHeight => m_fontSize * 1.2f;
        bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        // Lines as (first character, length), each paragraph wrapped at the last space that fits the width.
        List<(int start, int length)> Lines(bool wrap)
        {
            var visible = Visible;
            var lines = new List<(int, int)>();
            if (visible.Length == 0) return lines;
            float width = rectTransform.rect.width;
            int perLine = wrap && width > 0 ? Mathf.Max(1, Mathf.FloorToInt(width / CharWidth + 0.001f)) : int.MaxValue;
            for (int start = 0; ;)
            {
                int end = visible.IndexOf('\n', start);
                if (end < 0) end = visible.Length;
                while (end - start > perLine)
                {
                    int cut = visible.LastIndexOf(' ', start + perLine, perLine);
                    if (cut > start) { lines.Add((start, cut - start)); start = cut + 1; }
                    else { lines.Add((start, perLine)); start += perLine; }
                }
                lines.Add((start, end - start));
                if (end >= visible.Length) return lines;
                start = end + 1;
            }
        }

        float TextWidth(List<(int start, int length)> lines)
        {
            int longest = 0;
            foreach (var line in lines) longest = Mathf.Max(longest, line.length);
            return longest * CharWidth;
        }

        public float minWidth => 0;
        public float minHeight => 0;
        public virtual float preferredWidth => TextWidth(Lines(false));
        public virtual float preferredHeight => Lines(Wraps).Count * LineHeight;

        public bool isTextOverflowing => preferredHeight > rectTransform.rect.height + 0.01f;

        public bool isTextTruncated =>
            (m_overflowMode == TextOverflowModes.Ellipsis || m_overflowMode == TextOverflowModes.Truncate)
            && (isTextOverflowing || (!Wraps && preferredWidth > rectTransform.rect.width + 0.01f));

        /// <summary>
        /// This is filled afresh on every read, with line and link data only. TextMesh Pro fills
        /// textInfo, including per-character data, when it generates the mesh.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                m_TextInfo.textComponent = this;
                m_TextInfo.lineCount = Lines(Wraps).Count;
                m_TextInfo.linkCount = m_Links.Count;
                m_TextInfo.linkInfo = m_Links.ToArray();
                return m_TextInfo;
            }
        }

        public TMP_TextInfo GetTextInfo(string text)
        {
            this.text = text;
            return textInfo;
        }

        // The index of the visible character at a local point, or -1.
        internal int CharacterAt(Vector2 local)
        {
            var r = rectTransform.rect;
            var lines = Lines(Wraps);
            int row = Mathf.FloorToInt((r.max.y - local.y) / LineHeight), column = Mathf.FloorToInt((local.x - r.min.x) / CharWidth);
            if (row < 0 || row >= lines.Count || column < 0 || column >= lines[row].length) return -1;
            return lines[row].start + column;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out var local)) return -1;
            int character = text.CharacterAt(local);
            var info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength) return i;
            }
            return -1;
        }
    }
}
