using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity
{
    /// <summary>
    /// This scales child Rect Transform to match the size of a parent Rect Transform.
    /// This assumed you do not change the x and y scale, so this is hard-coded for 1:1 aspect ratio.
    /// Example: Scale Avatar to match user panel size
    /// </summary>
    [ExecuteAlways]
    public class ChildUIScaler : UIBehaviour
    {
        /*
         * A scalable UI component that needs to match the size of the parent component.
         */
        [SerializeField]
        private RectTransform rectParent;
	
        /// <summary>
        /// Parent size when first seen; later scale is the ratio of the current size to this.
        /// </summary>
        private Vector2 _originalParentSize;

        protected override void OnEnable()
        {
            base.OnEnable();
            CalculateOriginalSize();
        }
	
        public void Update()
        {
            if (rectParent == null)
                return;
            
            //Originally Ui Panels with 0 width and height would cause issues so i decided to handle it here instead
            if (_originalParentSize == Vector2.zero) {
                // Keeps sampling until the parent has a non-zero size, since dividing by a zero
                // size would give infinite or NaN scale.
                CalculateOriginalSize();
            }
            else
                transform.localScale = CalculateParentSizeDelta();
              
        }

        private Vector3 CalculateParentSizeDelta() {
            var parentSize = rectParent.rect.size;
            // For example, an original parent of 100x100 now at 150x150 gives scale 1.5; z comes
            // out as 0 when the Vector2 converts to Vector3.
            return _originalParentSize != parentSize 
                ? parentSize / _originalParentSize
                : Vector3.one;
        }

        private void CalculateOriginalSize() {
            if (rectParent == null)
                return;
            _originalParentSize = rectParent.rect.size;
        }
    }
}
