/*
 * A Normcore model holding one reliably synced string under property ID 1. The setter ignores
 * unchanged values. Otherwise it stores the new value and invalidates the cached reliable length,
 * so the next write measures it again. WriteLength and Write both emit the meta model first and
 * then the string property. Read walks the incoming property IDs and copies the synced value into
 * the backing field when the string changed.
 */
using Normal.Realtime;
using Normal.Realtime.Serialization;

namespace Tangle.CommonRealtime
{
    /// <summary>
    /// Container for managing tokens in Normcore
    /// </summary>
    [RealtimeModel(true)]
    public class SessionIdModel : RealtimeModel
    {
        public enum PropertyID : uint
        {
            SerializedData = 1,
        }

        [RealtimeProperty(1, true, false)]
        private string _serializedData;

        private ReliableProperty<string> _serializedDataProperty;

        public string serializedData
        {
            get => _serializedDataProperty.value;
            set
            {
                // Returning early on an equal value avoids marking the model dirty and sending a
                // redundant update.
                if (_serializedDataProperty.value == value) return;
                _serializedDataProperty.value = value;
                InvalidateReliableLength();
            }
        }

        public SessionIdModel() : base(new MetaModel(), null)
        {
            // The property uses ID 1, the same ID that Read matches on. The backing field's
            // initial value (null unless set) is the starting value.
            _serializedDataProperty = new ReliableProperty<string>(1, _serializedData);
        }

        protected override void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent)
        {
            _serializedDataProperty.UnsubscribeCallback();
        }

        protected override int WriteLength(StreamContext context)
        {
            var length = MetaModelWriteLength(context);
            length += _serializedDataProperty.WriteLength(context);
            return length;
        }

        protected override void Write(WriteStream stream, StreamContext context)
        {
            WriteMetaModel(stream, context);
            var didWriteProperties = false;
            didWriteProperties |= _serializedDataProperty.Write(stream, context);
            // The context length is invalidated only when the property actually wrote data.
            if (didWriteProperties) InvalidateContextLength(context);
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            var anyPropertiesChanged = false;
            // ID 0 is the meta model and ID 1 is the string. Any other ID is skipped, so unknown
            // properties from the stream are read past without failing.
            while (stream.ReadNextPropertyID(out var propertyID))
            {
                var changed = false;
                switch (propertyID)
                {
                    case 0:
                        ReadMetaModel(stream, context);
                        break;
                    case 1:
                        changed = _serializedDataProperty.Read(stream, context);
                        break;
                    default:
                        stream.SkipProperty();
                        break;
                }
                anyPropertiesChanged |= changed;
            }

            // The backing field is refreshed only after the whole stream has been read, and only
            // if the string changed.
            if (anyPropertiesChanged)
                UpdateBackingFields();
        }

        private void UpdateBackingFields()
        {
            _serializedData = serializedData;
        }
    }
}
