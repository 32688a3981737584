/*
 * Scales a RectTransform uniformly so it fits inside or covers its parent while keeping its aspect
 * ratio, and centers it there. It recomputes on enable, when its own rect changes size, when the
 * layout system calls it and when the mode is set, in the editor too.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tangle.UI
{
    [ExecuteAlways]
    public class ScaleToFit : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode
        {
            Fit,
            Fill,
        }

        [SerializeField] AspectMode _aspectMode;
        /// <summary>
        /// The mode that the content fitter uses to size the content.
        /// </summary>
        public AspectMode aspectMode { get { return _aspectMode; } set { _aspectMode = value; UpdateRectTransform(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRectTransform();
        }

        RectTransform rt => transform as RectTransform;

        protected override void OnDisable()
        {
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (enabled)
                UpdateRectTransform();
        }

        /// <summary>
        /// <para>Called by the layout system.</para>
        /// </summary>
        public void SetLayoutHorizontal()
        {
            UpdateRectTransform();
        }

        /// <summary>
        /// <para>Called by the layout system.</para>
        /// </summary>
        public void SetLayoutVertical()
        {
            UpdateRectTransform();
        }

        public void UpdateRectTransform()
        {
            // rect.size ignores localScale, so repeated updates do not compound the scale.
            Vector2 childSize = rt.rect.size;

            // A zero child size would divide by zero below.
            if (childSize.x == 0 || childSize.y == 0) return;

            RectTransform parentRt = rt.parent as RectTransform;

            if (parentRt == null) return;

            var parentSize = parentRt.rect.size;

            if (parentSize.x == 0 || parentSize.y == 0)
            {
                // A zero-sized parent hides the child by collapsing its scale.
                rt.localScale = Vector3.zero;
            }
            else
            {
                // Parent 800x600 over child 400x400 gives (2, 1.5); Fit takes 1.5 so the whole
                // child shows, Fill takes 2 so it covers the parent and overflows vertically.
                var ratio = parentSize / childSize;

                var scale = aspectMode switch
                {
                    AspectMode.Fit =>  Mathf.Min(ratio.x, ratio.y),
                    AspectMode.Fill => Mathf.Max(ratio.x, ratio.y),
                    _ => 1
                };

                transform.localScale = Vector3.one * scale;
                // Point anchors at the parent's center with zero offset put the pivot on the
                // parent's midpoint.
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
            }
        }
    }
}
