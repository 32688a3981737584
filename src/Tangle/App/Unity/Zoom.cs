/*
 * Zooms the viewport from wheel scrolls and from drags made with dragZoomButton while dragZoomKey
 * is held. An observer on worldRoot is created in Construct and hooked up in Start. Scrolls that
 * look like a trackpad are skipped while trackpad navigation is on. IsZooming stays true from the
 * start to the end of a drag zoom, and Pan reads it to hold off panning.
 */
using JalroLix.Core.Unity;
using Tangle.App.Preferences;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity
{
    public class Zoom : MonoBehaviour
    {
        [Space]

        [SerializeField]
        private float scrollZoomSensitivity = 0.1f;

        [Space]
        
        [SerializeField]
        private float keyboardZoomSensitivity = 0.5f;
        
        [Space]

        [SerializeField]
        private float dragZoomSensitivity = 3f;

        [SerializeField]
        private PointerEventData.InputButton dragZoomButton = PointerEventData.InputButton.Right;

        [SerializeField]
        private KeyCode dragZoomKey = KeyCode.LeftAlt;

        [Space]
        
        [SerializeField]
        private bool smooth = true;

        [SerializeField]
        [ConditionalField("smooth", false)]
        private float smoothTime = 0.05f;

        [SerializeField]
        private RectTransform worldRoot;
        
        private ViewportSystem _viewportSystem;
        private JalroLix.UI.Observer _observe;
        private Vector2 _dragStartPosition;
        private IPreferencesProvider _preferences;

        public bool IsZooming { get; private set; }
        
        [Inject]
        public void Construct(ViewportSystem viewportSystem, IPreferencesProvider preferences)
        {
            _viewportSystem = viewportSystem;
            _preferences = preferences;
            
            // Without a worldRoot no observer exists, and the null-conditional calls in Start and
            // OnDestroy do nothing.
            if (!worldRoot) return;

            _observe = new JalroLix.UI.Observer(worldRoot.gameObject);
        }

        private void Start()
        {
            _observe?
                .Scroll(OnScroll)
                .BeginDrag(OnBeginDrag)
                .Drag(OnDrag)
                .EndDrag(OnEndDrag);
        }

        public void OnDestroy()
        {
            _observe?.Stop();
        }

        private void OnScroll(PointerEventData eventData)
        {
            //Resize viewport on normal scrolls ie. not trackpad scroll (on trackpad, pan with scroll involved and pan is currently bigger priority than zoom)
            if (eventData.IsLikelyTrackpad() && _preferences.TrackpadNavigationEnabled.GetValue()) return; 
                
            // The zoom is anchored at the pointer. For example, a scroll delta of y = 1 at
            // sensitivity 0.1 gives a delta of 0.1.
            _viewportSystem.Viewport.ZoomToScreen(eventData.position, eventData.scrollDelta.y * scrollZoomSensitivity, smooth ? smoothTime : 0);
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            if (!WantsDragZoom(eventData)) return;

            IsZooming = true;
            _dragStartPosition = eventData.position;
        }

        private void OnDrag(PointerEventData eventData)
        {
            if (!IsZooming) return;

            // The delta becomes a fraction of the pressing camera's pixel size. Its length sets
            // the amount and its horizontal sign sets the direction. For example, dragging 192
            // pixels left on a 1920×1080 camera gives -0.1 × 3 = -0.3. Purely vertical movement
            // counts as positive, since Mathf.Sign(0) is 1.
            var pixels = new Vector2(eventData.pressEventCamera.pixelWidth, eventData.pressEventCamera.pixelHeight);
            var fraction = eventData.delta / pixels;
            var distance = fraction.magnitude;
            // The zoom is anchored where the drag began and is applied with no smoothing.
            _viewportSystem.Viewport.ZoomToScreen(_dragStartPosition, Mathf.Sign(fraction.x) * distance * dragZoomSensitivity,0);
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            IsZooming = false;
        }

        private bool WantsDragZoom(PointerEventData eventData)
        {
            // The key is read only at drag start, so releasing it mid-drag does not stop the zoom.
            return eventData.button == dragZoomButton && UnityEngine.Input.GetKey(dragZoomKey);
        }

        private void ZoomIn()
        {
            _viewportSystem.Viewport.Zoom(keyboardZoomSensitivity, smooth ? smoothTime : 0);
        }

        private void ZoomOut()
        {
            _viewportSystem.Viewport.Zoom(-keyboardZoomSensitivity, smooth ? smoothTime : 0);
        }
    }
}
