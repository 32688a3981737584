/*
 * Holds one avatar's networked state (position, rotation, gaze, eye and mouth values, a presence
 * flag and two strings) on top of the RealtimeModel base. Local code writes through the public
 * properties. Each setter ignores an equal value, stores the new one in its ReliableProperty,
 * invalidates the reliable length and raises the matching event. Outgoing data is measured by
 * WriteLength and emitted by Write in ID order. Incoming data is parsed by Read, which raises
 * events for the values that changed and then refreshes the serialized backing fields. Handler
 * exceptions are logged, so a throwing subscriber does not abort a setter or the read loop.
 */
using UnityEngine;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using System;

namespace Tangle.Avatar.Normcore
{
    /// <summary>
    /// Each serialized field below pairs with a ReliableProperty created in the constructor under
    /// the same number, and Read dispatches on those numbers through PropertyID. All three places
    /// must agree, or a value is routed to the wrong property or skipped.
    /// </summary>
    [RealtimeModel(true)]
    public class AvatarStateModel : RealtimeModel
    {
        #region BEGIN_SERIALIZED_FIELDS

        /// <summary>
        /// The IDs 1 through 9 identify each value in the stream, so renumbering one changes which
        /// property Read hands the incoming bytes to.
        /// </summary>
        [RealtimeProperty(1u, true, true)]
        private Vector3 _position;

        [RealtimeProperty(2u, true, true)]
        private Vector3 _rotation;

        [RealtimeProperty(3u, true, true)]
        private Vector2 _gazeDirection;

        [RealtimeProperty(4u, true, true)]
        private Vector2 _eyeOffset;

        /// <summary>
        /// These initial values are passed into the ReliableProperty instances by the constructor.
        /// A fresh model therefore reports eyes at Vector2.one and present as true before any data
        /// arrives.
        /// </summary>
        [RealtimeProperty(5u, true, true)]
        private Vector2 _eyeOpenness = Vector2.one;

        [RealtimeProperty(6u, true, true)]
        private float _mouthOpenness;

        [RealtimeProperty(7u, true, true)]
        private bool _present = true;

        /// <summary>
        /// Both string fields start as null, so reaction and status read null until set locally or
        /// received.
        /// </summary>
        [RealtimeProperty(8u, true, true)]
        private string _reaction;

        [RealtimeProperty(9u, true, true)]
        private string _status;

        /// <summary>
        /// Read casts these members to uint for its case labels. ID 0 is not listed because Read
        /// treats it as the meta model's data.
        /// </summary>
        public enum PropertyID : uint 
        {
            Position = 1u,
            Rotation = 2u,
            GazeDirection = 3u,
            EyeOffset = 4u,
            EyeOpenness = 5u,
            MouthOpenness = 6u,
            Present = 7u,
            Reaction = 8u,
            Status = 9u,
        }

        #endregion // END_SERIALIZED_FIELDS

        /// <summary>
        /// These hold the live values that the getters return. The underscore fields above are only
        /// refreshed by UpdateBackingFields after a Read that changed something.
        /// </summary>
        private ReliableProperty<Vector3> _positionProperty;

        private ReliableProperty<Vector3> _rotationProperty;

        private ReliableProperty<Vector2> _gazeDirectionProperty;

        private ReliableProperty<Vector2> _eyeOffsetProperty;

        private ReliableProperty<Vector2> _eyeOpennessProperty;

        private ReliableProperty<float> _mouthOpennessProperty;

        private ReliableProperty<bool> _presentProperty;

        private ReliableProperty<string> _reactionProperty;

        private ReliableProperty<string> _statusProperty;

        /// <summary>
        /// Position
        /// </summary>
        public Vector3 position
        {
            get => _positionProperty.value;
            set
            {
                // Unity's vector == compares approximately, so a move too small to register counts
                // as equal and neither marks the model dirty nor raises positionDidChange.
                if (_positionProperty.value == value)
                    return;
                _positionProperty.value = value;
                // The stored value has changed, so the base class's reliable length is
                // invalidated; otherwise the next serialization could be sized from the old value.
                InvalidateReliableLength();
                // The event fires after the store, so a handler that reads position sees the new
                // value.
                FirePositionDidChange(value);
            }
        }

