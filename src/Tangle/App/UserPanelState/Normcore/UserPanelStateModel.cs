/*
 * Holds one user's panel state as eight networked values: room id, mic, overlay, fingieState,
 * status text, video, screen share and transitioning. It keeps those values in step between local
 * code and a Normcore room. Each value lives in a ReliableProperty whose numeric ID matches its
 * attribute and its PropertyID member. Local setters update the property, invalidate the cached
 * length and raise a change event. Write and WriteLength handle the meta model and then every
 * property in ID order. Read applies incoming properties, raises the same events for each changed
 * one, then copies all values into the private backing fields.
 */
namespace Tangle.App.UserPanelState.Normcore {
    using global::System;
	using global::System.Collections.Generic;
	using global::UnityEngine;
	using global::Normal.Realtime.Serialization;
	using global::Normal.Realtime;

[RealtimeModel(true)]
public class UserPanelStateModel : RealtimeModel {
    /// <summary>
    /// Signature of the per-property change events, passing the model and the new value. T is
    /// declared in, so a handler typed on object can also be attached to the string event.
    /// </summary>
    public delegate void PropertyChangedHandler<in T>(UserPanelStateModel model, T value);

    /// <summary>
    /// Attribute IDs 1 to 8 must equal the ID given to the matching ReliableProperty in the
    /// constructor and the matching PropertyID member, or Read would route incoming values to the
    /// wrong property. These fields only seed the properties and are refreshed by
    /// UpdateBackingFields, which only Read calls.
    /// </summary>
    [RealtimeProperty(1, true, true)]
    private uint _currentRoomId;

    [RealtimeProperty(2, true, true)]
    private bool _isMicOn;

    [RealtimeProperty(3, true, true)]
    private uint _panelOverlayState;

    [RealtimeProperty(4, true, true)]
    private float _fingieState;

    [RealtimeProperty(5, true, true)]
    private string _userStatus;

    [RealtimeProperty(6, true, true)]
    private bool _isVideoOn;

    [RealtimeProperty(7, true, true)]
    private bool _isScreenShareOn;

    [RealtimeProperty(8, true, true)]
    private bool _isTransitioning;

    /// <summary>
    /// Each ReliableProperty holds the live value that the getters return and that Write,
    /// WriteLength and Read serialize.
    /// </summary>
    private ReliableProperty<uint> _currentRoomIdProperty;

    private ReliableProperty<bool> _isMicOnProperty;

    private ReliableProperty<uint> _panelOverlayStateProperty;

    private ReliableProperty<float> _fingieStateProperty;

    private ReliableProperty<string> _userStatusProperty;

    private ReliableProperty<bool> _isVideoOnProperty;

    private ReliableProperty<bool> _isScreenShareOnProperty;

    private ReliableProperty<bool> _isTransitioningProperty;

    /// <summary>
    /// Each event is raised both after a local set and after Read applies a changed remote value,
    /// so the arguments alone do not tell a subscriber which side made the change.
    /// </summary>
    public event PropertyChangedHandler<uint> currentRoomIdDidChange;

    public event PropertyChangedHandler<bool> isMicOnDidChange;

    public event PropertyChangedHandler<uint> panelOverlayStateDidChange;

    public event PropertyChangedHandler<float> fingieStateDidChange;

    public event PropertyChangedHandler<string> userStatusDidChange;

    public event PropertyChangedHandler<bool> isVideoOnDidChange;

    public event PropertyChangedHandler<bool> isScreenShareOnDidChange;

    public event PropertyChangedHandler<bool> isTransitioningDidChange;

    /// <summary>
    /// Wire IDs that Read switches on; 0 is left out because Read treats it as the meta model.
    /// </summary>
    public enum PropertyID : uint {
        CurrentRoomId = 1,
        IsMicOn = 2,
        PanelOverlayState = 3,
        FingieState = 4,
        UserStatus = 5,
        IsVideoOn = 6,
        IsScreenShareOn = 7,
        IsTransitioning = 8,
    }

    public uint currentRoomId {
        get {
            return _currentRoomIdProperty.value;
        }
        set {
            // Assigning the current value returns early, so nothing is invalidated or fired:
            // setting currentRoomId to 5 twice raises currentRoomIdDidChange once. Otherwise the
            // event fires last, after the property and length are updated, so handlers already
            // read the new value. Every setter below follows this sequence.
            if (_currentRoomIdProperty.value == value) return;
            _currentRoomIdProperty.value = value;
            InvalidateReliableLength();
            FireCurrentRoomIdDidChange(value);
        }
    }

    public bool isMicOn {
        get {
            return _isMicOnProperty.value;
        }
        set {
            if (_isMicOnProperty.value == value) return;
            _isMicOnProperty.value = value;
            InvalidateReliableLength();
            FireIsMicOnDidChange(value);
        }
    }

