/*
 * Syncs one reliable string through the room and raises stringValueDidChange for local assignments
 * and for changed values read from the room. Equal strings are not resent.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class StringModel : RealtimeModel {
    public enum PropertyID : uint {
        /// <summary>
        /// Wire id, matched by the attribute id and by the case in Read.
        /// </summary>
        StringValue = 1,
    }

    public delegate void PropertyChangedHandler<in T>(StringModel model, T value);
    public event PropertyChangedHandler<string> stringValueDidChange;

    [RealtimeProperty(1, true, true)]
    private string _stringValue;
    private ReliableProperty<string> _stringValueProperty;

    public string stringValue {
        get => _stringValueProperty.value;
        set {
            // String == compares contents, so an equal string from another instance, or null
            // assigned over null, changes nothing and fires nothing.
            if (_stringValueProperty.value == value) return;
            _stringValueProperty.value = value;
            // Makes the reliable length be recomputed, so the next Write carries the new text.
            InvalidateReliableLength();
            FireStringValueDidChange(value);
        }
    }

    public StringModel() : base(null) {
        // Starts as null, the backing field's default, until a value is set or read.
        _stringValueProperty = new ReliableProperty<string>((uint) PropertyID.StringValue, _stringValue);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _stringValueProperty.UnsubscribeCallback();
    }

    private void FireStringValueDidChange(string value) {
        try {
            // A subscriber's exception is logged so it does not break the setter or Read.
            stringValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _stringValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _stringValueProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.StringValue: {
                    propertyChanged = _stringValueProperty.Read(stream, context);
                    // Fires only when Read reports a change, with the string now held, which may
                    // be null.
                    if (propertyChanged) FireStringValueDidChange(stringValue);
                    break;
                }
                default: {
                    // Unknown ids are skipped so the rest of the stream is still read.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // Refreshes the serialized field only after a read changed the value.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _stringValue = stringValue;
    }
}
