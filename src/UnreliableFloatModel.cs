/*
 * Keeps one float in sync over the unreliable channel. The setter stores into an
 * UnreliableProperty, marks the unreliable length stale and raises floatValueDidChange. Write and
 * WriteLength serialize the value, and Read applies incoming values by ID, raising the same event
 * and copying the result into the private field.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class UnreliableFloatModel : RealtimeModel {
    public enum PropertyID : uint {
        FloatValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(UnreliableFloatModel model, T value);
    public event PropertyChangedHandler<float> floatValueDidChange;

    /// <summary>
    /// The second argument is false here, where UintModel passes true. This matches the use of
    /// UnreliableProperty instead of ReliableProperty.
    /// </summary>
    [RealtimeProperty(1, false, true)]
    private float _floatValue;
    private UnreliableProperty<float> _floatValueProperty;

    public float floatValue {
        get => _floatValueProperty.value;
        set {
            // This uses float equality. 0f and -0f compare equal, so switching between them is
            // ignored. NaN never equals itself, so setting NaN again always invalidates the length
            // and raises the event.
            if (_floatValueProperty.value == value) return;
            _floatValueProperty.value = value;
            InvalidateUnreliableLength();
            FireFloatValueDidChange(value);
        }
    }

    public UnreliableFloatModel() : base(null) {
        _floatValueProperty = new UnreliableProperty<float>((uint) PropertyID.FloatValue, _floatValue);
    }

    private void FireFloatValueDidChange(float value) {
        try {
            floatValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _floatValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _floatValueProperty.Write(stream, context);
        // If anything was written, the context's cached length is invalidated as well.
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.FloatValue: {
                    propertyChanged = _floatValueProperty.Read(stream, context);
                    // The event gets the value after Read has applied it, taken from the getter.
                    if (propertyChanged) FireFloatValueDidChange(floatValue);
                    break;
                }
                default: {
                    // An unknown ID is skipped instead of stopping the read.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // The private field is updated only when a property actually changed.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _floatValue = floatValue;
    }
}
