/*
 * Turns two-finger trackpad contact into viewport zoom and trackpad-like scroll events into
 * viewport pans, while the trackpad navigation preference is on. LateUpdate polls TrackpadInput
 * each frame and locks into Zoom once the finger separation jumps by more than minPinchDistance.
 * It then zooms at the mouse by the ratio of the last separation to the current one. OnScroll
 * locks into Pan instead. Each lock shuts out the other gesture until a frame sees anything but
 * exactly two active touches. The preference sets enabled, which starts or stops LateUpdate.
 */
using System.Linq;
using JalroLix.Core.Unity;
using Tangle.App.Preferences;
using TrackpadTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Enables panning and smooth zoom on trackpads supporting IStructuredTrackpad, such as BetterTouchTool.
    ///
    /// It assumes that touching the trackpad with two fingers only is a deliberate gesture rather than a palm placing, 
    /// which works in practice but does not hold for all users.
    /// </summary>
    public class TrackpadPanAndZoom : MonoBehaviour
    {
        private enum Gesture { None, Pan, Zoom}
        
        [SerializeField, Header("Pan")]
        private float panSensitivity = 35; 
        
        [SerializeField, Header("Zoom")]
        private float minPinchDistance = 10;
        [SerializeField] 
        private float pinchZoomSensitivity = 0.075f;
        
        [SerializeField] 
        private bool smooth = true;
        
        [SerializeField]
        [ConditionalField("smooth", false)]
        private float smoothTime = 0.1f;
        
        [SerializeField]
        private GameObject worldRoot;

        private Gesture _currentGesture = Gesture.None;
        private JalroLix.UI.Observer _observer;
        private Viewport _viewport;
        private ITangleLogger _logger;
        
        private int _lastPanFrame;
        
        private float _startPinchDistance;
        private float _lastPinchDistance;
        private bool _wasPinching;
        private IPreferencesProvider _preferences;


        [Inject]
        public void Construct(ViewportSystem viewportSystem, IPreferencesProvider preferences)
        {
            _viewport = viewportSystem.Viewport;
            _preferences = preferences;
            _observer = new JalroLix.UI.Observer(worldRoot);
        }

        private void Start()
        {
            _observer.Scroll(OnScroll);
            _preferences.TrackpadNavigationEnabled.PrefChanged += OnNavigationPrefChanged;
            OnNavigationPrefChanged(_preferences.TrackpadNavigationEnabled.GetValue());
        }

        private void OnDestroy()
        {
            _observer?.Dispose();
            _preferences.TrackpadNavigationEnabled.PrefChanged -= OnNavigationPrefChanged;
        }

        private void LateUpdate()
        {
            // Unsupported platforms cause an exception on each frame
            if (!TrackpadInput.PlatformSupported)
            {
                // Disabling stops later LateUpdate calls; a preference change can enable the
                // component again.
                enabled = false;
                return;
            }

            // Exactly two touches must be present and both still active. One, three, or a lifted
            // finger ends the gesture and clears pinch tracking.
            if (TrackpadInput.touchCount != 2 || TrackpadInput.touches.Count(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) != 2)
            {
                _wasPinching = false;
                
                //We reset zoom when we lift our fingers
                _currentGesture = Gesture.None;
                return;
            }
            
            if (_currentGesture == Gesture.Pan) return;

            //Zoom
            var touchAveragePosition = Vector2.zero;
            for (var i = 0; i < 2; i++)
            {
                var touch = TrackpadInput.GetTouch(i);
                touchAveragePosition +=touch.position;
            }
            var middlePoint = touchAveragePosition * 0.5f;
            // The sum of both fingers' distances from their midpoint equals the distance between
            // the two fingers.
            var pinchDistance = 0f;
            for (var i = 0; i < 2; i++)
            {
                var touch = TrackpadInput.GetTouch(i);
                pinchDistance += Vector2.Distance(middlePoint, touch.position);
            }

            // The first frame of a contact only records a start distance. The else branch resets
            // that start on every frame below the threshold, so the threshold applies to the
            // change from one frame to the next. With threshold 10, distances of 100 then 111 lock
            // into Zoom, but 100 then 105 do not.
            if (_currentGesture == Gesture.Zoom || (_wasPinching && Mathf.Abs(_startPinchDistance - pinchDistance) > minPinchDistance))
            {
                _currentGesture = Gesture.Zoom;
                
                // Fingers moving apart give a ratio below 1, and fingers moving together give a
                // ratio above 1. For example, 120 down to 100 gives 1.2, which becomes a delta of
                // -0.2 × 0.075 = -0.015.
                float zoom = _lastPinchDistance / pinchDistance;
                
                //Zoom out case
                if (zoom < 1) {
                    // Makes the scale symmetric. Example: ratio 0.5 becomes 0, so with
                    // sensitivity 0.075 the delta is +0.075, against 0 for ratio 1 (no
                    // change).
                    zoom = 2 - 1 / zoom;
                }

                // NaN appears when both distances are zero (0/0), and that frame skips the zoom.
                if (!float.IsNaN(zoom))
                {
                    var mousePosition = UnityEngine.Input.mousePosition;
                    
                    _viewport.ZoomToScreen(mousePosition, -(zoom - 1) * pinchZoomSensitivity, smooth ? smoothTime : 0);
                }
            }
            else
            {
                _startPinchDistance = pinchDistance;
            }

            _lastPinchDistance = pinchDistance;
            _wasPinching = true;
        }

        private void OnNavigationPrefChanged(bool trackpadNavigationEnabled)
        {
            enabled = trackpadNavigationEnabled;
        }

        private void OnScroll(PointerEventData eventData)
        {
            // Scroll events during a pinch zoom are ignored, so the two gestures never run
            // together.
            if (_currentGesture == Gesture.Zoom) return;
            
            if (eventData.IsLikelyTrackpad() && _preferences.TrackpadNavigationEnabled.GetValue())
            {
                _currentGesture = Gesture.Pan;
                // Moves by the negated scroll delta times panSensitivity. For example, a scroll
                // delta of (0, 0.5) pans by (0, -17.5).
                _viewport.Pan(Vector2.zero, -(eventData.scrollDelta) * panSensitivity);
            }
        }
    }
}
