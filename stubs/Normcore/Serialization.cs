// Stand-in for Normal.Realtime.Serialization (Normcore): the streams and properties the generated models
// use. Nothing is encoded: a WriteStream is an in-memory list of (property id, value) records, a nested
// model's records travel as a nested WriteStream, and a ReadStream walks one such list.
using System.Collections.Generic;

namespace Normal.Realtime.Serialization
{
    // What a write or read is for: a full model (join, insert, correction) or only the changes; whether it is
    // the server applying one client's changes (ownership is checked there).
    public sealed class StreamContext
    {
        internal bool fullModel, shallow, server;
        internal int sender = -1;
        internal readonly List<(RealtimeModel server, RealtimeModel client)> corrections = new List<(RealtimeModel, RealtimeModel)>();
        internal readonly List<System.Action> finish = new List<System.Action>();

        // At the server a non-owner's change to an owned model is refused; the sender later gets the server's values back.
        internal bool Accepts(ReadStream stream)
        {
            if (!server || fullModel || stream.model.WritableBy(sender)) return true;
            corrections.Add((stream.model, stream.source));
            return false;
        }
    }

    public sealed class WriteStream
    {
        internal readonly RealtimeModel model;
        internal readonly List<(uint id, object value)> records = new List<(uint, object)>();
        internal WriteStream(RealtimeModel model) => this.model = model;
        internal void Write(uint propertyID, object value) => records.Add((propertyID, value));
    }

    public sealed class ReadStream
    {
        internal readonly RealtimeModel model, source;
        readonly List<(uint id, object value)> _records;
        int _index = -1;

        internal ReadStream(RealtimeModel model, WriteStream data)
        {
            this.model = model;
            source = data.model;
            _records = data.records;
        }

        internal object value => _records[_index].value;

        public bool ReadNextPropertyID(out uint propertyID)
        {
            propertyID = ++_index < _records.Count ? _records[_index].id : 0;
            return _index < _records.Count;
        }

        public void SkipProperty() { }
    }

    // A value property: setting it marks it for the next write of changes.
    public class ReliableProperty<T>
    {
        readonly uint _id;
        T _value;
        bool _dirty;

        public ReliableProperty(uint propertyID, T value)
        {
            _id = propertyID;
            _value = value;
        }

        public T value
        {
            get => _value;
            set { _value = value; _dirty = true; }
        }

        public int WriteLength(StreamContext context) => _dirty || context.fullModel ? 1 : 0;

        public bool Write(WriteStream stream, StreamContext context)
        {
            if (!_dirty && !context.fullModel) return false;
            stream.Write(_id, _value);
            _dirty = false;
            return true;
        }

        // True when the value read differs from the one held.
        public bool Read(ReadStream stream, StreamContext context)
        {
            if (!context.Accepts(stream)) return false;
            var incoming = (T)stream.value;
            var changed = !EqualityComparer<T>.Default.Equals(_value, incoming);
            _value = incoming;
            if (changed && context.server && !context.fullModel)
            {
                _dirty = true;
                stream.model.MarkDirty();
            }
            return changed;
        }

        // The in-process room confirms every write within the frame, so no acknowledgement is left pending to drop.
        public void UnsubscribeCallback() { }
    }

    // Delivered like a reliable property: the in-process room loses nothing.
    public class UnreliableProperty<T> : ReliableProperty<T>
    {
        public UnreliableProperty(uint propertyID, T value) : base(propertyID, value) { }
    }

    // A child model: its records travel nested under the property id.
    public class ModelProperty<T> where T : RealtimeModel
    {
        readonly uint _id;
        readonly T _model;

        public ModelProperty(uint propertyID, T model)
        {
            _id = propertyID;
            _model = model;
        }

        public int WriteLength(StreamContext context) => _model.dirty || context.fullModel ? 1 : 0;

        public bool Write(WriteStream stream, StreamContext context)
        {
            if (context.shallow || !context.fullModel && !_model.dirty) return false;
            var child = _model.WriteTo(context);
            if (child.records.Count == 0 && !context.fullModel) return false;
            stream.Write(_id, child);
            return true;
        }

        public bool Read(ReadStream stream, StreamContext context)
        {
            _model.ReadFrom((WriteStream)stream.value, context);
            return false;
        }
    }
}