        /// <summary>
        /// The handler receives the model that changed plus the new value. T is contravariant, so a
        /// handler written for a base type can be attached.
        /// </summary>
        public delegate void PropertyChangedHandler<in T>(AvatarStateModel model, T value);
        public event PropertyChangedHandler<Vector3> positionDidChange;

        /// <summary>
        /// Rotation
        /// </summary>
        public Vector3 rotation
        {
            get => _rotationProperty.value;
            set
            {
                if (_rotationProperty.value == value)
                    return;
                _rotationProperty.value = value;
                InvalidateReliableLength();
                FireRotationDidChange(value);
            }
        }

        public event PropertyChangedHandler<Vector3> rotationDidChange;

        /// <summary>
        /// Gaze Direction
        /// </summary>
        public Vector2 gazeDirection
        {
            get => _gazeDirectionProperty.value;
            set
            {
                if (_gazeDirectionProperty.value == value)
                    return;
                _gazeDirectionProperty.value = value;
                InvalidateReliableLength();
                FireGazeDirectionDidChange(value);
            }
        }

        public event PropertyChangedHandler<Vector2> gazeDirectionDidChange;

        /// <summary>
        /// Eye Offset
        /// </summary>
        public Vector2 eyeOffset
        {
            get => _eyeOffsetProperty.value;
            set
            {
                if (_eyeOffsetProperty.value == value)
                    return;
                _eyeOffsetProperty.value = value;
                InvalidateReliableLength();
                FireEyeOffsetDidChange(value);
            }
        }

        public event PropertyChangedHandler<Vector2> eyeOffsetDidChange;

        /// <summary>
        /// Eye Openness
        /// </summary>
        public Vector2 eyeOpenness
        {
            get => _eyeOpennessProperty.value;
            set
            {
                if (_eyeOpennessProperty.value == value)
                    return;
                _eyeOpennessProperty.value = value;
                InvalidateReliableLength();
                FireEyeOpennessDidChange(value);
            }
        }

        public event PropertyChangedHandler<Vector2> eyeOpennessDidChange;

        /// <summary>
        /// Mouth Openness
        /// </summary>
        public float mouthOpenness
        {
            get => _mouthOpennessProperty.value;
            set
            {
                // For floats this is exact equality, so any difference at all, however small, is
                // written and raises the event.
                if (_mouthOpennessProperty.value == value)
                    return;
                _mouthOpennessProperty.value = value;
                InvalidateReliableLength();
                FireMouthOpennessDidChange(value);
            }
        }

        public event PropertyChangedHandler<float> mouthOpennessDidChange;

        /// <summary>
        /// Present
        /// </summary>
        public bool present
        {
            get => _presentProperty.value;
            set
            {
                if (_presentProperty.value == value)
                    return;
                _presentProperty.value = value;
                InvalidateReliableLength();
                FirePresentDidChange(value);
            }
        }

        public event PropertyChangedHandler<bool> presentDidChange;

        /// <summary>
        /// Reaction
        /// </summary>
        public string reaction
        {
            get => _reactionProperty.value;
            set
            {
                // For strings == compares contents, so assigning an equal but separate string does
                // nothing. Null to an empty string counts as a change.
                if (_reactionProperty.value == value)
                    return;
                _reactionProperty.value = value;
                InvalidateReliableLength();
                FireReactionDidChange(value);
            }
        }

        public event PropertyChangedHandler<string> reactionDidChange;

        /// <summary>
        /// Status
        /// </summary>
        public string status
        {
            get => _statusProperty.value;
            set
            {
                if (_statusProperty.value == value)
                    return;
                _statusProperty.value = value;
                InvalidateReliableLength();
                FireStatusDidChange(value);
            }
        }

