/*
 * Contract for a step given rich text and markdown settings.
 */
namespace JalroLix.UI {
    using UI.Text;

    public interface IMarkdownPreprocessor {
        void Preprocess(RichText text, MarkdownSettings settings);
    }
}
