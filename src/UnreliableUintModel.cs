/*
 * Keeps one uint in sync over the unreliable channel. The setter writes through an
 * UnreliableProperty, marks the unreliable length stale and raises uintValueDidChange. Write and
 * WriteLength send the value, while Read applies incoming values by ID, raises the same event and
 * mirrors the result into the private field.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class UnreliableUintModel : RealtimeModel {
    public enum PropertyID : uint {
        UintValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(UnreliableUintModel model, T value);
    public event PropertyChangedHandler<uint> uintValueDidChange;

    [RealtimeProperty(1, false, true)]
    private uint _uintValue;
    private UnreliableProperty<uint> _uintValueProperty;

    public uint uintValue {
        get => _uintValueProperty.value;
        set {
            // For example, setting 7 while the property already holds 7 does nothing.
            if (_uintValueProperty.value == value) return;
            _uintValueProperty.value = value;
            InvalidateUnreliableLength();
            FireUintValueDidChange(value);
        }
    }

    public UnreliableUintModel() : base(null) {
        // Construction seeds the property from the field, which is 0 at that point.
        _uintValueProperty = new UnreliableProperty<uint>((uint) PropertyID.UintValue, _uintValue);
    }

    private void FireUintValueDidChange(uint value) {
        try {
            uintValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            // The exception is logged, so a failing handler does not break a set or a read.
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _uintValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _uintValueProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.UintValue: {
                    propertyChanged = _uintValueProperty.Read(stream, context);
                    // The event carries the value as read, taken from the getter after Read has
                    // applied it.
                    if (propertyChanged) FireUintValueDidChange(uintValue);
                    break;
                }
                default: {
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // The private field is refreshed only if some property changed.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _uintValue = uintValue;
    }
}
