// Stand-in for UnityEngine.UI.Slider and ScrollRect (Unity UI package). A slider's value follows the pointer along
// its rect from left to right, its fill and handle following the value; a scroll rect moves its content by drags
// and scroll-wheel deltas, held inside the viewport (clamped, without elastic bounce or inertia), and reads and sets
// its normalized position.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The slider always runs left to right. It has no direction, wholeNumbers or normalizedValue
    /// as Unity's Slider does.
    /// </summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        [SerializeField] RectTransform m_FillRect, m_HandleRect;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }
        public SliderEvent onValueChanged => m_OnValueChanged;
        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            m_OnValueChanged.Invoke(v);
        }

        // The fill runs from the left end to the value; the handle stands at the value.
        void UpdateVisuals()
        {
            float n = m_MaxValue > m_MinValue ? (m_Value - m_MinValue) / (m_MaxValue - m_MinValue) : 0;
            if (m_FillRect) (m_FillRect.anchorMin, m_FillRect.anchorMax) = (Vector2.zero, new Vector2(n, 1));
            if (m_HandleRect) (m_HandleRect.anchorMin, m_HandleRect.anchorMax) = (new Vector2(n, 0), new Vector2(n, 1));
        }

        /// <summary>
        /// The pointer is mapped across the slider's own rect, and pressing on the handle jumps the
        /// value to the pointer. Unity measures along the handle's container and keeps the grab
        /// offset when the handle itself is pressed.
        /// </summary>
        void UpdateDrag(PointerEventData eventData)
        {
            var rt = (RectTransform)transform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out var local)) return;
            var r = rt.rect;
            if (r.width > 0) value = Mathf.Lerp(m_MinValue, m_MaxValue, (local.x - r.min.x) / r.width);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
    }

    /// <summary>
    /// There is no onValueChanged event, scrollbar link, movement type or scrollSensitivity as on
    /// Unity's ScrollRect. velocity is only stored and zeroed, never applied to the content.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        Vector2 m_PointerStart, m_ContentStart;
        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public Vector2 velocity { get; set; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // The content's rect in the view's space.
        Rect ContentBounds()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 a = viewRect.InverseTransformPoint(corners[0]), b = viewRect.InverseTransformPoint(corners[2]);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        float GetNormalized(int axis)
        {
            var content = ContentBounds();
            var view = viewRect.rect;
            float hidden = content.size[axis] - view.size[axis];
            if (hidden <= 0) return view.min[axis] > content.min[axis] ? 1 : 0;
            return (view.min[axis] - content.min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            var content = ContentBounds();
            var view = viewRect.rect;
            float hidden = content.size[axis] - view.size[axis];
            var position = m_Content.anchoredPosition;
            position[axis] += view.min[axis] - value * hidden - content.min[axis];
            RectWrite.AnchoredPosition(m_Content, position);
        }

        // Moves the content to the anchored position, along the enabled axes, kept from leaving gaps in the view.
        void MoveContent(Vector2 position)
        {
            var current = m_Content.anchoredPosition;
            var content = ContentBounds();
            var view = viewRect.rect;
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? m_Horizontal : m_Vertical)) { position[axis] = current[axis]; continue; }
                float delta = position[axis] - current[axis];
                float min = content.min[axis] + delta, max = content.max[axis] + delta;
                if (content.size[axis] <= view.size[axis]) position[axis] = current[axis];
                else if (min > view.min[axis]) position[axis] -= min - view.min[axis];
                else if (max < view.max[axis]) position[axis] += view.max[axis] - max;
            }
            RectWrite.AnchoredPosition(m_Content, position);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStart)) return;
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var local))
                MoveContent(m_ContentStart + (local - m_PointerStart));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        // An upward wheel delta (positive y) moves the content down, showing what lies above.
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = new Vector2(data.scrollDelta.x, -data.scrollDelta.y);
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            MoveContent(m_Content.anchoredPosition + delta);
        }
    }
}
