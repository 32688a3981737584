// Stand-in for TextMesh Pro's TMP_InputField (TMPro, Unity package): text with onValueChanged (also when set from
// code, as in TMP), focus through selection and a left click (onSelect/onDeselect, Activate/DeactivateInputField,
// onEndEdit), caret and selection with onTextSelection/onEndTextSelection, and typing through the stand-in hook
// TypeText, each typed character passing onValidateInput and the character limit; Enter submits single-line fields.
// The text component shows the text inside the text viewport; the placeholder shows while the text is empty. As in
// TMP, setting the text component or the line type wraps the text component's words only for a multi-line field.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ILayoutElement, IPointerClickHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected LineType m_LineType;
        [SerializeField] protected int m_CharacterLimit, m_LineLimit;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent(), m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent(), m_OnDeselect = new SelectionEvent();
        [SerializeField] TextSelectionEvent m_OnTextSelection = new TextSelectionEvent(), m_OnEndTextSelection = new TextSelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        int m_Anchor, m_Focus;
        bool m_AllowInput, m_WasCanceled;
        string m_OriginalText = "";

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; SetTextComponentWrapMode(); UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public LineType lineType { get => m_LineType; set { m_LineType = value; SetTextComponentWrapMode(); } }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = value; }
        public int lineLimit { get => m_LineLimit; set => m_LineLimit = value; }
        public SubmitEvent onEndEdit => m_OnEndEdit;
        public SubmitEvent onSubmit => m_OnSubmit;
        public SelectionEvent onSelect => m_OnSelect;
        public SelectionEvent onDeselect => m_OnDeselect;
        public TextSelectionEvent onTextSelection => m_OnTextSelection;
        public TextSelectionEvent onEndTextSelection => m_OnEndTextSelection;
        public OnChangeEvent onValueChanged => m_OnValueChanged;
        public OnValidateInput onValidateInput { get; set; }
        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value ?? "";
                m_Anchor = Mathf.Min(m_Anchor, m_Text.Length);
                m_Focus = Mathf.Min(m_Focus, m_Text.Length);
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
        }

        public int caretPosition { get => m_Focus; set => SetSelection(value, value); }

        public float minWidth => 0;
        public float minHeight => 0;
        public float preferredWidth => m_TextComponent != null ? m_TextComponent.preferredWidth : 0;
        public float preferredHeight => m_TextComponent != null ? m_TextComponent.preferredHeight : 0;

        void SetTextComponentWrapMode()
        {
            if (m_TextComponent != null) m_TextComponent.textWrappingMode = multiLine ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        // Moves the caret (focus) and selection anchor; a selection appearing or going away is reported.
        void SetSelection(int anchor, int focus)
        {
            bool had = m_Anchor != m_Focus;
            m_Anchor = Mathf.Clamp(anchor, 0, m_Text.Length);
            m_Focus = Mathf.Clamp(focus, 0, m_Text.Length);
            bool has = m_Anchor != m_Focus;
            if (has && !had) m_OnTextSelection.Invoke(m_Text, m_Anchor, m_Focus);
            else if (had && !has) m_OnEndTextSelection.Invoke(m_Text, m_Anchor, m_Focus);
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        // Takes keyboard focus: selects this object in the event system and selects all text.
        public void ActivateInputField()
        {
            if (m_TextComponent == null || m_AllowInput || !IsActive() || !IsInteractable()) return;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            if (m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            SetSelection(0, m_Text.Length);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled) text = m_OriginalText;
            SetSelection(0, 0);
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        // A left click gives the field the keyboard, also when it is still the selected object.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        // Stand-in hook: types into the focused field as a keyboard would. '\b' is Backspace, '\u001b' Escape (restores
        // the text from activation), '\n' Enter (submits and deactivates unless lineType is MultiLineNewline, where it
        // is typed like any character); typed characters pass onValidateInput ('\0' drops them) and the limit.
        public void TypeText(string characters)
        {
            foreach (char typed in characters)
            {
                if (!m_AllowInput) return;
                int start = Mathf.Min(m_Anchor, m_Focus), length = Math.Abs(m_Focus - m_Anchor);
                if (typed == '\u001b') { m_WasCanceled = true; DeactivateInputField(); }
                else if (typed == '\b') { if (length > 0) Edit(start, length, ""); else if (start > 0) Edit(start - 1, 1, ""); }
                else if (typed == '\n' && m_LineType != LineType.MultiLineNewline) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); }
                else
                {
                    char c = onValidateInput != null ? onValidateInput(m_Text, start, typed) : typed;
                    if (c == '\0') continue;
                    start = Mathf.Min(Mathf.Min(m_Anchor, m_Focus), m_Text.Length);
                    length = Mathf.Min(Math.Abs(m_Focus - m_Anchor), m_Text.Length - start);
                    if (m_CharacterLimit > 0 && m_Text.Length - length >= m_CharacterLimit) continue;
                    Edit(start, length, c.ToString());
                }
            }
        }

        void Edit(int start, int length, string insert)
        {
            m_Text = m_Text.Remove(start, length).Insert(start, insert);
            SetSelection(start + insert.Length, start + insert.Length);
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }
    }
}
