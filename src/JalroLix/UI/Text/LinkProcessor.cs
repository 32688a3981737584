namespace JalroLix.UI.Text {
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Turns markdown links "[text](url)" and bare http(s) urls into TextMeshPro link tags whose id
    /// is the url's index in the text's UrlInfo, when links are enabled in the settings.
    /// </summary>
    public class LinkProcessor : MarkdownProcessor {
        /// <summary>
        /// One pass over both forms, so a link's own text is not linked again. A bare url ends before
        /// whitespace, brackets or a tag, and trailing punctuation stays outside it.
        /// </summary>
        public static readonly Regex Expression = new Regex(@"\[([^\]]+)\]\(([^)\s]+)\)|https?://[^\s<>()\[\]]*[^\s<>()\[\].,;:!?'""]", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(200));

        public override void Process(RichText text, MarkdownSettings settings) {
            if (!settings.Link.Enabled) return;
            string markdown = text.Text;
            if (string.IsNullOrEmpty(markdown)) return;
            string rich = Expression.Replace(markdown, match => {
                bool bare = !match.Groups[2].Success;
                int index = text.UrlInfo.Add(bare ? match.Value : match.Groups[2].Value);
                return "<link=\"" + index + "\">" + (bare ? match.Value : match.Groups[1].Value) + "</link>";
            });
            text.Set(rich);
        }
    }
}