    public uint panelOverlayState {
        get {
            return _panelOverlayStateProperty.value;
        }
        set {
            if (_panelOverlayStateProperty.value == value) return;
            _panelOverlayStateProperty.value = value;
            InvalidateReliableLength();
            FirePanelOverlayStateDidChange(value);
        }
    }

    public float fingieState {
        get {
            return _fingieStateProperty.value;
        }
        set {
            // Float equality is exact, so even 0.5f to 0.5000001f counts as a change and is sent.
            if (_fingieStateProperty.value == value) return;
            _fingieStateProperty.value = value;
            InvalidateReliableLength();
            FireFingieStateDidChange(value);
        }
    }

    public string userStatus {
        get {
            return _userStatusProperty.value;
        }
        set {
            // Strings compare by content here, so assigning an equal but separate string instance
            // raises no event.
            if (_userStatusProperty.value == value) return;
            _userStatusProperty.value = value;
            InvalidateReliableLength();
            FireUserStatusDidChange(value);
        }
    }

    public bool isVideoOn {
        get {
            return _isVideoOnProperty.value;
        }
        set {
            if (_isVideoOnProperty.value == value) return;
            _isVideoOnProperty.value = value;
            InvalidateReliableLength();
            FireIsVideoOnDidChange(value);
        }
    }

    public bool isScreenShareOn {
        get {
            return _isScreenShareOnProperty.value;
        }
        set {
            if (_isScreenShareOnProperty.value == value) return;
            _isScreenShareOnProperty.value = value;
            InvalidateReliableLength();
            FireIsScreenShareOnDidChange(value);
        }
    }

    public bool isTransitioning {
        get {
            return _isTransitioningProperty.value;
        }
        set {
            if (_isTransitioningProperty.value == value) return;
            _isTransitioningProperty.value = value;
            InvalidateReliableLength();
            FireIsTransitioningDidChange(value);
        }
    }

    /// <summary>
    /// The base gets a fresh MetaModel and a null parent. Each property is seeded from a backing
    /// field that still holds its type default: 0, false, 0f, or null for userStatus.
    /// </summary>
    public UserPanelStateModel() : base(new MetaModel(), null) {
        _currentRoomIdProperty = new ReliableProperty<uint>(1, _currentRoomId);
        _isMicOnProperty = new ReliableProperty<bool>(2, _isMicOn);
        _panelOverlayStateProperty = new ReliableProperty<uint>(3, _panelOverlayState);
        _fingieStateProperty = new ReliableProperty<float>(4, _fingieState);
        _userStatusProperty = new ReliableProperty<string>(5, _userStatus);
        _isVideoOnProperty = new ReliableProperty<bool>(6, _isVideoOn);
        _isScreenShareOnProperty = new ReliableProperty<bool>(7, _isScreenShareOn);
        _isTransitioningProperty = new ReliableProperty<bool>(8, _isTransitioning);
    }

    /// <summary>
    /// On a parent change all eight properties unsubscribe their callbacks; the public change
    /// events are left as they are.
    /// </summary>
    protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) {
        _currentRoomIdProperty.UnsubscribeCallback();
        _isMicOnProperty.UnsubscribeCallback();
        _panelOverlayStateProperty.UnsubscribeCallback();
        _fingieStateProperty.UnsubscribeCallback();
        _userStatusProperty.UnsubscribeCallback();
        _isVideoOnProperty.UnsubscribeCallback();
        _isScreenShareOnProperty.UnsubscribeCallback();
        _isTransitioningProperty.UnsubscribeCallback();
    }