        public event PropertyChangedHandler<string> statusDidChange;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarStateModel() : base(new MetaModel(), null)
        {
            // Each ReliableProperty is built from its ID and the backing field's initial value,
            // which is how the defaults above become the starting values.
            _positionProperty = new ReliableProperty<Vector3>(1u, _position);
            _rotationProperty = new ReliableProperty<Vector3>(2u, _rotation);
            _gazeDirectionProperty = new ReliableProperty<Vector2>(3u, _gazeDirection);
            _eyeOffsetProperty = new ReliableProperty<Vector2>(4u, _eyeOffset);
            _eyeOpennessProperty = new ReliableProperty<Vector2>(5u, _eyeOpenness);
            _mouthOpennessProperty = new ReliableProperty<float>(6u, _mouthOpenness);
            _presentProperty = new ReliableProperty<bool>(7u, _present);
            _reactionProperty = new ReliableProperty<string>(8u, _reaction);
            _statusProperty = new ReliableProperty<string>(9u, _status);
        }

        /// <summary>
        /// When the parent changes, every property drops its callback subscription; this override
        /// subscribes nothing again itself.
        /// </summary>
        protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent)
        {
            _positionProperty.UnsubscribeCallback();
            _rotationProperty.UnsubscribeCallback();
            _gazeDirectionProperty.UnsubscribeCallback();
            _eyeOffsetProperty.UnsubscribeCallback();
            _eyeOpennessProperty.UnsubscribeCallback();
            _mouthOpennessProperty.UnsubscribeCallback();
            _presentProperty.UnsubscribeCallback();
            _reactionProperty.UnsubscribeCallback();
            _statusProperty.UnsubscribeCallback();
        }
        /// <summary>
        /// Each Fire method passes this model and the value to the event. An exception from a
        /// handler is caught and logged, but handlers after the throwing one in the invocation list
        /// are not called for that change.
        /// </summary>
        private void FirePositionDidChange(Vector3 value)
        {
            try
            {
                positionDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireRotationDidChange(Vector3 value)
        {
            try
            {
                rotationDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireGazeDirectionDidChange(Vector2 value)
        {
            try
            {
                gazeDirectionDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireEyeOffsetDidChange(Vector2 value)
        {
            try
            {
                eyeOffsetDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireEyeOpennessDidChange(Vector2 value)
        {
            try
            {
                eyeOpennessDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireMouthOpennessDidChange(float value)
        {
            try
            {
                mouthOpennessDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FirePresentDidChange(bool value)
        {
            try
            {
                presentDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireReactionDidChange(string value)
        {
            try
            {
                reactionDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void FireStatusDidChange(string value)
        {
            try
            {
                statusDidChange?.Invoke(this, value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// The total is the meta model's length plus each property's own WriteLength. Write emits
        /// the same pieces, so both methods must cover the same properties.
        /// </summary>
        protected override int WriteLength(StreamContext context)
        {
            var writeLength = MetaModelWriteLength(context);
            writeLength += _positionProperty.WriteLength(context);
            writeLength += _rotationProperty.WriteLength(context);
            writeLength += _gazeDirectionProperty.WriteLength(context);
            writeLength += _eyeOffsetProperty.WriteLength(context);
            writeLength += _eyeOpennessProperty.WriteLength(context);
            writeLength += _mouthOpennessProperty.WriteLength(context);
            writeLength += _presentProperty.WriteLength(context);
            writeLength += _reactionProperty.WriteLength(context);
            writeLength += _statusProperty.WriteLength(context);
            return writeLength;
        }

        /// <summary>
        /// The meta model is written first, then the properties in ID order. The non-short-circuit
        /// |= makes every property's Write run even after one reports a change. If any did, the
        /// context length is invalidated.
        /// </summary>
        protected override void Write(WriteStream stream, StreamContext context)
        {
            WriteMetaModel(stream, context);
            var anyPropertiesChanged = false;
            anyPropertiesChanged |= _positionProperty.Write(stream, context);
            anyPropertiesChanged |= _rotationProperty.Write(stream, context);
            anyPropertiesChanged |= _gazeDirectionProperty.Write(stream, context);
            anyPropertiesChanged |= _eyeOffsetProperty.Write(stream, context);
            anyPropertiesChanged |= _eyeOpennessProperty.Write(stream, context);
            anyPropertiesChanged |= _mouthOpennessProperty.Write(stream, context);
            anyPropertiesChanged |= _presentProperty.Write(stream, context);
            anyPropertiesChanged |= _reactionProperty.Write(stream, context);
            anyPropertiesChanged |= _statusProperty.Write(stream, context);
            if (anyPropertiesChanged)
                InvalidateContextLength(context);
        }

        /// <summary>
        /// Property IDs are read until the stream has no more. For each one, the matching property
        /// parses its own bytes. A change event fires right away, while the loop is still running,
        /// so a handler may run before later properties in the same stream are applied.
        /// </summary>
        protected override void Read(ReadStream stream, StreamContext context)
        {
            var anyPropertiesChanged = false;
            while (stream.ReadNextPropertyID(out var propertyID))
            {
                var changed = false;
                switch (propertyID)
                {
                    // ID 0 carries the meta model's data rather than an avatar value.
                    case 0:
                    {
                        ReadMetaModel(stream, context);
                        break;
                    }
                    // Example: a stream holding IDs 1 and 7 where only presence differs fires
                    // presentDidChange once and sets anyPropertiesChanged; the position read
                    // reports no change and raises nothing.
                    case (uint) PropertyID.Position:
                    {
                        // The getter passed to the Fire call now returns the value just read into
                        // the property.
                        changed = _positionProperty.Read(stream, context);
                        if (changed)
                            FirePositionDidChange(position);
                        break;
                    }
                    case (uint) PropertyID.Rotation:
                    {
                        changed = _rotationProperty.Read(stream, context);
                        if (changed)
                            FireRotationDidChange(rotation);
                        break;
                    }
                    case (uint) PropertyID.GazeDirection:
                    {
                        changed = _gazeDirectionProperty.Read(stream, context);
                        if (changed)
                            FireGazeDirectionDidChange(gazeDirection);
                        break;
                    }
                    case (uint) PropertyID.EyeOffset:
                    {
                        changed = _eyeOffsetProperty.Read(stream, context);
                        if (changed)
                            FireEyeOffsetDidChange(eyeOffset);
                        break;
                    }
                    case (uint) PropertyID.EyeOpenness:
                    {
                        changed = _eyeOpennessProperty.Read(stream, context);
                        if (changed)
                            FireEyeOpennessDidChange(eyeOpenness);
                        break;
                    }
                    case (uint) PropertyID.MouthOpenness:
                    {
                        changed = _mouthOpennessProperty.Read(stream, context);
                        if (changed)
                            FireMouthOpennessDidChange(mouthOpenness);
                        break;
                    }
                    case (uint) PropertyID.Present:
                    {
                        changed = _presentProperty.Read(stream, context);
                        if (changed)
                            FirePresentDidChange(present);
                        break;
                    }
                    case (uint) PropertyID.Reaction:
                    {
                        changed = _reactionProperty.Read(stream, context);
                        if (changed)
                            FireReactionDidChange(reaction);
                        break;
                    }
                    case (uint) PropertyID.Status:
                    {
                        changed = _statusProperty.Read(stream, context);
                        if (changed)
                            FireStatusDidChange(status);
                        break;
                    }
                    default:
                    {
                        // Unknown IDs are skipped, so data carrying properties this class does not
                        // define is passed over rather than misread.
                        stream.SkipProperty();
                        break;
                    }
                }
                anyPropertiesChanged |= changed;
            }
            // The backing fields are copied once, after the whole stream is consumed, and only if
            // at least one property changed.
            if (anyPropertiesChanged)
                UpdateBackingFields();
        }

        /// <summary>
        /// All nine fields are copied from the getters regardless of which ones changed, so the
        /// fields end up matching the live properties.
        /// </summary>
        private void UpdateBackingFields()
        {
            _position = position;
            _rotation = rotation;
            _gazeDirection = gazeDirection;
            _eyeOffset = eyeOffset;
            _eyeOpenness = eyeOpenness;
            _mouthOpenness = mouthOpenness;
            _present = present;
            _reaction = reaction;
            _status = status;
        }
    }
}
