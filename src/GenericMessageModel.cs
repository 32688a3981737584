/*
 * Syncs a message string and an int counter reliably and raises no per-property events. Local sets
 * only mark the model for the next write. After every Read, onDidReadProperties fires whether or
 * not anything changed, so listeners read both values themselves.
 */
using System;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;

[RealtimeModel]
public class GenericMessageModel : RealtimeModel {
    public enum PropertyID : uint {
        LatestMessage = 1,
        Incrementor = 2,
    }

    // Raised after every read of this model's properties from the room.
    public event Action onDidReadProperties;

    /// <summary>
    /// Id 1 must match PropertyID.LatestMessage and its case in Read.
    /// </summary>
    [RealtimeProperty(1, true, false)]
    private string _latestMessage;
    private ReliableProperty<string> _latestMessageProperty;

    /// <summary>
    /// Id 2 must match PropertyID.Incrementor and its case in Read.
    /// </summary>
    [RealtimeProperty(2, true, false)]
    private int _incrementor;
    private ReliableProperty<int> _incrementorProperty;

    public string latestMessage {
        get => _latestMessageProperty.value;
        set {
            // Setting the same text again is dropped, so an identical message sends nothing unless
            // incrementor is also changed, which makes the model dirty.
            if (_latestMessageProperty.value == value) return;
            _latestMessageProperty.value = value;
            InvalidateReliableLength();
        }
    }

    public int incrementor {
        get => _incrementorProperty.value;
        set {
            // An equal value is ignored; any different int marks the property and invalidates the
            // reliable length.
            if (_incrementorProperty.value == value) return;
            _incrementorProperty.value = value;
            InvalidateReliableLength();
        }
    }

    public GenericMessageModel() : base(null) {
        // Both properties start from their defaults: a null message and 0.
        _latestMessageProperty = new ReliableProperty<string>((uint) PropertyID.LatestMessage, _latestMessage);
        _incrementorProperty = new ReliableProperty<int>((uint) PropertyID.Incrementor, _incrementor);
    }

    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _latestMessageProperty.UnsubscribeCallback();
        _incrementorProperty.UnsubscribeCallback();
    }

    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += _latestMessageProperty.WriteLength(context);
        length += _incrementorProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        var anyPropertiesDirty = false;
        anyPropertiesDirty |= _latestMessageProperty.Write(stream, context);
        anyPropertiesDirty |= _incrementorProperty.Write(stream, context);
        if (anyPropertiesDirty) InvalidateContextLength(context);
    }

    protected override void Read(ReadStream stream, StreamContext context) {
        var anyPropertiesChanged = false;
        // Loops until the stream has no more property ids; each id is read by its own property or
        // skipped.
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var propertyChanged = false;
            switch (propertyID) {
                case (uint) PropertyID.LatestMessage: {
                    propertyChanged = _latestMessageProperty.Read(stream, context);
                    break;
                }
                case (uint) PropertyID.Incrementor: {
                    propertyChanged = _incrementorProperty.Read(stream, context);
                    break;
                }
                default: {
                    // Unknown ids are skipped, so a stream with extra properties still parses.
                    stream.SkipProperty();
                    break;
                }
            }
            anyPropertiesChanged |= propertyChanged;
        }
        // The backing fields are refreshed only when a property actually changed.
        if (anyPropertiesChanged) UpdateBackingFields();
        // Runs even when nothing changed, for example after a Read that only skipped unknown ids;
        // a listener's exception is logged instead of escaping.
        try {
            onDidReadProperties?.Invoke();
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void UpdateBackingFields() {
        _latestMessage = latestMessage;
        _incrementor = incrementor;
    }
}
