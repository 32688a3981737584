/*
 * Scrolls a ScrollRect so that a toggle inside it comes into view when the toggle turns on. On
 * enable it looks for the ScrollRect among its parents and listens to the toggle only if one is
 * found. Each change stops a running scroll tween, and turning on computes a clamped content
 * position and tweens the content's anchored position there over the serialized duration.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using JalroLix.Core.Unity;
using UnityEngine.Events;

namespace Tangle.App.Unity
{
    public class FocusScrollViewToToggle : MonoBehaviour
    {
        [SerializeField]
        private Toggle toggle;

        [SerializeField]
        private float duration = 0.3f;

        private ScrollRect _scrollRect;
        private Tween _tween;

        private void OnEnable()
        {
            if (GetX.TryGetComponentInParent(this, out _scrollRect))
            {
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
            }
            else
            {
                Debug.LogWarning("Could not find scroll rect in parent. Scroll rect will not focus toggle when turned on.");
            }

        }
        private void OnDisable()
        {
            // Runs even when OnEnable found no ScrollRect; removing a listener that was never
            // added has no effect.
            toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }
        private void OnToggleValueChanged(bool isOn)
        {
            // Stopping the running tween keeps two tweens from moving the content at the same
            // time.
            if (_tween != null && _tween.IsActive() && _tween.IsPlaying())
            {
                _tween.Kill();
            }

            if (isOn)
            {
                RectTransform contentRectTransform = _scrollRect.content;
                RectTransform viewPortRectTransform = _scrollRect.viewport;
                RectTransform toggleRectTransform = transform as RectTransform;

                Vector2 contentPosInScrollRect = _scrollRect.transform.InverseTransformPoint(contentRectTransform.position);
                Vector2 togglePosInScrollRect = _scrollRect.transform.InverseTransformPoint(toggleRectTransform.position);
                // Content offset that would put the toggle at the content's own position, measured
                // in the scroll rect's space.
                Vector2 toggleDiffFromContent = contentPosInScrollRect - togglePosInScrollRect;

                // Center the pos to the center of the viewport
                toggleDiffFromContent.x += (viewPortRectTransform.rect.width / 2f) - (toggleRectTransform.rect.width / 2f);

                // Clamp the scroll position so it never goes outside the view.
                Vector2 maxPos = Vector2.zero;
                // Allowed range runs from 0 to minus the overflow: content 1000 wide in a 400
                // viewport gives x between -600 and 0.
                Vector2 minPos = -(contentRectTransform.rect.size - viewPortRectTransform.rect.size);
                Vector2 desiredContentPos = Vector2.Min(maxPos, Vector2.Max(toggleDiffFromContent, minPos));

                _tween = _scrollRect.content.DOAnchorPos(desiredContentPos, duration);
            }
        }
    }
}
