/*
 * Text containing one clickable link whose style follows the pointer state. In Setup's format
 * string, {0} and {1} stand for the link's opening and closing markup, and any extra arguments
 * start at {2}. UpdateText rebuilds the text with the current style whenever hover or press
 * changes. A press over the link raises OnButtonPressed with the link id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Tangle.App.Unity {
    public class TextLinkButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerMoveHandler, IPointerUpHandler {

        [SerializeField] 
        private TextMeshProUGUI textMesh;

        private string _linkID;
        private string _textString;
        private bool _linkHover;
        private bool _textHover;
        private int _linkIndex;
        private const string STYLE_NORMAL = "<style=\"link\">";
        private const string STYLE_HOVER = "<style=\"link-hover\">";
        private const string STYLE_PRESSED = "<style=\"link-pressed\">";
        private const string STYLE_CLOSE = "</style>";
        private const string LINK_CLOSE = "</link>";
        private string _textPrefix;
        private string _textSuffix;

        private string LinkOpen => $"<link = {_linkID}>";
        
        private List<object> _textParams = new List<object>();
        private string _textStyle = STYLE_NORMAL;
        
        public event System.Action<string> OnButtonPressed;

        public void Setup(string text, string linkID, params object[] arguments) {
            // Two slots are reserved for the markup that UpdateText writes into indexes 0 and 1,
            // and caller arguments follow from index 2.
            _textParams.Add(_textPrefix);
            _textParams.Add(_textSuffix);
            _textString = text;
            _linkID = linkID;
            if (arguments != null)
                _textParams.AddRange(arguments);
            UpdateText();
        }

        private void UpdateText() {
            if (_textParams == null)
                return;
            _textParams[0] = LinkOpen + _textStyle;
            _textParams[1] = STYLE_CLOSE + LINK_CLOSE;
            // For example, text "Read {0}notes{1} for {2}" with id releaseNotes, argument 1.2 and
            // the normal style gives <link = releaseNotes><style="link">notes</style></link> for
            // 1.2.
            textMesh.text = string.Format(_textString, _textParams.ToArray());
        }

        public void OnPointerEnter(PointerEventData eventData) {
            _textHover = true;
        }

        public void OnPointerExit(PointerEventData eventData) {
            _textStyle = STYLE_NORMAL;
            _linkHover = false;
            _textHover = false;
            UpdateText();
        }

        public void OnPointerMove(PointerEventData eventData) {
            if (!_textHover)
                return;
            
            // FindIntersectingLink returns -1 when the pointer is over no link, which switches the
            // text back to the normal style.
            _linkIndex = TMP_TextUtilities.FindIntersectingLink(textMesh, eventData.position, null);
            _linkHover = !(_linkIndex == -1);
            _textStyle = _linkHover ? STYLE_HOVER : STYLE_NORMAL;
            UpdateText();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press counts only if the last pointer move was over the link, and the event fires
            // on press rather than on release.
            if(!_linkHover)
                return;
            
            _textStyle = STYLE_PRESSED;
            UpdateText();
            LinkClicked(_linkID);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _textStyle = STYLE_HOVER;
            UpdateText();
        }

        private void LinkClicked(string linkID) {
            OnButtonPressed?.Invoke(linkID);
        }
    }
}
