/*
 * Shows a hand cursor while viewport move mode is on and swaps it to a grab texture during a pan.
 * Construct wires everything: it registers one HardwareCursor on CursorStack and subscribes to the
 * move-mode and pan events, and each handler then sets only that cursor's Active flag and Texture.
 * Teardown, run from OnDestroy, removes the cursor and detaches the handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity
{
    public class MoveModePointer : MonoBehaviour
    {
        [SerializeField] private Texture2D moveHand;
        [SerializeField] private Texture2D pointerHand;
        [SerializeField] private Texture2D grabHand;

        private ViewportSystem _viewportSystem;
        private Pan _pan;
        private HardwareCursor _panHardwareCursor;
        private Tangle.ITangleLogger _logger;

        private bool MoveModeEnabled => _viewportSystem.MoveMode;

        [Inject]
        public void Construct(ViewportSystem viewportSystem, Pan pan, Tangle.ITangleLogger logger)
        {
            _pan = pan;
            _viewportSystem = viewportSystem;
            _logger = logger;

            _viewportSystem.MoveModeChanged += SetMoveModePointerVisibility;

            // Add cursor
            _panHardwareCursor = new HardwareCursor();
            // The hotspot is the cursor's click point, offset from the texture's top-left corner.
            _panHardwareCursor.Hotspot = new Vector2(12, 3);

            CursorStack.Add(3, _panHardwareCursor);

            _pan.BeginPan += OnBeginDrag;
            _pan.EndPan += OnEndDrag;
        }

        public void Teardown()
        {
            CursorStack.Remove(_panHardwareCursor);

            // The guards let Teardown run without throwing when a reference is already gone during
            // destruction.
            if (_viewportSystem) _viewportSystem.MoveModeChanged -= SetMoveModePointerVisibility;

            if (_pan)
            {
                _pan.BeginPan -= OnBeginDrag;
                _pan.EndPan -= OnEndDrag;
            }

            _viewportSystem = null;
            _pan = null;
        }

        void OnDestroy()
        {
            Teardown();
        }

        private void SetMoveModePointerVisibility(bool isVisible)
        {
            _panHardwareCursor.Active = isVisible;
            // The texture is reset on every mode change, so turning move mode back on after a grab
            // shows the open hand again.
            _panHardwareCursor.Texture = moveHand;
        }

        private void OnBeginDrag()
        {
            // The cursor is left unchanged unless a pan is actually in progress.
            if (!_pan.IsPanning) return;
            _panHardwareCursor.Active = true;
            _panHardwareCursor.Texture = grabHand;
        }

        private void OnEndDrag()
        {
            // After a drag the cursor is hidden if move mode is off, since it was shown only for
            // the pan. Otherwise it stays visible and goes back to the move texture.
            if (!MoveModeEnabled)
            {
                _panHardwareCursor.Active = false;
            }
            else
            {
                _panHardwareCursor.Texture = moveHand;
            }
        }
    }
}
