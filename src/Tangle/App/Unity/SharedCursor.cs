/*
 * Positions one user's cursor on screen. The local cursor follows the mouse each frame and writes
 * its world position back into the cursor state. A remote cursor converts the state's world
 * position into a screen target and eases toward it, snapping there when the viewport changes or
 * the cursor becomes visible. Setup also configures a CursorUI on the same object if one is
 * present, and Teardown undoes the subscriptions made here.
 */
using System;
using Tangle.PersistentData;
using Tangle.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Tangle.App.Unity
{
    public class SharedCursor : MonoBehaviour
    {
        private float _cursorSmoothing = 28;
        
        private ITangleLogger _logger;
        
        private ICursorState _cursorState;
        private Viewport _viewport;
        
        private CursorUI _cursorUI;
        private Camera _camera;
        private bool _isLocal;
        
        private Vector3 _targetPosition;

        public void Setup(ICursorState cursorState, bool isLocal,
            MemberProfileDirectory memberProfileDirectory, PersistentDataStore persistentDataStore,
            Viewport viewport, ITangleLogger logger)
        {
            _cursorState = cursorState;
            _viewport = viewport;
            _camera = Camera.main;
            _isLocal = isLocal;
            _logger = logger;


            // CursorUI is optional; without it only the position logic runs.
            if (TryGetComponent(out _cursorUI))
                _cursorUI.Setup(cursorState, memberProfileDirectory, persistentDataStore, _isLocal, _logger);

            _cursorState.IsVisibleChanged += OnVisibilityChanged;
            _cursorState.PositionChanged += OnPositionChanged;
            _viewport.ViewportChanged += OnViewChanged;

            // Seeds the target from the current position. For the local cursor this returns
            // without effect.
            OnPositionChanged(cursorState, _cursorState.Position);
        }
        
        public void Teardown()
        {
            if (_cursorUI)
            {
                _cursorUI.Teardown();
                _cursorUI = null;
            }

            if (_cursorState is not null)
            {
                _cursorState.IsVisibleChanged -= OnVisibilityChanged;
                _cursorState.PositionChanged -= OnPositionChanged;
                _cursorState = null;
            }

            if (_viewport)
            {
                _viewport.ViewportChanged -= OnViewChanged;
                _viewport = null;
            }
        }

        private void LateUpdate()
        {
            // Nothing moves while hidden or after Teardown has cleared the state.
            if (_cursorState is null || !_cursorState.IsVisible) return;
            
            if (_isLocal) MoveLocalMouse(); 
            else SmoothCursorMovement();
        }

        private void OnPositionChanged(ICursorState cursorState, Float3 position)
        {
            if (_isLocal) return;
            
            _targetPosition = _camera.WorldToScreenPoint(position.AsVector3());
        }

        private void MoveLocalMouse()
        {
            transform.position = UnityEngine.Input.mousePosition;
            // Assigning Position publishes the local pointer, in world space, to the shared cursor
            // state.
            var worldPoint = _camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
            _cursorState.Position = worldPoint.AsFloat3();
        }

        private void SmoothCursorMovement()
        {
            // The blend factor is deltaTime × 28. At 60 frames per second about 0.47 of the
            // remaining gap closes each frame, and for frames longer than about 36 ms it reaches
            // 1, so the cursor lands on the target.
            transform.position = Vector3.Lerp(transform.position, _targetPosition, Time.deltaTime*_cursorSmoothing);
        }

        private void OnViewChanged()
        {
            ForceUpdateRemoteCursorPosition();
        }

        private void ForceUpdateRemoteCursorPosition()
        {
            if (_isLocal) return;

            var updatedCursorPos = _camera.WorldToScreenPoint(_cursorState.Position.AsVector3());
            
            _targetPosition = updatedCursorPos;
            // Target and position are both set, so the cursor jumps instead of sliding across
            // after a pan or zoom.
            transform.position = updatedCursorPos;
        }

        private void OnVisibilityChanged(ICursorState cursorState, bool visible)
        {
            if (!_isLocal && visible) ForceUpdateRemoteCursorPosition();
        }
    }
}
