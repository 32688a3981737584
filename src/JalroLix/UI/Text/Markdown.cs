namespace JalroLix.UI.Text {
    /// <summary>
    /// One markdown rule: rewrites the rich text in place when its feature is enabled.
    /// </summary>
    public abstract class MarkdownProcessor {
        public abstract void Process(RichText text, MarkdownSettings settings);
    }

    public static class Markdown {
        /// <summary>
        /// Links go first, so the urls they keep are not touched by the underline and strikethrough
        /// rules.
        /// </summary>
        static readonly MarkdownProcessor[] Processors = { new LinkProcessor(), new UnderlineProcessor(), new StrikethroughProcessor() };

        /// <summary>
        /// Renders the markdown into output (created when null), replacing its text and urls. Without
        /// settings the text is kept as it is.
        /// </summary>
        public static void Render(string markdown, ref RichText output, MarkdownSettings settings) {
            output ??= new RichText();
            output.UrlInfo.Clear();
            output.Set(markdown);
            if (settings == null) return;
            foreach (var processor in Processors)
                processor.Process(output, settings);
        }
    }
}
