// Stand-in for Zenject's binder chain (Zenject DI library): the To/From*/As*/With*/When*/NonLazy steps
// that shape a Bind statement, and the BindFactory binders that tell a PlaceholderFactory how to create.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// One class here carries every step, so To, From*, As*, With*, When* and NonLazy can be called
    /// in any order and repeated, whereas Zenject returns a narrower binder after each step, so
    /// only its fixed order compiles.
    /// </summary>
    public class FromBinderGeneric<TContract>
    {
        readonly Binding _binding;
        internal FromBinderGeneric(Binding binding) { _binding = binding; }

        FromBinderGeneric<TContract> Set(Action<Binding> change)
        {
            change(_binding);
            return this;
        }

        FromBinderGeneric<TContract> From(Func<InjectContext, IEnumerable<object>> provider) => Set(b => b.Provider = provider);

        public FromBinderGeneric<TContract> To<TConcrete>() where TConcrete : TContract => Set(b => b.Concrete = typeof(TConcrete));
        public FromBinderGeneric<TContract> FromInstance(TContract instance) => From(_ => new object[] { instance });
        public FromBinderGeneric<TContract> FromMethod(Func<TContract> method) => From(_ => new object[] { method() });
        public FromBinderGeneric<TContract> FromResolveGetter<TObj>(Func<TObj, TContract> getter) =>
            From(_ => new object[] { getter(_binding.Container.Resolve<TObj>()) });

        public FromBinderGeneric<TContract> FromComponentOn(GameObject gameObject) => From(_ => new object[]
        {
            gameObject.GetComponent(_binding.Concrete) ?? throw new ZenjectException($"Could not find component '{_binding.Concrete}' on '{gameObject.name}'.")
        });

        // Searches the hierarchy of the binding container's context (a SceneContext's scene, a GameObjectContext's object).
        public FromBinderGeneric<TContract> FromComponentInHierarchy(bool includeInactive = true) => From(ctx => new object[]
        {
            _binding.Container.Resolve<Context>().GetRootGameObjects()
                .Select(root => root.GetComponentInChildren(_binding.Concrete, includeInactive))
                .FirstOrDefault(c => c != null && !ReferenceEquals(c, ctx.ObjectInstance))
            ?? throw new ZenjectException($"Could not find component '{_binding.Concrete}' through FromComponentInHierarchy binding.")
        });

        // The components under the MonoBehaviour being injected.
        public FromBinderGeneric<TContract> FromComponentsInChildren(bool excludeSelf = false, Func<TContract, bool> predicate = null, bool includeInactive = true) =>
            From(ctx =>
            {
                var self = ctx.ObjectInstance as MonoBehaviour ?? throw new ZenjectException("FromComponentsInChildren is only for injection into a MonoBehaviour.");
                return self.GetComponentsInChildren<TContract>(includeInactive)
                    .Where(c => !ReferenceEquals(c, self) && !(excludeSelf && ((Component)(object)c).gameObject == self.gameObject) && (predicate == null || predicate(c)))
                    .Cast<object>();
            });

        public FromBinderGeneric<TContract> AsSingle() => Set(b => b.Single = true);
        public FromBinderGeneric<TContract> NonLazy() => Set(b => b.NonLazy = true);
        public FromBinderGeneric<TContract> WhenInjectedInto<T>() => Set(b => b.WhenInto = new[] { typeof(T) });
        /// <summary>
        /// Only the one-argument and three-argument overloads exist in this stub, while Zenject
        /// offers WithArguments for every count from one to ten.
        /// </summary>
        public FromBinderGeneric<TContract> WithArguments<TParam1>(TParam1 param1) => Set(b => b.Args.AddRange(DiContainer.Args((typeof(TParam1), param1))));
        public FromBinderGeneric<TContract> WithArguments<TParam1, TParam2, TParam3>(TParam1 param1, TParam2 param2, TParam3 param3) =>
            Set(b => b.Args.AddRange(DiContainer.Args((typeof(TParam1), param1), (typeof(TParam2), param2), (typeof(TParam3), param3))));
    }

    // BindFactory binds the factory type (one instance per binding) and keeps how its Create makes a TContract.
    public class FactoryFromBinder<TContract>
    {
        internal readonly DiContainer Container;
        internal Type Concrete = typeof(TContract);
        internal Func<List<TypeValuePair>, object> Create;

        internal FactoryFromBinder(DiContainer container, Type factoryType)
        {
            Container = container;
            Create = args => container.InstantiateExplicit(Concrete, args);
            var binding = container.AddBinding(new[] { factoryType }, factoryType);
            binding.Single = true;
            binding.Provider = _ =>
            {
                var factory = container.InstantiateExplicit(factoryType, new List<TypeValuePair>());
                ((IPlaceholderFactory)factory).Creator = args => Create(args);
                return new[] { factory };
            };
        }

        public FactoryFromBinder<TContract> FromComponentInNewPrefab(Object prefab)
        {
            Create = args => Container.InstantiatePrefabForComponent(Concrete, prefab, args);
            return this;
        }

        internal void ByNewPrefabMethod(Object prefab, Action<DiContainer, List<TypeValuePair>> installer) =>
            Create = args => GameObjectContext.ResolveFromNewPrefab(Container, prefab, sub => installer(sub, args), Concrete);
    }

    public class FactoryFromBinder<TParam1, TContract> : FactoryFromBinder<TContract>
    {
        internal FactoryFromBinder(DiContainer container, Type factoryType) : base(container, factoryType) { }

        public FactoryFromBinder<TParam1, TContract> To<TConcrete>() where TConcrete : TContract
        {
            Concrete = typeof(TConcrete);
            return this;
        }

        public FactorySubContainerBinder<TParam1, TContract> FromSubContainerResolve() => new FactorySubContainerBinder<TParam1, TContract>(this);
    }

    public class FactoryFromBinder<TParam1, TParam2, TParam3, TContract> : FactoryFromBinder<TContract>
    {
        internal FactoryFromBinder(DiContainer container, Type factoryType) : base(container, factoryType) { }

        // One TFactory per binding, created and injected on first use.
        public FactoryFromBinder<TContract> FromFactory<TFactory>() where TFactory : IFactory<TParam1, TParam2, TParam3, TContract>
        {
            var factory = new Lazy<TFactory>(() => (TFactory)Container.InstantiateExplicit(typeof(TFactory), new List<TypeValuePair>()));
            Create = args => factory.Value.Create((TParam1)args[0].Value, (TParam2)args[1].Value, (TParam3)args[2].Value);
            return this;
        }
    }

    public class FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract> : FactoryFromBinder<TContract>
    {
        internal FactoryFromBinder(DiContainer container, Type factoryType) : base(container, factoryType) { }

        public FactorySubContainerBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract> FromSubContainerResolve() =>
            new FactorySubContainerBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract>(this);
    }

    // Each Create copies the prefab, gives it a GameObjectContext whose container the method fills with the
    // Create arguments, and resolves the contract from that sub-container.
    public class FactorySubContainerBinder<TParam1, TContract>
    {
        readonly FactoryFromBinder<TContract> _binder;
        internal FactorySubContainerBinder(FactoryFromBinder<TContract> binder) { _binder = binder; }

        public void ByNewPrefabMethod(Object prefab, Action<DiContainer, TParam1> installerMethod) =>
            _binder.ByNewPrefabMethod(prefab, (c, a) => installerMethod(c, (TParam1)a[0].Value));
    }

    public class FactorySubContainerBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract>
    {
        readonly FactoryFromBinder<TContract> _binder;
        internal FactorySubContainerBinder(FactoryFromBinder<TContract> binder) { _binder = binder; }

        public void ByNewPrefabMethod(Object prefab, Action<DiContainer, TParam1, TParam2, TParam3, TParam4, TParam5, TParam6> installerMethod) =>
            _binder.ByNewPrefabMethod(prefab, (c, a) => installerMethod(c, (TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value,
                (TParam4)a[3].Value, (TParam5)a[4].Value, (TParam6)a[5].Value));
    }
}
