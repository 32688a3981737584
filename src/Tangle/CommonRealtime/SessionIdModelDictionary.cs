/*
 * A Normcore model whose only content is a string-keyed dictionary of SessionIdModel entries,
 * synced as property 1. The constructor creates the dictionary, registers it as the model's single
 * child, and wraps it in a ModelProperty. The public accessor exposes that same dictionary.
 * Serialization follows the same order as SessionIdModel: the meta model first, then the
 * dictionary property. Read matches ID 0 to the meta model and ID 1 to the dictionary, and skips
 * any other ID.
 */
using Normal.Realtime;
using Normal.Realtime.Collections;
using Normal.Realtime.Serialization;

namespace Tangle.CommonRealtime
{
    /// <summary>
    /// Container for managing sessionId in Normcore
    /// </summary>
    [RealtimeModel(true)]
    public class SessionIdModelDictionary : RealtimeModel
    {
        public enum PropertyID : uint
        {
            SessionUserModels = 1,
        }

        [RealtimeProperty(1, true, false)]
        private StringKeyDictionary<SessionIdModel> _sessionUserModels;

        private ModelProperty<StringKeyDictionary<SessionIdModel>> _sessionUserModelsProperty;

        public StringKeyDictionary<SessionIdModel> sessionUserModels => _sessionUserModels;

        public SessionIdModelDictionary() : base(new MetaModel(), null)
        {
            // The dictionary must be registered through SetChildren before the property wrapper is
            // built. That way the same instance is both a child model and the payload of property
            // 1.
            var childModels = new RealtimeModel[1];
            _sessionUserModels = new StringKeyDictionary<SessionIdModel>();
            childModels[0] = _sessionUserModels;
            SetChildren(childModels);
            // ID 1 here must match the case 1 branch in Read.
            _sessionUserModelsProperty = new ModelProperty<StringKeyDictionary<SessionIdModel>>(1, _sessionUserModels);
        }

        protected override int WriteLength(StreamContext context)
        {
            var length = MetaModelWriteLength(context);
            length += _sessionUserModelsProperty.WriteLength(context);
            return length;
        }

        protected override void Write(WriteStream stream, StreamContext context)
        {
            WriteMetaModel(stream, context);
            var didWriteProperties = false;
            didWriteProperties |= _sessionUserModelsProperty.Write(stream, context);
            if (didWriteProperties) InvalidateContextLength(context);
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            var anyPropertiesChanged = false;
            while (stream.ReadNextPropertyID(out var propertyID))
            {
                var changed = false;
                switch (propertyID)
                {
                    case 0:
                        ReadMetaModel(stream, context);
                        break;
                    case 1:
                        // Reading property 1 passes the stream on to the dictionary's own model,
                        // which applies the entry changes itself. The returned flag records
                        // whether anything changed.
                        changed = _sessionUserModelsProperty.Read(stream, context);
                        break;
                    // Unknown property IDs are skipped, so extra properties in the stream do not
                    // break the read.
                    default:
                        stream.SkipProperty();
                        break;
                }
                anyPropertiesChanged |= changed;
            }

            if (anyPropertiesChanged)
                UpdateBackingFields();
        }

        private void UpdateBackingFields()
        {
            _sessionUserModels = sessionUserModels;
        }
    }
}
