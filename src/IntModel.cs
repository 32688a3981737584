/*
 * Syncs one reliable int through the room with no change event. Local sets mark it for the next
 * write; values read from the room replace it silently, so users must read intValue to see
 * updates.
 */
using Normal.Realtime;
using Normal.Realtime.Serialization;

[RealtimeModel]
public class IntModel : RealtimeModel {
    public enum PropertyID : uint {
        /// <summary>
        /// Wire id, matched by the attribute id and by the case in Read.
        /// </summary>
        IntValue = 1,
    }

    [RealtimeProperty(1, true, false)]
    private int _intValue;
    private ReliableProperty<int> _intValueProperty;

    public int intValue {
        get => _intValueProperty.value;
        set {
            // Setting the current value again is ignored and sends nothing.
            if (_intValueProperty.value == value) return;
            _intValueProperty.value = value;
            // Makes the reliable length be recomputed, so the next Write includes the new int.
            InvalidateReliableLength();
        }
    }

    public IntModel() : base(null) {
        // Starts at the backing field's default, 0.
        _intValueProperty = new ReliableProperty<int>((uint) PropertyID.IntValue, _intValue);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _intValueProperty.UnsubscribeCallback();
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
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.IntValue: {
                    // Read reports whether the value changed; the only effect of that here is the
                    // backing-field refresh below.
                    propertyChanged = _intValueProperty.Read(stream, context);
                    break;
                }
                default: {
                    // Unknown ids are skipped, so the remaining properties still read.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // Copies the synced value into the serialized field only after a change.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _intValue = intValue;
    }
}
