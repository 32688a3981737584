/*
 * Syncs a reliable Color through the room with no change event. Local sets just mark it for the
 * next write, and remote values arrive silently, so readers must poll color.
 */
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class StaticColor_Model : RealtimeModel {
    public enum PropertyID : uint {
        /// <summary>
        /// Wire id; it must match the attribute id and the case in Read.
        /// </summary>
        Color = 1,
    }

    [RealtimeProperty(1, true, false)]
    private Color _color;
    private ReliableProperty<Color> _colorProperty;

    public Color color {
        get => _colorProperty.value;
        set {
            // The color already held is ignored, so nothing is resent.
            if (_colorProperty.value == value) return;
            _colorProperty.value = value;
            // Makes the reliable length be recomputed, so the next Write includes the color.
            InvalidateReliableLength();
        }
    }

    public StaticColor_Model() : base(null) {
        // Starts from the default Color struct, with every channel 0.
        _colorProperty = new ReliableProperty<Color>((uint) PropertyID.Color, _color);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _colorProperty.UnsubscribeCallback();
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _colorProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _colorProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.Color: {
                    // Read reports whether the color changed; here that only drives the
                    // backing-field refresh.
                    propertyChanged = _colorProperty.Read(stream, context);
                    break;
                }
                default: {
                    // Ids this model does not define are skipped.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // Updates the serialized field only when a read changed the value.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _color = color;
    }
}
