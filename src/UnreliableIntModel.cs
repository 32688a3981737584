/*
 * Keeps one int in sync over the unreliable channel. Local sets go into an UnreliableProperty,
 * mark the unreliable length stale and raise intValueDidChange. Serialization runs through
 * WriteLength and Write. Read consumes properties by ID, raises the event for each changed value
 * and then copies the value into the private field.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class UnreliableIntModel : RealtimeModel {
    public enum PropertyID : uint {
        IntValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(UnreliableIntModel model, T value);
    public event PropertyChangedHandler<int> intValueDidChange;

    [RealtimeProperty(1, false, true)]
    private int _intValue;
    private UnreliableProperty<int> _intValueProperty;

    public int intValue {
        get => _intValueProperty.value;
        set {
            // Assigning an equal int changes nothing and raises no event.
            if (_intValueProperty.value == value) return;
            _intValueProperty.value = value;
            InvalidateUnreliableLength();
            FireIntValueDidChange(value);
        }
    }

    public UnreliableIntModel() : base(null) {
        // The property starts at the field's default of 0.
        _intValueProperty = new UnreliableProperty<int>((uint) PropertyID.IntValue, _intValue);
    }

    private void FireIntValueDidChange(int value) {
        try {
            intValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            // The exception is logged so that neither the setter nor Read fails because of a
            // subscriber.
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _intValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _intValueProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        // The loop ends when ReadNextPropertyID returns false. An empty stream changes nothing and
        // raises no event.
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.IntValue: {
                    propertyChanged = _intValueProperty.Read(stream, context);
                    if (propertyChanged) FireIntValueDidChange(intValue);
                    break;
                }
                default: {
                    // An ID other than IntValue is stepped over, so the properties after it are
                    // still read.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // The field is copied only after a change, once per Read call.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _intValue = intValue;
    }
}
