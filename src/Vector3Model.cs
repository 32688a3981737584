/*
 * Same shape as Vector2Model, but for a Vector3 carried on the unreliable channel. The property is
 * an UnreliableProperty, and the setter invalidates the unreliable length. A local write raises
 * vector3DidChange directly. A value decoded in Read raises it only when the read reports a
 * change, after which the backing field is refreshed from the property.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class Vector3Model : RealtimeModel
{
    public enum PropertyID : uint
    {
        Vector3 = 1,
    }
    
    public delegate void PropertyChangedHandler<in T>(Vector3Model model, T value);
    
    public event PropertyChangedHandler<Vector3> vector3DidChange;
    
    /// <summary>
    /// ID 1 matches PropertyID.Vector3, and the false second argument pairs with the
    /// UnreliableProperty below.
    /// </summary>
    [RealtimeProperty(1, false, true)]
    private Vector3 _vector3;
    
    
    private UnreliableProperty<Vector3> _vector3Property;
    
    public Vector3 vector3
    {
        get => _vector3Property.value;
        set
        {
            // Writing the current value again returns here, with no length invalidation and no
            // event.
            if (_vector3Property.value == value) return;
            _vector3Property.value = value;
            // Only the unreliable length is invalidated, because this property never travels on
            // the reliable path.
            InvalidateUnreliableLength();
            
            // Notify observers that the property changed
            FireVector3DidChange(value);
        }
    }

    public Vector3Model() : base(null)
    {
        // Setup properties
        _vector3Property = new UnreliableProperty<Vector3>((uint) PropertyID.Vector3, _vector3);
    }

    private void FireVector3DidChange(Vector3 value)
    {
        // A handler that throws is logged, so the setter or Read still completes.
        try
        {
            vector3DidChange?.Invoke(this, value);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    protected override int WriteLength(StreamContext context)
    {
        var length = 0;
        length += _vector3Property.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context)
    {
        var anyPropertiesDirty = false;
        // The context length is invalidated only when the property reports dirty data was written.
        anyPropertiesDirty |= _vector3Property.Write(stream, context);
        
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context)
    {
        var anyPropertiesChanged = false;
        // Loops until no IDs remain. Unrecognised IDs are skipped so the following IDs still
        // decode in place.
        while (stream.ReadNextPropertyID(out var propertyID))
        {
            var propertyChanged = false;
            switch (propertyID)
            {
                case (uint) PropertyID.Vector3:
                {
                    propertyChanged = _vector3Property.Read(stream, context);
                    // Raised with the value now held by the property, only when it actually
                    // changed.
                    if (propertyChanged) FireVector3DidChange(vector3);
                    break;
                }
                default:
                {
                    stream.SkipProperty();
                    break;
                }
            }
            
            anyPropertiesChanged |= propertyChanged;
        }
        
        // Copies the property into _vector3 once the whole stream has been read.
        if (anyPropertiesChanged) UpdateBackingFields();
    }
    
    private void UpdateBackingFields()
    {
        _vector3 = vector3;
    }
}
