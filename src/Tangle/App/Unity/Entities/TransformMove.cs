/*
 * Implements drag-style moves. TryBeginMove takes ownership and records the offset between a
 * reference point and the current position, and UpdateMove keeps that offset as the reference
 * moves. EndMove either restores the start position or commits the current one with a bit update,
 * then releases ownership.
 */
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    public class TransformMove : IMovable
    {
        private readonly IPositionable _positionable;
        private Vector3 _initialPosition;
        private Vector3 _initialOffset;
        private bool _moving;
        
        public TransformMove(IPositionable positionable)
        {
            _positionable = positionable;
        }

        public bool TryBeginMove(Vector3 referencePosition)
        {
            // Ownership is requested before the moving check, so a call during an active move
            // still requests it and then returns false.
            if (!_positionable.TryRequestOwnership())
            {
                Debug.Log("ownership request failed at beginning of begin move.");
                return false;
            }

            if (_moving)
            {
                Debug.LogWarning(
                    "Move already began. EndMove() must be called before you can begin moving again.");
                return false;
            }

            _moving = true;
            var currentPosition = _positionable.Get();
            _initialPosition = currentPosition;
            // A cursor at (10,0,0) over an object at (4,0,0) gives an offset of (6,0,0), so a
            // later cursor at (20,0,0) places it at (14,0,0).
            _initialOffset = referencePosition - currentPosition;
            return true;
        }

        public void UpdateMove(Vector3 referencePosition)
        {
            if (_moving) _positionable.Set(referencePosition - _initialOffset, false);
        }

        public void EndMove(bool cancel)
        {
            if (!_moving) return;
            _moving = false;
            // Set to the current position, updating bit
            if (cancel) _positionable.Set(_initialPosition, false);
            else _positionable.Set(_positionable.Get(), true);

            _positionable.TryClearOwnership();
        }
    }
}
