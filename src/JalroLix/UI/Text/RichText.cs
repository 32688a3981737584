namespace JalroLix.UI.Text {
    using System.Collections.Generic;

    /// <summary>
    /// Text with TextMeshPro rich-text tags, as markdown processing leaves it, plus the urls of its
    /// links: a link tag's id is the url's index in UrlInfo.
    /// </summary>
    public class RichText {
        public string Text { get; private set; } = string.Empty;
        public UrlInfo UrlInfo { get; } = new UrlInfo();

        public void Set(string text) => Text = text ?? string.Empty;
    }

    public class UrlInfo {
        readonly List<string> _urls = new();

        /// <summary>
        /// Records the url and returns its index, the id for its link tag.
        /// </summary>
        public int Add(string url) {
            _urls.Add(url);
            return _urls.Count - 1;
        }

        public bool TryGetUrl(int index, out string url) {
            url = index >= 0 && index < _urls.Count ? _urls[index] : null;
            return url != null;
        }

        public void Clear() => _urls.Clear();
    }
}
