// Stand-in for Normal.Realtime.RealtimeView and RealtimeComponent<TModel> (Normcore): a view in a Realtime's
// scene is synced under its hierarchy path; its RealtimeComponents each get one model of the view, and the
// view's ownership guards them. A view the room does not hold yet is added by the first client to connect.
using System;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime.Collections;
using Normal.Realtime.Serialization;
using UnityEngine;

namespace Normal.Realtime
{
    interface IRealtimeComponent
    {
        RealtimeModel CreateModel();
        void Bind(RealtimeView view, RealtimeModel model);
    }

    public class RealtimeView : MonoBehaviour
    {
        [NonSerialized] ViewModel _model;

        public Realtime realtime { get; private set; }
        public bool isOwnedLocallySelf => _model != null && _model.isOwnedLocallySelf;
        public bool isUnownedSelf => _model == null || _model.isUnownedSelf;

        public void RequestOwnership() => _model?.RequestOwnership();

        /// <summary>
        /// Scene views are identified here by the hierarchy path of object names, so two views with
        /// the same path share one model. Normcore identifies scene views by a UUID stored on the
        /// view.
        /// </summary>
        internal string key => string.Join("/", GetComponentsInParent<Transform>(true).Reverse().Select(t => t.name));

        IRealtimeComponent[] Components() => GetComponents<IRealtimeComponent>();

        internal void Register(Realtime owner, StringKeyDictionary<ViewModel> views)
        {
            var model = views.FirstOrDefault(v => v.Key == key).Value;
            if (model == null)
            {
                model = new ViewModel();
                model.SetComponents(Components().Select(c => c.CreateModel()));
                views.Insert(key, model, null);
            }
            Bind(owner, model);
        }

        internal void Bind(Realtime owner, ViewModel model)
        {
            realtime = owner;
            _model = model;
            var components = Components();
            for (int i = 0; i < components.Length; i++)
                components[i].Bind(this, model != null && i < model.components.Count ? model.components[i] : null);
        }
    }

    public abstract class RealtimeComponent<TModel> : MonoBehaviour, IRealtimeComponent where TModel : RealtimeModel, new()
    {
        [NonSerialized] TModel _model;

        public RealtimeView realtimeView { get; private set; }
        public Realtime realtime => realtimeView != null ? realtimeView.realtime : null;

        public TModel model
        {
            get => _model;
            set
            {
                if (_model == value) return;
                var previous = _model;
                _model = value;
                OnRealtimeModelReplaced(previous, value);
            }
        }

        protected virtual void OnRealtimeModelReplaced(TModel previousModel, TModel currentModel) { }

        RealtimeModel IRealtimeComponent.CreateModel() => new TModel();

        void IRealtimeComponent.Bind(RealtimeView view, RealtimeModel model)
        {
            realtimeView = view;
            this.model = model as TModel;
        }
    }

    // A view's synced model: its owner (meta model), the component model types (full state only) and one child per component.
    sealed class ViewModel : RealtimeModel
    {
        internal readonly List<RealtimeModel> components = new List<RealtimeModel>();
        readonly List<ModelProperty<RealtimeModel>> _properties = new List<ModelProperty<RealtimeModel>>();

        public ViewModel() : base(new MetaModel()) { }

        internal void SetComponents(IEnumerable<RealtimeModel> models)
        {
            components.AddRange(models);
            SetChildren(components.ToArray());
            _properties.AddRange(components.Select((m, i) => new ModelProperty<RealtimeModel>((uint)i + 2, m)));
        }

        protected override int WriteLength(StreamContext context) => MetaModelWriteLength(context) + _properties.Sum(p => p.WriteLength(context));

        protected override void Write(WriteStream stream, StreamContext context)
        {
            WriteMetaModel(stream, context);
            if (context.fullModel) stream.Write(1, components.Select(c => c.GetType()).ToArray());
            foreach (var property in _properties) property.Write(stream, context);
        }

        protected override void Read(ReadStream stream, StreamContext context)
        {
            while (stream.ReadNextPropertyID(out var id))
                if (id == 0) ReadMetaModel(stream, context);
                else if (id == 1 && components.Count == 0) SetComponents(((Type[])stream.value).Select(t => (RealtimeModel)Activator.CreateInstance(t)));
                else if (id >= 2 && id - 2 < _properties.Count) _properties[(int)id - 2].Read(stream, context);
        }
    }
}
