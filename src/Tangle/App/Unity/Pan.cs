/*
 * Pans the viewport when the world root is dragged with the middle or right button, or with any
 * button while the viewport system is in move mode. It never pans while Zoom reports a drag zoom.
 * Construct creates an observer on worldRoot, and Start registers the drag callbacks on it.
 * Whether to pan is decided at drag start and checked again on every drag step. BeginPan and
 * EndPan are raised for every drag, whether it pans or not.
 */
using System;
using JalroLix.Core.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Tangle.App.Unity
{
    public class Pan : MonoBehaviour
    {
        [Space]

        [SerializeField]
        private bool smooth = true;

        [SerializeField]
        [ConditionalField("smooth", false)]
        private float smoothTime = 0.05f;
        
        [SerializeField]
        private RectTransform worldRoot;

        [SerializeField]
        private RectTransform worldBackground;
        
        private JalroLix.UI.Observer _observe;
        private ViewportSystem _viewportSystem;
        private Zoom _zoom;
        private Viewport _viewport;

        public event Action BeginPan;
        public event Action EndPan;

        public bool IsPanning { get; private set; }

        [Inject]
        public void Construct(ViewportSystem viewportSystem, Zoom zoom)
        {
            this._viewportSystem = viewportSystem;
            _viewport = viewportSystem.Viewport;
            _zoom = zoom;

            // The guard keeps the first observer if Construct runs again, instead of creating a
            // second one.
            if (_observe == null)
                _observe = new JalroLix.UI.Observer(worldRoot.gameObject);
        }

        private void Start()
        {
            _observe.BeginDrag(OnBeginDrag);
            _observe.Drag(OnDrag);
            _observe.EndDrag(OnEndDrag);
        }

        public void OnDestroy()
        {
            _observe?.Dispose();
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            IsPanning = CanPan(eventData);

            if (IsPanning)
                _viewport.Freeze();
            
            BeginPan?.Invoke();
        }

        private void OnDrag(PointerEventData eventData)
        {
            // Checking again on each step stops panning as soon as a drag zoom starts or move mode
            // ends, even in the middle of a drag.
            if (!IsPanning || !CanPan(eventData))
                return;
            
            _viewport.Pan(eventData.position, eventData.delta, smooth ? smoothTime : 0);
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            EndPan?.Invoke();
        }

        private bool CanPan(PointerEventData eventData)
        {
            if (_zoom.IsZooming)
                return false;
            
            //Always pan while the viewport is in move mode
            if (_viewportSystem.MoveMode)
                return true;
            
            //Pan with middle mouse button
            return eventData.button == PointerEventData.InputButton.Middle || 
                   //Pan with right click 
                   eventData.button == PointerEventData.InputButton.Right;
        }
    }
}
