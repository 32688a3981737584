/*
 * Default interface methods that treat Position as the centre and Size as the full width and
 * height of an axis-aligned rectangle.
 */
using UnityEngine;

namespace Tangle.App.Unity
{
    public interface IWorldBounds
    {
        public Vector2 Position { get; }
        public Vector2 Size { get; }

        /// <summary>
        /// Clamps each axis to centre ± half-size. With centre (0,0) and size (10,4), (7,1) becomes
        /// (5,1).
        /// </summary>
        public Vector2 GetClampedPosition( Vector2 referencePosition)
        {
            var x = Mathf.Clamp(referencePosition.x, Position.x - Size.x/2, Position.x + Size.x/2);
            var y = Mathf.Clamp(referencePosition.y, Position.y - Size.y/2, Position.y + Size.y/2);
            return new Vector2(x, y);
        }
        public bool IsWithinBounds(Vector2 worldPoint)
        {
            // The comparison is strict, so a point exactly on an edge, such as (5,0) above, counts
            // as outside.
            bool isWithinX = Mathf.Abs(worldPoint.x - Position.x) < Size.x / 2;
            bool isWithinY = Mathf.Abs(worldPoint.y - Position.y) < Size.y / 2;
            return isWithinX && isWithinY;
        }
    }
}
