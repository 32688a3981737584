/*
 * Wraps a string-keyed StringKeyDictionary of UserPanelStateModel entries as the single child of a
 * Normcore realtime model, so per-user panel states sync as one collection. The dictionary is
 * created once in the constructor and exposed read-only. Write, WriteLength and Read hand it to a
 * ModelProperty with ID 1.
 */
namespace Tangle.App.UserPanelState.Normcore {
    using global::System;
	using global::System.Collections.Generic;
	using global::UnityEngine;
	using global::Normal.Realtime.Serialization;
	using global::Normal.Realtime;
	using global::Normal.Realtime.Collections;

[RealtimeModel(true)]
public class UserPanelStatesDictionary : RealtimeModel {
    [RealtimeProperty(1, true, false)]
    private StringKeyDictionary<UserPanelStateModel> _userPanelStatesDictionary;

    private ModelProperty<StringKeyDictionary<UserPanelStateModel>> _userPanelStatesDictionaryProperty;

    public enum PropertyID : uint {
        UserPanelStatesDictionary = 1,
    }

    public StringKeyDictionary<UserPanelStateModel> userPanelStatesDictionary => _userPanelStatesDictionary;

    /// <summary>
    /// The dictionary is registered with SetChildren before it is wrapped in ModelProperty ID 1.
    /// Its reference is never replaced afterwards, so callers may hold on to it.
    /// </summary>
    public UserPanelStatesDictionary() : base(new MetaModel(), null) {
        _userPanelStatesDictionary = new StringKeyDictionary<UserPanelStateModel>();
        SetChildren(new RealtimeModel[] {_userPanelStatesDictionary});
        _userPanelStatesDictionaryProperty = new ModelProperty<StringKeyDictionary<UserPanelStateModel>>(1, _userPanelStatesDictionary);
    }

    /// <summary>
    /// Meta model size plus the dictionary property's size, matching what Write emits.
    /// </summary>
    protected override int WriteLength(StreamContext context) {
        var length = 0;
        length += MetaModelWriteLength(context);
        length += _userPanelStatesDictionaryProperty.WriteLength(context);
        return length;
    }

    protected override void Write(WriteStream stream, StreamContext context) {
        WriteMetaModel(stream, context);
        var changedProperties = false;
        changedProperties |= _userPanelStatesDictionaryProperty.Write(stream, context);
        if (changedProperties) InvalidateContextLength(context);
    }

    /// <summary>
    /// No event is raised for the dictionary property here. ID 0 is read as the meta model, and
    /// unknown IDs are skipped.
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
                case (uint) PropertyID.UserPanelStatesDictionary: {
                    changedThisProperty = _userPanelStatesDictionaryProperty.Read(stream, context);
                    break;
                }
                default: {
                    stream.SkipProperty();
                    break;
                }
            }
            changedProperties |= changedThisProperty;
        }

        if (changedProperties) {
            UpdateBackingFields();
        }
    }

    private void UpdateBackingFields() {
        _userPanelStatesDictionary = userPanelStatesDictionary;
    }
}
    }
