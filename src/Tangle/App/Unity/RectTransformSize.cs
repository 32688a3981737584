/*
 * Sizes a RectTransform in grid steps while holding a target aspect ratio, and drives interactive
 * resizing from a pointer position. SetSize snaps the size, corrects the aspect and applies the
 * result. A resize runs TryBeginResize, then UpdateResize for each move, then EndResize, which
 * raises SyncRequested with the final size unless the resize was cancelled. GetDirectionTo maps a
 * point to one of nine resize directions around the rect.
 */
using System;
using Tangle.App.Unity.Entities;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class RectTransformSize : ISizable
    {
        public event Action<Vector2> SyncRequested;
        
        private readonly float targetAspect;
        private readonly RectTransform rectTransform;

        private Vector2 _initialCornerOffset;

        /// <summary>
        /// A row-major 3×3 grid, top row first, indexed by GetDirectionTo.
        /// </summary>
        private readonly static ResizeDirection[] DirectionTable =  { 
            ResizeDirection.UpLeft, ResizeDirection.Up, ResizeDirection.UpRight, 
            ResizeDirection.Left, ResizeDirection.None, ResizeDirection.Right, 
            ResizeDirection.DownLeft, ResizeDirection.Down, ResizeDirection.DownRight };
        
        public RectTransformSize(Vector2 initialSize, float targetAspect, RectTransform rectTransform)
        {
            this.targetAspect = targetAspect;
            this.rectTransform = rectTransform;
            SetSize(initialSize, false);
        }
        
        public Vector2 GetSize() => rectTransform.rect.size;

        public Vector2 SetSize(Vector2 size, bool requestSync)
        {
            var gridSize = GridPosition.GridSize;
            // Rounds each side up to whole grid cells, at least one. With a grid size of 10, a
            // request of 23×5 becomes 30×10.
            var x = Mathf.Max(Mathf.CeilToInt(size.x / gridSize) * gridSize, gridSize);
            var y = Mathf.Max(Mathf.CeilToInt(size.y / gridSize) * gridSize, gridSize);
            size.x = x;
            size.y = y;
            
            size = Encapsulate(size, targetAspect);

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);

            if (requestSync) SyncRequested?.Invoke(size);
            
            return size;
        }

        public bool TryBeginResize(Vector3 referencePosition)
        {
            var closestPoint = ClosestPoint(referencePosition);
            // Keeps the gap between the pointer and the nearest point on the rect, so the edge
            // does not jump to the pointer when dragging starts.
            _initialCornerOffset = referencePosition - closestPoint;
            return true;
        }

        public void UpdateResize(Vector3 referencePosition)
        {
            var localRelativePos = (Vector2)referencePosition - (Vector2)rectTransform.position - _initialCornerOffset;
            // The distance from the rect's position is taken as a half-extent on each axis, so the
            // size is twice that distance.
            var size = new Vector2(Mathf.Abs(localRelativePos.x), Mathf.Abs(localRelativePos.y)) * 2;
            SetSize(Encapsulate(size, targetAspect), false);
        }

        public void EndResize(bool cancel)
        {
            if (cancel) return;
            SyncRequested?.Invoke(GetSize());
        }
        
        public ResizeDirection GetDirectionTo(Vector3 relativeTo) {
            var diff = relativeTo - rectTransform.position;
            var length = GetSize() * 0.5f;
            var x = Mathf.InverseLerp(-length.x, length.x, diff.x);
            // InverseLerp clamps to 0..1, so points outside the rect count as on its nearest edge,
            // and y is flipped so points above land in the top row. A point on the right edge at
            // centre height gives x = 1 and y = 0.5, which is index 1 × 3 + 2 = 5, Right.
            var y = 1 - Mathf.InverseLerp(-length.y, length.y, diff.y);
            var xx = Mathf.RoundToInt(x * 2);
            var yy = Mathf.RoundToInt(y * 2);
            return DirectionTable[yy * 3 + xx];
        }

        private Vector2 Encapsulate(Vector2 size, float aspectRatio)
        {
            // Only grows one side and never shrinks either. With aspect 2, 10×10 has w = 1 and
            // becomes 20×10.
            var w = size.x / size.y;
            var result = size;
            if (w < aspectRatio) result = new Vector2(result.x * (aspectRatio / w), result.y);
            else if (w > aspectRatio) result = new Vector2(result.x, result.y * (w / aspectRatio));
            return result;
        }
        
        private Vector3 ClosestPoint(Vector3 worldPoint)
        {
            var localPoint = rectTransform.InverseTransformPoint(worldPoint);
            var bounds = rectTransform.rect;
            var localBounds = new Bounds(bounds.center, bounds.size);
            localPoint = localBounds.ClosestPoint(localPoint);
            return rectTransform.TransformPoint(localPoint);
        }
    }
}
