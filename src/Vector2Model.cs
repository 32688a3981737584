/*
 * Holds one Vector2 that the realtime system syncs between clients on the reliable channel. Local
 * writes go through the vector2Value setter, which updates the reliable property, marks the
 * reliable length stale and raises vector2ValueDidChange. Remote updates arrive through Read,
 * which walks the property IDs in the stream and raises the same event when the value changes.
 * WriteLength and Write serialize the single property. After a read that changed something, the
 * private backing field is copied from the property so the two agree.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class Vector2Model : RealtimeModel {
    public enum PropertyID : uint {
        Vector2Value = 1,
    }

    public delegate void PropertyChangedHandler<in T>(Vector2Model model, T value);

    public event PropertyChangedHandler<Vector2> vector2ValueDidChange;

    /// <summary>
    /// ID 1 matches PropertyID.Vector2Value, and the true second argument pairs with the
    /// ReliableProperty built in the constructor.
    /// </summary>
    [RealtimeProperty(1, true, true)]
    private Vector2 _vector2Value;

    public Vector2 vector2Value {
        get => _vector2ValueProperty.value;
        set {
            // An equal value returns early, so repeated writes neither invalidate the length nor
            // fire the event.
            if (_vector2ValueProperty.value == value) return;
            _vector2ValueProperty.value = value;
            // Marks the cached reliable write length stale, so the next send recomputes it with
            // the new value.
            InvalidateReliableLength();

            // Notify observers that the property changed
            FireVector2ValueDidChange(value);
        }
    }

    private ReliableProperty<Vector2> _vector2ValueProperty;

    public Vector2Model() : base(null) {
        // Setup properties
        _vector2ValueProperty = new ReliableProperty<Vector2>((uint) PropertyID.Vector2Value, _vector2Value);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        // Drops the property's callback subscription when the model is moved under a different
        // parent.
        _vector2ValueProperty.UnsubscribeCallback();
    }

    private void FireVector2ValueDidChange(Vector2 value) {
        // Listener exceptions are logged rather than rethrown, so one failing handler cannot abort
        // the setter or a Read partway through.
        try {
            vector2ValueDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _vector2ValueProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        // Write reports whether it wrote dirty data, and only then is the context length
        // invalidated.
        anyPropertiesDirty |= _vector2ValueProperty.Write(stream, context);

        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        // Reads IDs until the stream has none left. An unknown ID is skipped so the stream stays
        // aligned for the next ID.
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.Vector2Value: {
                    propertyChanged = _vector2ValueProperty.Read(stream, context);
                    // Fires with the freshly read value, and only when Read reports that it
                    // changed.
                    if (propertyChanged) FireVector2ValueDidChange(vector2Value);
                    break;
                }
                default: {
                    stream.SkipProperty();
                    break;
                }
            }

            anyPropertiesChanged |= propertyChanged;
        }

        // The backing field is synced once after the whole loop rather than once per property.
        if (anyPropertiesChanged) UpdateBackingFields();
    }

    private void UpdateBackingFields() {
        _vector2Value = vector2Value;
    }
}
