/*
 * Rewrites double-underscore markdown spans as underline tags, in place, when the settings enable
 * underline.
 */
namespace JalroLix.UI.Text {
    using System;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public class UnderlineProcessor : MarkdownProcessor {
        /// <summary>
        /// A span must start the text or follow a character that is neither an underscore nor a
        /// letter, so "x__y__" is left alone while "(__y__)" becomes "(&lt;u&gt;y&lt;/u&gt;)";
        /// group 1 carries that leading character over.
        /// </summary>
        public static readonly Regex Expression = new Regex("(^|[^_a-z]{1})[_]{2}([^_]+)[_]{2}", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(200));

        public override void Process(RichText text, MarkdownSettings settings) {
            if (!settings.Underline.Enabled) return;
            string markdown = text.Text;
            if (string.IsNullOrEmpty(markdown)) return;
            string rich = Expression.Replace(markdown, match => match.Groups[1].Value + "<u>" + match.Groups[2].Value + "</u>");
            text.Set(rich);
        }
    }
}
