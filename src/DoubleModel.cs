/*
 * Syncs one reliable double through the room and raises doubleValueDidChange both on local
 * assignment and when Read takes a changed value from the room. Writes send only when the property
 * is dirty.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class DoubleModel : RealtimeModel {
    public enum PropertyID : uint {
        DoubleValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(DoubleModel model, T value);
    public event PropertyChangedHandler<double> doubleValueDidChange;

    [RealtimeProperty(1, true, true)]
    private double _doubleValue;
    private ReliableProperty<double> _doubleValueProperty;

    public double doubleValue {
        get => _doubleValueProperty.value;
        set {
            // NaN never equals itself, so assigning NaN always passes this check, marks the
            // property and fires the event, even when NaN is already stored.
            if (_doubleValueProperty.value == value) return;
            _doubleValueProperty.value = value;
            // Makes the reliable length be recomputed, so the new value goes out on the next
            // Write.
            InvalidateReliableLength();
            FireDoubleValueDidChange(value);
        }
    }

    public DoubleModel() : base(null) {
        // The initial value is the backing field's default, 0.0.
        _doubleValueProperty = new ReliableProperty<double>((uint) PropertyID.DoubleValue, _doubleValue);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _doubleValueProperty.UnsubscribeCallback();
    }

    private void FireDoubleValueDidChange(double value) {
        try {
            // A handler's exception is logged so it does not propagate into the setter or into
            // Read.
            doubleValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _doubleValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _doubleValueProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.DoubleValue: {
                    propertyChanged = _doubleValueProperty.Read(stream, context);
                    // Fires only when Read reports that the value really changed, and passes the
                    // property's current value.
                    if (propertyChanged) FireDoubleValueDidChange(doubleValue);
                    break;
                }
                default: {
                    // An id this model does not know is skipped, so the rest of the stream still
                    // parses.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // Copies the live value into the serialized field only after something changed.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _doubleValue = doubleValue;
    }
}
