/*
 * Snaps positions to a 25-unit grid on every axis. It does this both when reading the wrapped
 * transform position and before writing one, so callers see only grid-aligned values.
 */
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    public class GridPosition : TransformPosition
    {
        public static readonly float GridSize = 25f;

        public GridPosition(Transform target, Vector3 startPosition, IWorldBounds worldBounds, float smoothTime = 0f)
            : base(target, startPosition, worldBounds, smoothTime)
        {
        }

        public override Vector3 Get() => NearestGridPosition(base.Get(), GridSize);

        public override Vector3 Set(Vector3 position, bool updateBitPosition)
        {
            var nearestGridPosition = NearestGridPosition(position, GridSize);
            return base.Set(nearestGridPosition, updateBitPosition);
        }

        private float Snap(float value, float size)
        {
            // Divides, rounds and multiplies back: 37 becomes 1.48, rounds to 1 and gives 25.
            // Mathf.Round sends halves to the even integer, so 62.5 (2.5) gives 50.
            value /= size;
            value = Mathf.Round(value);
            value *= size;
            return value;
        }

        private Vector3 NearestGridPosition(Vector3 position, float size)
        {
            for (var i = 0; i < 3; i++)
                position[i] = Snap(position[i], size);

            return position;
        }
    }
}
