using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Gives a UI element renderer visibility callbacks by sizing a SpriteRenderer's bounds to the
    /// rect's world corners.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public class UIVisibilityCheck : UIBehaviour
    {
        //Update a UI sprites size manually if it is clipped in a mask on a viewport
        //If it is not clipped in a mask then update the holding ui object and assign the rectTransform to this field
        
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private RectTransform rectTransform;
        /// <summary>
        /// False until the renderer reports it visible.
        /// </summary>
        public bool IsVisible { get; private set; }

        private readonly Vector3[] _cachedCornersArray = new Vector3[4];
        
        public delegate void VisibilityChangedHandler(bool isVisible);
        public event VisibilityChangedHandler VisibilityChanged;

        private SpriteRenderer _spriteRenderer
        {
            get
            {
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponent<SpriteRenderer>();
                }
                return spriteRenderer;
            }
        }

        private RectTransform _rectTransform
        {
            get
            {
                if (rectTransform == null) rectTransform = GetComponent<RectTransform>();
                return rectTransform;
            }
        }

        void OnBecameInvisible()
        {
            IsVisible = false;
            // Unity calls these on this object's SpriteRenderer as it enters or leaves any
            // camera's view.
            VisibilityChanged?.Invoke(IsVisible);
        }

        void OnBecameVisible()
        {
            IsVisible = true;
            VisibilityChanged?.Invoke(IsVisible);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            UpdateSpriteRendererBounds();
        }

        protected override void Awake()
        {
            IsVisible = false;
        }

        protected override void Start()
        {
            // Resize callbacks may not fire before the first frame, so the bounds are also set
            // here.
            UpdateSpriteRendererBounds(); //This is duplicated from OnRectTransform but it needed during a Start.
        }

        protected override void OnTransformParentChanged()
        {
            UpdateSpriteRendererBounds();
        }

        private void UpdateSpriteRendererBounds()
        {
            // Corners run clockwise from bottom left, so index 0 is the minimum and 2 the maximum
            // corner despite the variable names.
            _rectTransform.GetWorldCorners(_cachedCornersArray); //starts in the bottom left each subsequent index has a rotational pattern to the index before     
            var bounds = _spriteRenderer.bounds;
            // Z is flattened to 0, giving bounds with no depth.
            var topLeftCorner = new Vector3(_cachedCornersArray[0].x, _cachedCornersArray[0].y, 0);
            var bottomRightCorner = new Vector3(_cachedCornersArray[2].x, _cachedCornersArray[2].y, 0);
            
            bounds.SetMinMax(topLeftCorner, bottomRightCorner);
            _spriteRenderer.bounds = bounds;
        }
        
        private void Update()
        {
            // hasChanged is never reset here, so once set this re-runs every frame.
            if (transform.hasChanged)
            {
                UpdateSpriteRendererBounds();
            }
        }
    }
}
