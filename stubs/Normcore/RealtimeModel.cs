// Stand-in for Normal.Realtime.RealtimeModel, MetaModel and the model attributes (Normcore): the base of
// the generated models. A setter invalidates a length, which marks the model and its parents dirty; the
// room then collects the changes through the model's own Write and hands them to the other clients'
// replicas through their own Read. Ownership lives in the MetaModel (property id 0).
using System;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime.Serialization;

namespace Normal.Realtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RealtimeModelAttribute : Attribute
    {
        public RealtimeModelAttribute(bool suppressComponent = false) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RealtimePropertyAttribute : Attribute
    {
        public RealtimePropertyAttribute(uint propertyID, bool reliable, bool createDidChangeEvent = false) { }
    }

    // Owner and lifetime of a model; synced as one record.
    public sealed class MetaModel
    {
        internal int ownerID = -1;
        internal bool destroyWhenOwnerLeaves, destroyWhenLastClientLeaves = true, preventOwnershipTakeover, dirty;

        internal MetaModel Copy() => (MetaModel)MemberwiseClone();

        internal bool SameAs(MetaModel other) => ownerID == other.ownerID && destroyWhenOwnerLeaves == other.destroyWhenOwnerLeaves &&
            destroyWhenLastClientLeaves == other.destroyWhenLastClientLeaves && preventOwnershipTakeover == other.preventOwnershipTakeover;
    }

    public abstract class RealtimeModel
    {
        readonly MetaModel _meta;
        RealtimeModel[] _children = Array.Empty<RealtimeModel>();
        internal RealtimeModel parent;
        internal bool dirty;

        protected RealtimeModel(MetaModel metaModel) : this(metaModel, null) { }

        protected RealtimeModel(MetaModel metaModel, RealtimeModel[] childModels)
        {
            _meta = metaModel;
            SetChildren(childModels);
        }

        public Room room { get; private set; }
        // True while the model holds only what this client made and the room has not taken; false once the room holds it.
        public bool isFreshModel { get; private set; } = true;

        public int ownerIDSelf => _meta?.ownerID ?? -1;
        public bool isUnownedSelf => ownerIDSelf == -1;
        public bool isOwnedLocallySelf => !isUnownedSelf && room != null && ownerIDSelf == room.clientID;
        public bool isOwnedRemotelySelf => !isUnownedSelf && !isOwnedLocallySelf;

        public bool destroyWhenOwnerLeaves { get => _meta?.destroyWhenOwnerLeaves ?? false; set => Meta().destroyWhenOwnerLeaves = value; }
        public bool destroyWhenLastClientLeaves { get => _meta?.destroyWhenLastClientLeaves ?? true; set => Meta().destroyWhenLastClientLeaves = value; }
        public bool preventOwnershipTakeover { get => _meta?.preventOwnershipTakeover ?? false; set => Meta().preventOwnershipTakeover = value; }

        // Ownership ends with the owner's connection in this stand-in, whatever restrictToThisSession says.
        public void SetOwnership(int clientID, bool restrictToThisSession = false) => Meta().ownerID = clientID;

        // Refused locally when another client owns the model and prevents takeover; the room checks again.
        public void RequestOwnership(bool recursive = false)
        {
            if (room == null || isOwnedRemotelySelf && preventOwnershipTakeover) return;
            foreach (var model in Targets(recursive)) model.SetOwnership(room.clientID);
        }

        public void ClearOwnership(bool recursive = false)
        {
            foreach (var model in Targets(recursive).Where(m => m.isOwnedLocallySelf)) model.SetOwnership(-1);
        }

        IEnumerable<RealtimeModel> Targets(bool recursive) => recursive ? Tree().Where(m => m._meta != null).ToList() : new[] { this };

        MetaModel Meta()
        {
            if (_meta == null) throw new InvalidOperationException($"{GetType().Name} has no meta model, so it cannot be owned");
            _meta.dirty = true;
            MarkDirty();
            return _meta;
        }

        protected void SetChildren(RealtimeModel[] childModels)
        {
            _children = childModels ?? Array.Empty<RealtimeModel>();
            foreach (var child in _children) child.Reparent(this);
        }

        protected virtual void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) { }

        protected abstract int WriteLength(StreamContext context);
        protected abstract void Write(WriteStream stream, StreamContext context);
        protected abstract void Read(ReadStream stream, StreamContext context);

        protected void InvalidateReliableLength() => MarkDirty();
        protected void InvalidateUnreliableLength() => MarkDirty();
        // Lengths are not cached: nothing is encoded in-process.
        protected void InvalidateContextLength(StreamContext context) { }

        protected int MetaModelWriteLength(StreamContext context) => _meta != null && (_meta.dirty || context.fullModel) ? 1 : 0;

        protected void WriteMetaModel(WriteStream stream, StreamContext context)
        {
            if (_meta == null || !_meta.dirty && !context.fullModel) return;
            stream.Write(0, _meta.Copy());
            _meta.dirty = false;
        }

        protected void ReadMetaModel(ReadStream stream, StreamContext context)
        {
            var incoming = (MetaModel)stream.value;
            if (_meta == null || _meta.SameAs(incoming)) return;
            if (context.server && !context.fullModel)
            {
                // Taking or changing a model needs write access to its parents, and the owner's consent unless takeover is allowed.
                if ((parent != null && !parent.WritableBy(context.sender)) ||
                    (_meta.ownerID != -1 && _meta.ownerID != context.sender && _meta.preventOwnershipTakeover))
                {
                    context.corrections.Add((this, stream.source));
                    return;
                }
                Meta();
            }
            _meta.ownerID = incoming.ownerID;
            _meta.destroyWhenOwnerLeaves = incoming.destroyWhenOwnerLeaves;
            _meta.destroyWhenLastClientLeaves = incoming.destroyWhenLastClientLeaves;
            _meta.preventOwnershipTakeover = incoming.preventOwnershipTakeover;
        }

        // --- the room's side ---

        internal virtual IEnumerable<RealtimeModel> children => _children;

        internal IEnumerable<RealtimeModel> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));

        internal void MarkDirty()
        {
            for (var model = this; model != null && !model.dirty; model = model.parent) model.dirty = true;
        }

        // A client may write a model when no owned model on its path belongs to someone else.
        internal bool WritableBy(int clientID)
        {
            for (var model = this; model != null; model = model.parent)
                if (model.ownerIDSelf != -1 && model.ownerIDSelf != clientID) return false;
            return true;
        }

        internal void Reparent(RealtimeModel newParent)
        {
            var previous = parent;
            parent = newParent;
            OnParentReplaced(previous, newParent);
            Attach(newParent?.room);
        }

        internal void Attach(Room newRoom)
        {
            foreach (var model in Tree()) model.room = newRoom;
        }

        internal void MarkReceived()
        {
            foreach (var model in Tree()) model.isFreshModel = false;
        }

        internal WriteStream WriteTo(StreamContext context)
        {
            var stream = new WriteStream(this);
            Write(stream, context);
            dirty = false;
            return stream;
        }

        internal void ReadFrom(WriteStream data, StreamContext context) => Read(new ReadStream(this, data), context);

        // At the server when a client leaves: what it owned is dropped (destroyWhenOwnerLeaves, in collections) or unowned.
        internal virtual void OwnerLeft(int clientID)
        {
            if (_meta != null && _meta.ownerID == clientID) Meta().ownerID = -1;
            foreach (var child in children.ToList()) child.OwnerLeft(clientID);
        }

        internal virtual void LastClientLeft()
        {
            foreach (var child in children.ToList()) child.LastClientLeft();
        }
    }
}
