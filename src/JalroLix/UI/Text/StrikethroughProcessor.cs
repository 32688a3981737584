/*
 * Rewrites double-tilde markdown spans as strikethrough tags, in place, when the settings enable
 * strikethrough.
 */
namespace JalroLix.UI.Text {
    using System;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public class StrikethroughProcessor : MarkdownProcessor {
        /// <summary>
        /// A span must start the text or follow a character that is neither a tilde nor a letter,
        /// so "a~~b~~" is left alone while " ~~b~~" becomes " &lt;s&gt;b&lt;/s&gt;"; group 1
        /// carries that leading character over.
        /// </summary>
        public static readonly Regex Expression = new Regex("(^|[^~a-z]{1})[~]{2}([^~]+)[~]{2}", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(200));

        public override void Process(RichText text, MarkdownSettings settings) {
            if (!settings.Strikethrough.Enabled) return;
            string markdown = text.Text;
            if (string.IsNullOrEmpty(markdown)) return;
            string rich = Expression.Replace(markdown, match => match.Groups[1].Value + "<s>" + match.Groups[2].Value + "</s>");
            text.Set(rich);
        }
    }
}
