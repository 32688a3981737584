/*
 * Raises onClickOff when a click starts outside this RectTransform and outside every entry in
 * otherElements. Whether the press is outside is decided and stored when the click starts, and the
 * event fires on the click's performed phase. Each instance owns its own TangleActions, which is
 * enabled and subscribed while the component is enabled and disposed with it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Tangle.UI
{
    /// <summary>
    /// Trigger an Event when the user clicks outside the GameObject;
    /// </summary>
    public class ClickOffEvent : MonoBehaviour
    {
        /// <summary>
        /// These are other rectTransforms that will also be considered "on" the click area.
        /// </summary>
        public RectTransform[] otherElements;

        /// <summary>
        /// Where to invoke events that occur on this user interaction.
        /// </summary>
        public UnityEvent onClickOff;

        private TangleActions _actions;

        private void Awake() => _actions = new TangleActions();

        private void OnDestroy() => _actions.Dispose();

        private void OnEnable()
        {
            _actions.Enable();
            _actions.UI.Click.started += OnClickStarted;
            _actions.UI.Click.performed += OnClickPerformed;
        }

        private void OnDisable()
        {
            _actions.UI.Click.started -= OnClickStarted;
            _actions.UI.Click.performed -= OnClickPerformed;
            _actions.Disable();
        }

        private bool _pressedOff;

        private void OnClickStarted(InputAction.CallbackContext ctx)
        {
            Vector2 screenPoint = _actions.UI.Point.ReadValue<Vector2>();
            var thisTransform = transform as RectTransform;
            bool isOverlay = false;
            // isOverlay is set when any Canvas on this object or its parents renders in world
            // space.
            var canvases = thisTransform.GetComponentsInParent<Canvas>();
            if (canvases.Any(canvas => canvas.renderMode == RenderMode.WorldSpace))
            {
                isOverlay = true;
            }

            if (isOverlay)
            {
                // World-space canvases are tested through Camera.main: the point is turned into
                // this object's local space and compared with its rect, and otherElements are
                // tested against that same local point.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(thisTransform, screenPoint, Camera.main, out Vector2 localPoint);
                if (thisTransform.rect.Contains(localPoint))
                {
                    _pressedOff = false;
                }
                else if (otherElements.Any(other => other.rect.Contains(localPoint)))
                {
                    _pressedOff = false;
                }
                else _pressedOff = true;
            }
            else
            {
                // No camera is passed here, which is how RectTransformUtility handles Screen Space
                // - Overlay canvases.
                if (RectTransformUtility.RectangleContainsScreenPoint(thisTransform, screenPoint))
                {
                    _pressedOff = false;
                }
                else if (otherElements.Any(other => RectTransformUtility.RectangleContainsScreenPoint(other, screenPoint)))
                {
                    _pressedOff = false;
                }
                else _pressedOff = true;
            }
        }

        private void OnClickPerformed(InputAction.CallbackContext ctx)
        {
            // A press that started off the element fires the event even if the release lands on
            // the element.
            if (_pressedOff) onClickOff.Invoke();
        }
    }
}
