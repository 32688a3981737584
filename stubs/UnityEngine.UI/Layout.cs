// Stand-in for UnityEngine.UI layout (Unity UI package): ILayoutElement/ILayoutController, LayoutElement, the
// horizontal, vertical and grid layout groups, AspectRatioFitter, CanvasScaler and LayoutRebuilder. Layout is
// plain: groups stack their active children by preferred sizes (a LayoutElement's values win, text measures
// itself), with padding, spacing, alignment and force-expand. Dirty layouts are rebuilt at the canvas update.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// ILayoutElement here has only min and preferred sizes. Unity's interface also declares
    /// flexible sizes, layoutPriority and the CalculateLayoutInput methods, so nothing in this stub
    /// grows a child by flexible size.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    public static class LayoutRebuilder
    {
        static readonly List<RectTransform> s_Dirty = new List<RectTransform>();
        internal static bool s_Rebuilding;

        static LayoutRebuilder() => EngineLoop.ResetHandlers += () => s_Dirty.Clear();

        static bool Enabled(object c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        // Queues the topmost enclosing layout group (or the rect itself if it controls layout) for the next canvas update.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            while (root.parent is RectTransform parent && parent.GetComponents<ILayoutGroup>().Any(Enabled)) root = parent;
            if (root == rect && !rect.GetComponents<ILayoutController>().Any(Enabled)) return;
            if (!s_Dirty.Contains(root)) s_Dirty.Add(root);
            CanvasUpdateRegistry.Touch();
        }

        /// <summary>
        /// Only the set passes run here, horizontal and then vertical. Unity first runs the
        /// CalculateLayoutInput passes from the children up; this stub measures preferred sizes on
        /// demand instead.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            bool outer = s_Rebuilding;
            s_Rebuilding = true;
            try { Control(layoutRoot, 0); Control(layoutRoot, 1); }
            finally { s_Rebuilding = outer; }
        }

        internal static void RebuildDirty()
        {
            var roots = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var root in roots) if (root != null && root.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(root);
        }

        // Self controllers first, then groups, parents before children; a rect without controllers ends the walk.
        static void Control(RectTransform rect, int axis)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = rect.GetComponents<ILayoutController>().Where(Enabled).OrderBy(c => c is ILayoutSelfController ? 0 : 1).ToList();
            if (controllers.Count == 0) return;
            foreach (var c in controllers)
                if (axis == 0) c.SetLayoutHorizontal();
                else c.SetLayoutVertical();
            foreach (Transform child in rect) Control(child as RectTransform, axis);
        }

        // Unity's LayoutUtility.GetPreferredSize: the largest min or preferred size among the layout elements, where a
        // LayoutElement's set (non-negative) values override the others.
        internal static float GetPreferredSize(RectTransform rect, int axis)
        {
            float min = 0, preferred = 0, minOverride = -1, preferredOverride = -1;
            foreach (var e in rect.GetComponents<ILayoutElement>().Where(Enabled))
            {
                float m = axis == 0 ? e.minWidth : e.minHeight, p = axis == 0 ? e.preferredWidth : e.preferredHeight;
                if (e is LayoutElement) { if (m >= 0) minOverride = m; if (p >= 0) preferredOverride = p; }
                else { min = Mathf.Max(min, m); preferred = Mathf.Max(preferred, p); }
            }
            if (minOverride >= 0) min = minOverride;
            if (preferredOverride >= 0) preferred = preferredOverride;
            return Mathf.Max(min, preferred);
        }
    }

    /// <summary>
    /// There is no ignoreLayout, flexibleWidth, flexibleHeight or layoutPriority as on Unity's
    /// LayoutElement. A value set here always overrides the other elements on the rect, where Unity
    /// picks between them by priority.
    /// </summary>
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1;

        public float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
        public float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
        public float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
        public float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        void SetDirty() => LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }

        protected RectTransform rectTransform => (RectTransform)transform;
        protected List<RectTransform> rectChildren =>
            transform.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeInHierarchy).ToList();

        /// <summary>
        /// minWidth and minHeight are fixed at 0 in this stub. Unity's groups report their
        /// children's summed or largest minimum sizes plus padding.
        /// </summary>
        public virtual float minWidth => 0;
        public virtual float minHeight => 0;
        public abstract float preferredWidth { get; }
        public abstract float preferredHeight { get; }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); if (!LayoutRebuilder.s_Rebuilding) SetDirty(); }
        protected virtual void OnTransformChildrenChanged() => SetDirty();
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }

        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;

        // Where content of the given size starts on the axis, by padding and alignment.
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        // Places a child at pos (from the left or top edge) with the given size, anchored to the top-left corner.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            RectWrite.Anchors(rect, new Vector2(0, 1), new Vector2(0, 1));
            var sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            RectWrite.Size(rect, sizeDelta);
            var position = rect.anchoredPosition;
            position[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            RectWrite.AnchoredPosition(rect, position);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true, m_ChildControlWidth = true, m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set { m_ChildForceExpandHeight = value; SetDirty(); } }
        public bool childControlWidth { get => m_ChildControlWidth; set { m_ChildControlWidth = value; SetDirty(); } }
        public bool childControlHeight { get => m_ChildControlHeight; set { m_ChildControlHeight = value; SetDirty(); } }

        bool Controls(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        bool Expands(int axis) => axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
        float ChildSize(RectTransform child, int axis) => Controls(axis) ? LayoutRebuilder.GetPreferredSize(child, axis) : child.sizeDelta[axis];

        // Preferred size on the axis: children summed with spacing along the group's direction, the largest across it.
        protected float GetTotalPreferredSize(int axis, bool isVertical)
        {
            var sizes = rectChildren.Select(c => ChildSize(c, axis)).ToList();
            float total = isVertical == (axis == 1)
                ? sizes.Sum() + m_Spacing * Mathf.Max(0, sizes.Count - 1)
                : sizes.DefaultIfEmpty(0).Max();
            return total + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var children = rectChildren;
            float size = rectTransform.rect.size[axis];
            float padding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            if (isVertical != (axis == 1))
            {
                float inner = size - padding;
                foreach (var child in children)
                {
                    float childSize = Controls(axis) ? (Expands(axis) ? inner : Mathf.Min(ChildSize(child, axis), inner)) : child.sizeDelta[axis];
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, childSize), childSize);
                }
                return;
            }
            float pos = axis == 0 ? m_Padding.left : m_Padding.top;
            // Children keep their preferred sizes when the group is smaller than their total, so
            // they overflow it. Unity shrinks controlled children toward their minimum sizes. Any
            // surplus is split equally here rather than by flexible size.
            float surplus = size - GetTotalPreferredSize(axis, isVertical), extra = 0;
            if (surplus > 0 && children.Count > 0)
            {
                if (Expands(axis)) extra = surplus / children.Count;
                else pos = GetStartOffset(axis, GetTotalPreferredSize(axis, isVertical) - padding);
            }
            foreach (var child in children)
            {
                float childSize = ChildSize(child, axis), cell = childSize + extra;
                if (Controls(axis)) SetChildAlongAxis(child, axis, pos, cell);
                else SetChildAlongAxis(child, axis, pos + (cell - childSize) * GetAlignmentOnAxis(axis), childSize);
                pos += cell + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => GetTotalPreferredSize(0, false);
        public override float preferredHeight => GetTotalPreferredSize(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredWidth => GetTotalPreferredSize(0, true);
        public override float preferredHeight => GetTotalPreferredSize(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    // Cells fill rows from the upper left; the column count is fixed, follows a fixed row count, or fits the width.
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// There are no startCorner or startAxis settings as in Unity's grid, so the fill order
        /// cannot be changed.
        /// </summary>
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100), m_Spacing;
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get => m_Constraint; set { m_Constraint = value; SetDirty(); } }
        public int constraintCount { get => m_ConstraintCount; set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        int Columns(int count, bool preferred)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            if (preferred) return Mathf.CeilToInt(Mathf.Sqrt(count));
            float width = rectTransform.rect.width - m_Padding.horizontal;
            return Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
        }

        float Extent(int cells, int axis) => cells * m_CellSize[axis] + Mathf.Max(0, cells - 1) * m_Spacing[axis];

        public override float preferredWidth => Extent(Columns(rectChildren.Count, true), 0) + m_Padding.horizontal;

        public override float preferredHeight
        {
            get
            {
                int count = rectChildren.Count;
                return Extent(Mathf.CeilToInt(count / (float)Mathf.Max(1, Columns(count, false)) - 0.001f), 1) + m_Padding.vertical;
            }
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        void SetCells(int axis)
        {
            var children = rectChildren;
            if (children.Count == 0) return;
            int columns = Mathf.Clamp(Columns(children.Count, false), 1, children.Count);
            int rows = Mathf.CeilToInt(children.Count / (float)columns - 0.001f);
            float start = GetStartOffset(axis, Extent(axis == 0 ? columns : rows, axis));
            for (int i = 0; i < children.Count; i++)
            {
                int cell = axis == 0 ? i % columns : i / columns;
                SetChildAlongAxis(children[i], axis, start + cell * (m_CellSize[axis] + m_Spacing[axis]), m_CellSize[axis]);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1;

        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; UpdateRect(); } }

        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }
        protected override void OnRectTransformDimensionsChange() => UpdateRect();
        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); UpdateRect(); }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        void UpdateRect()
        {
            if (!IsActive()) return;
            var rt = (RectTransform)transform;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: SetSize(rt, RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio); break;
                case AspectMode.HeightControlsWidth: SetSize(rt, RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (!(rt.parent is RectTransform parent)) break;
                    var parentSize = parent.rect.size;
                    RectWrite.Anchors(rt, Vector2.zero, Vector2.one);
                    RectWrite.AnchoredPosition(rt, Vector2.zero);
                    var sizeDelta = Vector2.zero;
                    if ((parentSize.y * m_AspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent)) sizeDelta.y = parentSize.x / m_AspectRatio - parentSize.y;
                    else sizeDelta.x = parentSize.y * m_AspectRatio - parentSize.x;
                    RectWrite.Size(rt, sizeDelta);
                    break;
            }
        }

        static void SetSize(RectTransform rt, RectTransform.Axis axis, float size)
        {
            if (!Mathf.Approximately(rt.rect.size[(int)axis], size)) rt.SetSizeWithCurrentAnchors(axis, size);
        }
    }

    /// <summary>
    /// Only a constant scale factor is applied. Unity's other UI scale modes (scaling with screen
    /// size by reference resolution, constant physical size) and referencePixelsPerUnit are absent.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_ScaleFactor = 1;

        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected override void OnDisable() { GetComponent<Canvas>().scaleFactor = 1; base.OnDisable(); }
        void Handle() { if (IsActive()) GetComponent<Canvas>().scaleFactor = m_ScaleFactor; }
    }
}
