namespace JalroLix.UI.Text {
    using TMPro;
    using UnityEngine.EventSystems;

    public static class TMP_TextEx {
        /// <summary>
        /// The link under the pointer, hit-tested through the camera of the raycast that found the
        /// text (none for an overlay canvas).
        /// </summary>
        public static bool PointerOverLink(TMP_Text text, PointerEventData eventData, out TMP_LinkInfo linkInfo) {
            int index = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, eventData.enterEventCamera);
            linkInfo = index >= 0 ? text.textInfo.linkInfo[index] : default;
            return index >= 0;
        }
    }
}
