/*
 * Event-system interfaces for pointer events on links in markdown text: click passes the URL and
 * link info, enter passes the text component and link info, and exit passes only the pointer
 * event.
 */
namespace JalroLix.UI.Text {
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public interface IPointerClickLinkHandler : IEventSystemHandler {
        void OnPointerClickLink(PointerEventData eventData, string url, TMP_LinkInfo linkInfo);
    }

    public interface IPointerEnterLinkHandler : IEventSystemHandler {
        void OnPointerEnterLink(PointerEventData eventData, MarkdownText text, TMP_LinkInfo linkInfo);
    }

    public interface IPointerExitLinkHandler : IEventSystemHandler {
        void OnPointerExitLink(PointerEventData eventData);
    }
}
