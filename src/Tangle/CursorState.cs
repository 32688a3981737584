/*
 * Holds one participant's cursor with fixed user and session ids, plus a position and visibility
 * whose setters raise change events only when the new value differs from the stored one.
 */
using System;
using Tangle;
using TangleDarkRiftCommon;

namespace Tangle
{
    public class CursorState : ICursorState
    {
        public event Action<ICursorState, bool> IsVisibleChanged;

        public event Action<ICursorState, Float3> PositionChanged;

        private Float3 _position;

        private bool _isVisible;

        public TangleUserId TangleUserId { get; }
        public TangleSessionId TangleSessionId { get; }

        public CursorState(TangleUserId tangleUserId, TangleSessionId tangleSessionId)
        {
            TangleUserId = tangleUserId;
            TangleSessionId = tangleSessionId;
        }

        public Float3 Position
        {
            get => _position;
            set
            {
                // Setting the same position again, such as once every frame, notifies no one.
                if (_position == value) return;

                _position = value;
                // Raised after the field is stored, so handlers that read Position see the new
                // value.
                PositionChanged?.Invoke(this, _position);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;

                _isVisible = value;
                IsVisibleChanged?.Invoke(this, _isVisible);
            }
        }
    }
}
