// Stand-in for Normal.Realtime.Collections.StringKeyDictionary<TValue> (Normcore): a synced collection of
// models by string key. A local Insert takes effect at once (didInsertModelForKey, remote = false) and is
// confirmed by the room a frame later (callback); a Remove waits for the room, then calls back before the
// local didRemoveModelForKey. The other clients get both with remote = true.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime.Serialization;
using UnityEngine;

namespace Normal.Realtime.Collections
{
    public class StringKeyDictionary<TValue> : RealtimeModel, IEnumerable<KeyValuePair<string, TValue>> where TValue : RealtimeModel, new()
    {
        public delegate void ModelAdded(StringKeyDictionary<TValue> dictionary, string key, TValue model, bool remote);
        public delegate void ModelRemoved(StringKeyDictionary<TValue> dictionary, string key, bool remote);

        public event ModelAdded didInsertModelForKey;
        public event ModelRemoved didRemoveModelForKey;

        const uint InsertID = 1, RemoveID = 2, UpdateID = 3;

        // One change on the way to the room: an insert carries the model's full state, a remove only the key.
        sealed class Op
        {
            public string key;
            public TValue model;
            public WriteStream data;
            public Action<bool> callback;
        }

        readonly Dictionary<string, TValue> _entries = new Dictionary<string, TValue>();
        readonly List<Op> _ops = new List<Op>();

        public StringKeyDictionary() : base(null) { }

        public int Count => _entries.Count;
        public bool ContainsKey(string key) => _entries.ContainsKey(key);

        // Enumerates a copy, so handlers may change the dictionary meanwhile.
        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator() => _entries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Insert(string key, TValue model, Action<bool> callback)
        {
            if (_entries.ContainsKey(key))
            {
                Call(callback, false);
                return;
            }
            Add(key, model);
            if (room != null) Queue(new Op { key = key, model = model, callback = callback });
            FireInsert(key, model, false);
            if (room == null) Call(callback, true);
        }

        public void Remove(string key, Action<bool> callback)
        {
            if (!_entries.ContainsKey(key)) Call(callback, false);
            else if (room != null) Queue(new Op { key = key, callback = callback });
            else
            {
                Call(callback, true);
                Drop(key, true, false);
            }
        }

        void Queue(Op op)
        {
            _ops.Add(op);
            MarkDirty();
        }

        void Add(string key, TValue model)
        {
            _entries[key] = model;
            model.Reparent(this);
        }

        void Drop(string key, bool fire, bool remote)
        {
            var model = _entries[key];
            _entries.Remove(key);
            model.Reparent(null);
            if (fire) Safe(() => didRemoveModelForKey?.Invoke(this, key, remote));
        }

        TValue Create(string key, WriteStream data, StreamContext context)
        {
            var model = new TValue();
            model.ReadFrom(data, new StreamContext { fullModel = true, server = context.server });
            model.MarkReceived();
            Add(key, model);
            return model;
        }

        void FireInsert(string key, TValue model, bool remote) => Safe(() => didInsertModelForKey?.Invoke(this, key, model, remote));
        static void Call(Action<bool> callback, bool success) => Safe(() => callback?.Invoke(success));

        static void Safe(Action action)
        {
            try { action(); }
            catch (Exception exception) { Debug.LogException(exception); }
        }

        internal override IEnumerable<RealtimeModel> children => _entries.Values;

        protected override int WriteLength(StreamContext context) => _ops.Count + _entries.Count;

        // Full state: every entry as an insert. Changes: updates of entries already in the room, then inserts and removes in call order.
        protected override void Write(WriteStream stream, StreamContext context)
        {
            if (!context.fullModel)
                foreach (var entry in _entries)
                    if (entry.Value.dirty && !_ops.Any(op => op.model == entry.Value))
                        stream.Write(UpdateID, new Op { key = entry.Key, data = entry.Value.WriteTo(context) });
            var ops = context.fullModel ? _entries.Select(e => new Op { key = e.Key, model = e.Value }).ToList() : _ops.ToList();
            _ops.Clear();
            foreach (var op in ops)
            {
                if (op.model != null) op.data = op.model.WriteTo(new StreamContext { fullModel = true });
                stream.Write(op.model != null ? InsertID : RemoveID, op);
            }
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            if (context.fullModel)
                foreach (var key in _entries.Keys.ToList()) Drop(key, false, false);
            while (stream.ReadNextPropertyID(out var id))
            {
                var op = (Op)stream.value;
                _entries.TryGetValue(op.key, out var current);
                if (id == UpdateID) current?.ReadFrom(op.data, context);
                else if (context.server && !context.fullModel) Serve(id, op, current, (StringKeyDictionary<TValue>)stream.source, context);
                else if (id == InsertID)
                {
                    // A remote insert wins over a local one still waiting for the room; that one is refused later.
                    if (current != null) Drop(op.key, false, true);
                    var model = Create(op.key, op.data, context);
                    if (!context.fullModel) FireInsert(op.key, model, true);
                }
                else if (current != null) Drop(op.key, true, true);
            }
        }

        // At the server: apply one client's insert or remove if allowed, pass it on to the others, answer the sender afterwards.
        void Serve(uint id, Op op, TValue current, StringKeyDictionary<TValue> sender, StreamContext context)
        {
            var accepted = WritableBy(context.sender) && (id == InsertID) == (current == null);
            if (accepted && id == InsertID) Queue(new Op { key = op.key, model = Create(op.key, op.data, context) });
            else if (accepted)
            {
                Drop(op.key, false, true);
                Queue(new Op { key = op.key });
            }
            var served = accepted ? null : current;
            context.finish.Add(() => sender.Answer(op, accepted, served));
        }

        // At the sender: a refused insert gives way to what the room holds under the key.
        void Answer(Op op, bool accepted, TValue served)
        {
            if (op.model == null)
            {
                Call(op.callback, accepted);
                if (accepted && _entries.ContainsKey(op.key)) Drop(op.key, true, false);
                return;
            }
            if (accepted) op.model.MarkReceived();
            else if (_entries.TryGetValue(op.key, out var local) && local == op.model)
            {
                Drop(op.key, false, false);
                if (served != null) FireInsert(op.key, Create(op.key, served.WriteTo(new StreamContext { fullModel = true }), new StreamContext()), true);
            }
            Call(op.callback, accepted);
        }

        internal override void OwnerLeft(int clientID)
        {
            foreach (var entry in _entries.ToList())
                if (entry.Value.ownerIDSelf == clientID && entry.Value.destroyWhenOwnerLeaves)
                {
                    Drop(entry.Key, false, true);
                    Queue(new Op { key = entry.Key });
                }
            base.OwnerLeft(clientID);
        }

        internal override void LastClientLeft()
        {
            foreach (var entry in _entries.ToList())
                if (entry.Value.destroyWhenLastClientLeaves) Drop(entry.Key, false, true);
            base.LastClientLeft();
        }
    }
}
