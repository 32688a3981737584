/*
 * Wraps a string-keyed collection of AvatarStateModel entries as property 1 of a model, so a whole
 * set of avatar states is synchronized as one unit. The constructor registers the collection as a
 * child and wraps it in a ModelProperty. Serialization follows the same pattern as the per-avatar
 * model: length, then write, then an ID-driven read.
 */
using UnityEngine;
using Normal.Realtime;
using Normal.Realtime.Collections;
using Normal.Realtime.Serialization;

namespace Tangle.Avatar.Normcore
{
    [RealtimeModel(true)]
    public class AvatarStatesDictionaryModel : RealtimeModel
    {
        #region BEGIN_SERIALIZED_FIELDS

        /// <summary>
        /// The collection is a child model rather than a plain value, so it is held in a
        /// ModelProperty instead of a ReliableProperty.
        /// </summary>
        [RealtimeProperty(1u, true, false)]
        private StringKeyDictionary<AvatarStateModel> _dictionary;

        public enum PropertyID : uint 
        {
            Dictionary = 1u,
        }

        #endregion // END_SERIALIZED_FIELDS

        private ModelProperty<StringKeyDictionary<AvatarStateModel>> _dictionaryProperty;

        /// <summary>
        /// Dictionary
        /// </summary>
        public StringKeyDictionary<AvatarStateModel> dictionary => _dictionary;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarStatesDictionaryModel() : base(new MetaModel(), null)
        {
            // The assignment inside the array sets _dictionary before the next line uses it; with
            // the lines swapped, the ModelProperty would wrap null.
            SetChildren(new[] { _dictionary = new StringKeyDictionary<AvatarStateModel>() });
            // The same instance is both registered as a child and wrapped here, so entries changed
            // through dictionary are what this property serializes.
            _dictionaryProperty = new ModelProperty<StringKeyDictionary<AvatarStateModel>>(1u, _dictionary);
        }

        /// <summary>
        /// The length is the meta model's length plus the dictionary property's, matching what
        /// Write emits.
        /// </summary>
        protected override int WriteLength(StreamContext context)
        {
            var writeLength = MetaModelWriteLength(context);
            writeLength += _dictionaryProperty.WriteLength(context);
            return writeLength;
        }

        protected override void Write(WriteStream stream, StreamContext context)
        {
            WriteMetaModel(stream, context);
            var anyPropertiesChanged = false;
            // If the dictionary property reports a change, the context length is invalidated so
            // later sizing does not reuse a stale figure.
            anyPropertiesChanged |= _dictionaryProperty.Write(stream, context);
            if (anyPropertiesChanged)
                InvalidateContextLength(context);
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            var anyPropertiesChanged = false;
            // As in the avatar model, ID 0 is meta model data, ID 1 is the dictionary and any
            // other ID is skipped.
            while (stream.ReadNextPropertyID(out var propertyID))
            {
                var changed = false;
                switch (propertyID)
                {
                    case 0:
                    {
                        ReadMetaModel(stream, context);
                        break;
                    }
                    case (uint) PropertyID.Dictionary:
                    {
                        changed = _dictionaryProperty.Read(stream, context);
                        break;
                    }
                    default:
                    {
                        stream.SkipProperty();
                        break;
                    }
                }
                anyPropertiesChanged |= changed;
            }
            if (anyPropertiesChanged)
                UpdateBackingFields();
        }

        private void UpdateBackingFields()
        {
            _dictionary = dictionary;
        }
    }
}
