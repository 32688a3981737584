/*
 * Keeps one Color in a reliable room property. Local assignments and changed values read from the
 * room both raise colorDidChange, so a listener can update visuals from a single handler.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class DynamicColor_Model : RealtimeModel {
    public enum PropertyID : uint {
        /// <summary>
        /// Wire id for the color; it must match the RealtimeProperty id above and the case in Read.
        /// </summary>
        Color = 1,
    }

    public delegate void PropertyChangedHandler<in T>(DynamicColor_Model model, T value);
    public event PropertyChangedHandler<Color> colorDidChange;

    [RealtimeProperty(1, true, true)]
    private Color _color;
    private ReliableProperty<Color> _colorProperty;

    public Color color {
        get => _colorProperty.value;
        set {
            // Assigning the color already held does nothing: no resend and no event.
            if (_colorProperty.value == value) return;
            _colorProperty.value = value;
            // Makes the reliable length be recomputed, so the next Write includes the new color.
            InvalidateReliableLength();
            FireColorDidChange(value);
        }
    }

    public DynamicColor_Model() : base(null) {
        // Starts from the default Color struct, all four channels 0, until a value is set or read.
        _colorProperty = new ReliableProperty<Color>((uint) PropertyID.Color, _color);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _colorProperty.UnsubscribeCallback();
    }

    private void FireColorDidChange(Color value) {
        try {
            // A listener's exception is logged, so a failing handler cannot break Read or the
            // setter.
            colorDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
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
                    propertyChanged = _colorProperty.Read(stream, context);
                    // Raised only for a real change reported by Read, with the color now held.
                    if (propertyChanged) FireColorDidChange(color);
                    break;
                }
                default: {
                    // Unknown property ids are skipped, not treated as errors.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // Updates the serialized field only after a read changed the value.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _color = color;
    }
}
