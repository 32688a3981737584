/*
 * Syncs one reliable bool through the room. A local set marks it for the next write and raises
 * boolValueDidChange at once. A value read from the room raises the same event, so subscribers see
 * changes from either side.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class BoolModel : RealtimeModel {
    /// <summary>
    /// The value is the property id written on the wire and matched in Read; it must agree with the
    /// first argument of the RealtimeProperty attribute.
    /// </summary>
    public enum PropertyID : uint {
        BoolValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(BoolModel model, T value);
    public event PropertyChangedHandler<bool> boolValueDidChange;

    [RealtimeProperty(1, true, true)]
    private bool _boolValue;
    private ReliableProperty<bool> _boolValueProperty;

    public bool boolValue {
        get => _boolValueProperty.value;
        set {
            // An equal value is ignored, so setting the current value again neither resends it nor
            // fires the event.
            if (_boolValueProperty.value == value) return;
            _boolValueProperty.value = value;
            // Makes the reliable length be recomputed, so the next Write includes the new value.
            InvalidateReliableLength();
            FireBoolValueDidChange(value);
        }
    }

    public BoolModel() : base(null) {
        // The property starts from the backing field's default, false.
        _boolValueProperty = new ReliableProperty<bool>((uint) PropertyID.BoolValue, _boolValue);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _boolValueProperty.UnsubscribeCallback();
    }

    private void FireBoolValueDidChange(bool value) {
        try {
            // A subscriber's exception is logged, not thrown, so it cannot abort the setter or a
            // Read in progress.
            boolValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _boolValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _boolValueProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.BoolValue: {
                    propertyChanged = _boolValueProperty.Read(stream, context);
                    if (propertyChanged) FireBoolValueDidChange(boolValue);
                    break;
                }
                default: {
                    // Unknown ids are skipped, so data that carries extra properties still reads.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        // Keeps the serialized backing field equal to the value just read from the room.
        _boolValue = boolValue;
    }
}
