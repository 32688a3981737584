/*
 * Keeps a target position clamped to the world bounds and moves a Transform toward it. It moves
 * instantly when smoothTime is zero; otherwise a UniTask loop applies SmoothDamp once per frame.
 * Set can raise UpdateBitPositionRequested so the bit model receives the new position. Ownership
 * requests always succeed, and Dispose and UnSync do nothing.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.Unity;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Tangle.App.Unity.Entities
{
    public class TransformPosition : IPositionable
    {
        protected Vector3 targetPosition;
        protected readonly Transform target;
        protected readonly float smoothTime;
        protected readonly bool smoothed;
        protected readonly IWorldBounds worldBounds;
        
        private Vector3 _velocity;
        private bool _movingTowardsTargetPosition;

        /// <summary>
        /// The start position is applied directly, without clamping.
        /// </summary>
        public TransformPosition(Transform target, Vector3 startPosition, IWorldBounds worldBounds, float smoothTime = 0)
        {
            this.target = target;
            this.smoothTime = smoothTime;
            this.worldBounds = worldBounds;
            targetPosition = startPosition;
            target.position = startPosition;
            // Approximately treats values within a tiny epsilon of zero as zero, which means
            // instant movement.
            smoothed = !Mathf.Approximately(smoothTime, 0);
        }

        public event Action<Vector3> UpdateBitPositionRequested;

        /// <summary>
        /// Returns the destination, not the transform's current position, so it reports the goal
        /// while smoothing is still underway.
        /// </summary>
        public virtual Vector3 Get() => targetPosition;

        public virtual Vector3 Set(Vector3 position, bool updateBitPosition)
        {
            // Don't allow position setting if we don't have a worldBounds
            if (worldBounds == null) return targetPosition;
            // Positions outside the bounds are clamped before being stored and reported.
            targetPosition = worldBounds.GetClampedPosition(position);
            
            // With a destroyed transform, the clamped target is still stored and returned, but no
            // event is raised.
            if (target == null) return targetPosition;
            
            if (!smoothed)  // not setting over time
            {
                target.position = targetPosition;
            }
            else if (!_movingTowardsTargetPosition && !TransformIsAtTargetPosition())
            {
                // A running loop reads targetPosition each frame, so a new loop starts only when
                // none is running. The loop stops when the transform is destroyed.
                var cancelToken = target.GetCancellationTokenOnDestroy();
                SmoothMoveToTarget(cancelToken).Forget();
            }
            
            // Callers pass false when applying remote changes, so the value is not written back to
            // the bit.
            if (updateBitPosition) UpdateBitPositionRequested?.Invoke(targetPosition);
            return targetPosition;
        }

        public bool TryRequestOwnership()
        {
            return true;
        }

        public bool TryClearOwnership()
        {
            return true;
        }

        public void Dispose()
        {
        }
        
        public void UnSync(){}

        private bool TransformIsAtTargetPosition()
        {
            if (target == null) return false;
            var delta = target.position - targetPosition;
            // A squared threshold of 0.001 means a distance under about 0.0316 units.
            return Vector3.SqrMagnitude(delta) < 0.001f;
        }

        private async UniTaskVoid SmoothMoveToTarget(CancellationToken cancellationToken)
        {
            _movingTowardsTargetPosition = true;
            try
            {
                // The loop ends inside the threshold without snapping exactly onto targetPosition.
                while (!TransformIsAtTargetPosition())
                {
                    await UniTask.Yield(PlayerLoopTiming.LastUpdate, cancellationToken);
                    // Runs after Update with unlimited speed. _velocity persists between loops, so
                    // a new loop continues with the previous momentum.
                    target.position = Vector3.SmoothDamp(target.position, targetPosition, ref _velocity, smoothTime, float.MaxValue, Time.deltaTime);
                }
            }
            finally
            {
                // Resetting in finally also covers cancellation, so a later Set can start a new
                // loop.
                _movingTowardsTargetPosition = false;
            }
        }
    }
}
