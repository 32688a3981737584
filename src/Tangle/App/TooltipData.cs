/*
 * Holds a tooltip's text, movement type and rest time. Changing Text raises Changed, while
 * Movement and RestTime change without notice.
 */
using System;

namespace Tangle.App
{
    public class TooltipData
    {
        private const float DefaultRestTime = 0.5f;
        public enum MovementType
        {
            Default,
            DirectMovement
        }

        public MovementType Movement;

        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                if(_text == value) return;
                _text = value;
                Changed?.Invoke(this);
            }
        }

        private float? _restTime;
        public float RestTime
        {
            // Until a value is set, RestTime reads as 0.5. Setting it never raises Changed.
            get => _restTime??DefaultRestTime;
            set
            {
                if (_restTime == value) return;
                _restTime = value;
            }
        }


        public Action<TooltipData> Changed;

        public void Clear()
        {
            // Because this goes through the Text property, Changed fires only if the text was not
            // already empty.
            Text = string.Empty;
            Movement = MovementType.Default;
            // This stores 0.5 explicitly, so RestTime no longer depends on the unset fallback.
            RestTime = DefaultRestTime;
        }
    }
}
