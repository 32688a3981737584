/*
 * Shows a RectTransform as the visible box while a BoxSelection drag is active. It subscribes to
 * the selection's mode and rectangle events in Awake and unsubscribes in OnDestroy, and does
 * nothing if no BoxSelection is assigned.
 */
using UnityEngine;

namespace Tangle.App.Unity.Entities.Controls
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class BoxSelectionGraphic : MonoBehaviour
    {
        [SerializeField] private BoxSelection boxSelection;
        [SerializeField] private RectTransform graphic;

        private void Awake()
        {
            if (boxSelection == null) return;
            boxSelection.OnSelectionModeChanged += OnSelectionModeChanged;
            boxSelection.OnSelectionRectChanged += OnSelectionRectChanged;
        }

        private void OnDestroy()
        {
            if (boxSelection == null) return;
            boxSelection.OnSelectionModeChanged -= OnSelectionModeChanged;
            boxSelection.OnSelectionRectChanged -= OnSelectionRectChanged;
        }

        private void OnSelectionRectChanged(Rect rect)
        {
            // The rect is in world units, so its center becomes the world position and its size is
            // applied along the current anchors.
            graphic.position = rect.center;
            graphic.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.size.x);
            graphic.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.size.y);
        }

        private void OnSelectionModeChanged(BoxSelectionMode mode)
        {
            graphic.gameObject.SetActive(mode != BoxSelectionMode.None);
        }
    }
}
