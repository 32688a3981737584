/*
 * Displays one tooltip on a Unity UI canvas, starting hidden. It subscribes to the Changed event
 * of its current TooltipData and redraws the text, transparency and layout on each change.
 * SetPosition places it at a screen point and picks the pivot so the box grows away from the right
 * or top screen edge.
 */
using Tangle.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{

    public class TooltipUI : MonoBehaviour, ITooltip
    {
        private RectTransform rt => transform as RectTransform;
        
        [SerializeField] // [assigned manually]
        private TMPro.TMP_Text label;
        
        [SerializeField] // [assigned manually]
        private CanvasGroup canvasGroup;

        [SerializeField] // [assigned manually]
        private UnityEngine.UI.VerticalLayoutGroup verticalLayoutGroup;

        private TooltipData _tooltipData;

        private void Awake() 
            => Hide();

        private void OnDestroy()
        {
            if (!(_tooltipData is null))
                _tooltipData.Changed -= OnTooltipContentChanged;
        }

        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);

        public void SetContent(TooltipData tooltipData)
        {
            // For the same instance, keep the one existing subscription; otherwise move the
            // handler from the old data to the new data.
            if (_tooltipData == tooltipData)
                return;

            if (!(_tooltipData is null))
                _tooltipData.Changed -= OnTooltipContentChanged;

            _tooltipData = tooltipData;
            _tooltipData.Changed += OnTooltipContentChanged;
            
            // Applies the new content at once rather than waiting for its next Changed event.
            OnTooltipContentChanged(_tooltipData);
        }

        public void SetPosition(Float2 screenPosition)
        {
            // Setting the pivot before the position makes the screen point land on the chosen
            // corner.
            UpdatePivotAndLayoutFromPosition(screenPosition.AsVector2());
            this.transform.position = screenPosition.AsVector3();
        }

        private void UpdatePivotAndLayoutFromPosition(Vector2 position)
        {
            // Example: x=1800, width 200, Screen.width 1920 gives 2000>1920, so pivot x becomes 1
            // and the box extends left of the point.
            var shouldFlipX = position.x + rt.rect.width > Screen.width; // If going to right edge, flip horizontally
            var shouldFlipY = position.y + rt.rect.height > Screen.height; // If going to top edge, flip vertically

            verticalLayoutGroup.childAlignment = shouldFlipX ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
            rt.pivot = new Vector2(shouldFlipX ? 1f : 0f, shouldFlipY ? 1f : 0f);
        }

        private void OnTooltipContentChanged(TooltipData tooltipData)
        {
            // Null or empty text leaves the object active but fully transparent.
            canvasGroup.alpha = string.IsNullOrEmpty(tooltipData.Text) ? 0 : 1;
            label.SetText(tooltipData.Text);
            // The size is recalculated on the next layout pass, so the flip test in SetPosition
            // reads the size from the latest finished layout.
            UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(rt);
        }
    }
}
