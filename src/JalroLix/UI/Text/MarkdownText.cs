/*
 * Installs itself as the text preprocessor while enabled, so each text set is rendered from
 * markdown into rich text plus a table of link URLs. Pointer callbacks find the link under the
 * pointer and broadcast enter, exit and click link events carrying the link's URL.
 */
namespace JalroLix.UI.Text {
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// A text that renders its markdown and tells the link handlers on it or its parents when the
    /// pointer enters, leaves or clicks one of its links.
    /// </summary>
    public class MarkdownText : TextMeshProUGUI, ITextPreprocessor, IPointerMoveHandler, IPointerExitHandler, IPointerClickHandler {
        [SerializeField] MarkdownSettings markdownSettings;

        /// <summary>
        /// Reused on every render; its UrlInfo holds the links of the last processed text, which
        /// TryGetUrl depends on.
        /// </summary>
        RichText _rendered = new RichText();
        string _hoveredLinkId;

        protected override void OnEnable() {
            base.OnEnable();
            textPreprocessor = this;
        }

        protected override void OnDisable() {
            // Cleared only if it is still this object, so a preprocessor assigned by other code is
            // kept.
            if (textPreprocessor == this) textPreprocessor = null;
            base.OnDisable();
        }

        public string PreprocessText(string text) {
            Markdown.Render(text, ref _rendered, markdownSettings);
            return _rendered.Text;
        }

        public bool TryGetUrl(TMP_LinkInfo linkInfo, out string url) {
            url = null;
            // Link ids are decimal indices into UrlInfo; a non-numeric id or an unknown index
            // returns false with url null.
            return int.TryParse(linkInfo.GetLinkID(), out int index) && _rendered.UrlInfo.TryGetUrl(index, out url);
        }

        public void OnPointerMove(PointerEventData eventData) {
            bool over = TMP_TextEx.PointerOverLink(this, eventData, out TMP_LinkInfo linkInfo);
            string linkId = over ? linkInfo.GetLinkID() : null;
            // Events fire only when the hovered link id changes. Moving from link A to link B
            // sends an exit for A and then an enter for B.
            if (linkId == _hoveredLinkId) return;
            OnPointerExit(eventData);
            _hoveredLinkId = linkId;
            if (over) Events.Notify<IPointerEnterLinkHandler>(gameObject, handler => handler.OnPointerEnterLink(eventData, this, linkInfo));
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (_hoveredLinkId == null) return;
            _hoveredLinkId = null;
            Events.Notify<IPointerExitLinkHandler>(gameObject, handler => handler.OnPointerExitLink(eventData));
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (!TMP_TextEx.PointerOverLink(this, eventData, out TMP_LinkInfo linkInfo)) return;
            // The result is ignored, so click handlers can receive a null url.
            TryGetUrl(linkInfo, out string url);
            Events.Notify<IPointerClickLinkHandler>(gameObject, handler => handler.OnPointerClickLink(eventData, url, linkInfo));
        }
    }
}