    /// <summary>
    /// Each Fire method wraps its event in try/catch and logs with Debug.LogException, so a
    /// throwing subscriber cannot abort a setter or the Read loop. A multicast delegate stops at
    /// the first handler that throws, so later subscribers miss that change.
    /// </summary>
    private void FireCurrentRoomIdDidChange(uint value) {
        try {
            currentRoomIdDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireIsMicOnDidChange(bool value) {
        try {
            isMicOnDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FirePanelOverlayStateDidChange(uint value) {
        try {
            panelOverlayStateDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireFingieStateDidChange(float value) {
        try {
            fingieStateDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireUserStatusDidChange(string value) {
        try {
            userStatusDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireIsVideoOnDidChange(bool value) {
        try {
            isVideoOnDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireIsScreenShareOnDidChange(bool value) {
        try {
            isScreenShareOnDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    private void FireIsTransitioningDidChange(bool value) {
        try {
            isTransitioningDidChange?.Invoke(this, value);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }
    }

    /// <summary>
    /// Must sum the same parts in the same order that Write emits. A property added to Write but
    /// not here would make the computed length disagree with the bytes written.
    /// </summary>
    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += MetaModelWriteLength(context);
        length += _currentRoomIdProperty.WriteLength(context);
        length += _isMicOnProperty.WriteLength(context);
        length += _panelOverlayStateProperty.WriteLength(context);
        length += _fingieStateProperty.WriteLength(context);
        length += _userStatusProperty.WriteLength(context);
        length += _isVideoOnProperty.WriteLength(context);
        length += _isScreenShareOnProperty.WriteLength(context);
        length += _isTransitioningProperty.WriteLength(context);
        return length;
    }

    /// <summary>
    /// Each property's Write returns a flag. If any flag is true, InvalidateContextLength is called
    /// for this context.
    /// </summary>
    protected override void Write(WriteStream stream, StreamContext context) {
        WriteMetaModel(stream, context);
        var changedProperties = false;
        changedProperties |= _currentRoomIdProperty.Write(stream, context);
        changedProperties |= _isMicOnProperty.Write(stream, context);
        changedProperties |= _panelOverlayStateProperty.Write(stream, context);
        changedProperties |= _fingieStateProperty.Write(stream, context);
        changedProperties |= _userStatusProperty.Write(stream, context);
        changedProperties |= _isVideoOnProperty.Write(stream, context);
        changedProperties |= _isScreenShareOnProperty.Write(stream, context);
        changedProperties |= _isTransitioningProperty.Write(stream, context);
        if (changedProperties) InvalidateContextLength(context);
    }

    /// <summary>
    /// Reads property IDs until the stream has none left. ID 0 goes to the meta model. IDs 1 to 8
    /// go to their property, and a reported change fires the matching event at once with the
    /// getter's value. Any other ID is passed over with SkipProperty instead of being misread.
    /// </summary>
    protected override void Read(ReadStream stream, StreamContext context) {
        var changedProperties = false;
        while (stream.ReadNextPropertyID(out var propertyID)) {
            var changedThisProperty = false;
            switch (propertyID) {
                case 0: {
                    ReadMetaModel(stream, context);
                    break;
                }
                case (uint) PropertyID.CurrentRoomId: {
                    changedThisProperty = _currentRoomIdProperty.Read(stream, context);
                    if (changedThisProperty) FireCurrentRoomIdDidChange(currentRoomId);
                    break;
                }
                case (uint) PropertyID.IsMicOn: {
                    changedThisProperty = _isMicOnProperty.Read(stream, context);
                    if (changedThisProperty) FireIsMicOnDidChange(isMicOn);
                    break;
                }
                case (uint) PropertyID.PanelOverlayState: {
                    changedThisProperty = _panelOverlayStateProperty.Read(stream, context);
                    if (changedThisProperty) FirePanelOverlayStateDidChange(panelOverlayState);
                    break;
                }
                case (uint) PropertyID.FingieState: {
                    changedThisProperty = _fingieStateProperty.Read(stream, context);
                    if (changedThisProperty) FireFingieStateDidChange(fingieState);
                    break;
                }
                case (uint) PropertyID.UserStatus: {
                    changedThisProperty = _userStatusProperty.Read(stream, context);
                    if (changedThisProperty) FireUserStatusDidChange(userStatus);
                    break;
                }
                case (uint) PropertyID.IsVideoOn: {
                    changedThisProperty = _isVideoOnProperty.Read(stream, context);
                    if (changedThisProperty) FireIsVideoOnDidChange(isVideoOn);
                    break;
                }
                case (uint) PropertyID.IsScreenShareOn: {
                    changedThisProperty = _isScreenShareOnProperty.Read(stream, context);
                    if (changedThisProperty) FireIsScreenShareOnDidChange(isScreenShareOn);
                    break;
                }
                case (uint) PropertyID.IsTransitioning: {
                    changedThisProperty = _isTransitioningProperty.Read(stream, context);
                    if (changedThisProperty) FireIsTransitioningDidChange(isTransitioning);
                    break;
                }
                default: {
                    stream.SkipProperty();
                    break;
                }
            }
            // Events fire inside the loop, before UpdateBackingFields runs. A handler therefore
            // sees new values through the getters while the backing fields still hold the previous
            // snapshot.
            changedProperties |= changedThisProperty;
        }

        // Backing fields are refreshed once after the whole stream, and only if at least one
        // property changed.
        if (changedProperties) {
            UpdateBackingFields();
        }
    }

    /// <summary>
    /// Copies every live value into its backing field, including values that Read did not touch.
    /// </summary>
    private void UpdateBackingFields() {
        _currentRoomId = currentRoomId;
        _isMicOn = isMicOn;
        _panelOverlayState = panelOverlayState;
        _fingieState = fingieState;
        _userStatus = userStatus;
        _isVideoOn = isVideoOn;
        _isScreenShareOn = isScreenShareOn;
        _isTransitioning = isTransitioning;
    }
}
    }
