// Stand-in for Zenject.DiContainer (Zenject DI library): bindings by contract type that fall back to
// parent containers, AsSingle shared per concrete type within a container, constructor/field/property/
// method injection with explicit arguments, List<T>/IEnumerable<T>/T[] of all bindings, LazyInject,
// NonLazy roots, prefab instances injected before their Awake, and an error on constructor cycles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    // What is being resolved, and for which object (WhenInjectedInto, FromComponentsInChildren read it).
    sealed class InjectContext
    {
        /// <summary>
        /// Unlike Zenject's InjectContext, this one has no Identifier, so bindings and lookups are
        /// never told apart by id.
        /// </summary>
        public DiContainer Container;
        public Type MemberType, ObjectType;
        public object ObjectInstance, Default;
        public bool Optional;

        public InjectContext With(Type memberType) => new InjectContext
            { Container = Container, MemberType = memberType, ObjectType = ObjectType, ObjectInstance = ObjectInstance, Optional = Optional };
    }

    // One binding statement: its contracts, how instances are made (a new Concrete or a provider) and its scope.
    sealed class Binding
    {
        public DiContainer Container;
        public readonly List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public Func<InjectContext, IEnumerable<object>> Provider;
        public bool Single, NonLazy;
        public readonly List<TypeValuePair> Args = new List<TypeValuePair>();
        public Type[] WhenInto;
        List<object> _cache;

        public bool Matches(Type contract, InjectContext ctx) =>
            Contracts.Contains(contract) && (WhenInto == null || (ctx.ObjectType != null && WhenInto.Any(t => t.IsAssignableFrom(ctx.ObjectType))));

        public List<object> Instances(InjectContext ctx)
        {
            if (_cache != null) return _cache;
            var result = Provider != null ? Provider(ctx).ToList()
                : new List<object> { Single ? Container.Singleton(Concrete, Args) : Container.InstantiateExplicit(Concrete, new List<TypeValuePair>(Args)) };
            foreach (var o in result) Container.InjectIfQueued(o);
            if (Single) _cache = result;
            return result;
        }
    }

    // The injectable members of a type: the constructor Zenject picks, [Inject] fields/properties, then [Inject] methods (base class first).
    sealed class InjectInfo
    {
        static readonly Dictionary<Type, InjectInfo> s_Cache = new Dictionary<Type, InjectInfo>();
        public ConstructorInfo Ctor;
        public readonly List<MemberInfo> Members = new List<MemberInfo>();
        public readonly List<MethodInfo> Methods = new List<MethodInfo>();

        public static InjectInfo Of(Type type)
        {
            if (s_Cache.TryGetValue(type, out var info)) return info;
            info = new InjectInfo();
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var publicCtors = ctors.Where(c => c.IsPublic).ToList();
            info.Ctor = ctors.Length <= 1 ? ctors.FirstOrDefault()
                : ctors.SingleOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                  ?? (publicCtors.Count == 1 ? publicCtors[0] : ctors.OrderBy(c => c.GetParameters().Length).First());
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                info.Members.AddRange(t.GetFields(declared).Where(Injected));
                info.Members.AddRange(t.GetProperties(declared).Where(Injected));
            }
            foreach (var t in chain) info.Methods.AddRange(t.GetMethods(declared).Where(m => m.IsDefined(typeof(InjectAttribute))));
            return s_Cache[type] = info;
        }

        static bool Injected(MemberInfo m) => m.IsDefined(typeof(InjectAttribute)) || m.IsDefined(typeof(InjectOptionalAttribute));
    }

    public class DiContainer
    {
        static readonly HashSet<Type> s_Constructing = new HashSet<Type>();
        readonly DiContainer[] _parents;
        readonly List<Binding> _bindings = new List<Binding>();
        readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        readonly List<(Type type, int order)> _executionOrders = new List<(Type, int)>();
        readonly List<object> _injectQueue = new List<object>();

        public DiContainer() : this(Array.Empty<DiContainer>()) { }

        public DiContainer(IEnumerable<DiContainer> parentContainers)
        {
            _parents = parentContainers.ToArray();
            BindInstance(this);
        }

        public DiContainer[] ParentContainers => _parents.ToArray();
        public Transform DefaultParent { get; set; }

        // ---- binding ----
        internal Binding AddBinding(IEnumerable<Type> contracts, Type concrete)
        {
            var binding = new Binding { Container = this, Concrete = concrete };
            binding.Contracts.AddRange(contracts);
            _bindings.Add(binding);
            return binding;
        }

        public FromBinderGeneric<TContract> Bind<TContract>() => new FromBinderGeneric<TContract>(AddBinding(new[] { typeof(TContract) }, typeof(TContract)));
        public FromBinderGeneric<object> Bind<TContract1, TContract2>() =>
            new FromBinderGeneric<object>(AddBinding(new[] { typeof(TContract1), typeof(TContract2) }, typeof(TContract1)));
        public FromBinderGeneric<TConcrete> BindInterfacesTo<TConcrete>() =>
            new FromBinderGeneric<TConcrete>(AddBinding(typeof(TConcrete).GetInterfaces(), typeof(TConcrete)));
        public FromBinderGeneric<TConcrete> BindInterfacesAndSelfTo<TConcrete>() =>
            new FromBinderGeneric<TConcrete>(AddBinding(typeof(TConcrete).GetInterfaces().Append(typeof(TConcrete)), typeof(TConcrete)));
        public FromBinderGeneric<TContract> BindInstance<TContract>(TContract instance) => Bind<TContract>().FromInstance(instance);

        public FactoryFromBinder<TContract> BindFactory<TContract, TFactory>() where TFactory : PlaceholderFactory<TContract> =>
            new FactoryFromBinder<TContract>(this, typeof(TFactory));
        public FactoryFromBinder<TParam1, TContract> BindFactory<TParam1, TContract, TFactory>() where TFactory : PlaceholderFactory<TParam1, TContract> =>
            new FactoryFromBinder<TParam1, TContract>(this, typeof(TFactory));
        public FactoryFromBinder<TParam1, TParam2, TParam3, TContract> BindFactory<TParam1, TParam2, TParam3, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TContract> =>
            new FactoryFromBinder<TParam1, TParam2, TParam3, TContract>(this, typeof(TFactory));
        public FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract> BindFactory<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract> =>
            new FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TContract>(this, typeof(TFactory));

        // Orders IInitializable.Initialize, ITickable.Tick (ascending) and IDisposable.Dispose (descending) of this container.
        public void BindExecutionOrder<T>(int order) => _executionOrders.Add((typeof(T), order));
        internal int ExecutionOrder(Type type) => _executionOrders.Where(o => o.type.IsAssignableFrom(type)).Select(o => o.order).FirstOrDefault();

        public void Unbind<TContract>() => Unbind(typeof(TContract), null);

        public void UnbindInterfacesTo<TConcrete>()
        {
            foreach (var contract in typeof(TConcrete).GetInterfaces()) Unbind(contract, typeof(TConcrete));
        }

        void Unbind(Type contract, Type concrete)
        {
            foreach (var b in _bindings.Where(b => concrete == null || b.Concrete == concrete).ToList())
                if (b.Contracts.Remove(contract) && b.Contracts.Count == 0) _bindings.Remove(b);
        }

        public void Install<TInstaller>() where TInstaller : Installer => Instantiate<TInstaller>().InstallBindings();

        // ---- resolving ----
        public T Resolve<T>() => (T)Resolve(typeof(T));
        public object Resolve(Type contractType) => Resolve(new InjectContext { Container = this, MemberType = contractType });
        public T TryResolve<T>() where T : class => (T)Resolve(new InjectContext { Container = this, MemberType = typeof(T), Optional = true });
        public List<T> ResolveAll<T>() => ResolveAll(new InjectContext { Container = this, MemberType = typeof(T) }, false).Cast<T>().ToList();

        internal object Resolve(InjectContext ctx)
        {
            var type = ctx.MemberType;
            var element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IEnumerable<>)) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                var all = ResolveAll(ctx.With(element), false);
                var list = type.IsArray ? (IList)Array.CreateInstance(element, all.Count) : (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                for (int i = 0; i < all.Count; i++)
                    if (type.IsArray) list[i] = all[i]; else list.Add(all[i]);
                return list;
            }
            var binding = FindBinding(ctx);
            if (binding != null)
            {
                var instances = binding.Instances(ctx);
                if (instances.Count != 1) throw new ZenjectException($"Found {instances.Count} instances of '{type}' when one was expected{While(ctx)}.");
                return instances[0];
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>))
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this, ctx.With(type.GetGenericArguments()[0]) }, null);
            if (ctx.Optional) return ctx.Default ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            throw new ZenjectException($"Unable to resolve '{type}'{While(ctx)}.");
        }

        static string While(InjectContext ctx) => ctx.ObjectType != null ? $" while building object with type '{ctx.ObjectType}'" : "";

        // The nearest container with a match wins; among several, the one binding with a condition.
        Binding FindBinding(InjectContext ctx)
        {
            var matches = _bindings.Where(b => b.Matches(ctx.MemberType, ctx)).ToList();
            if (matches.Count == 1) return matches[0];
            if (matches.Count > 1)
            {
                var conditional = matches.Where(b => b.WhenInto != null).ToList();
                if (conditional.Count == 1) return conditional[0];
                throw new ZenjectException($"Found multiple matches when only one was expected for type '{ctx.MemberType}'{While(ctx)}.");
            }
            foreach (var parent in _parents)
            {
                var found = parent.FindBinding(ctx);
                if (found != null) return found;
            }
            return null;
        }

        internal List<object> ResolveAll(InjectContext ctx, bool localOnly)
        {
            var result = _bindings.Where(b => b.Matches(ctx.MemberType, ctx)).ToList().SelectMany(b => b.Instances(ctx)).ToList();
            if (!localOnly) foreach (var parent in _parents) result.AddRange(parent.ResolveAll(ctx, false));
            return result;
        }

        // Creates the NonLazy bindings, then injects whatever was queued and not yet injected.
        public void ResolveRoots()
        {
            foreach (var b in _bindings.Where(b => b.NonLazy).ToList())
                b.Instances(new InjectContext { Container = this, MemberType = b.Contracts.FirstOrDefault() ?? b.Concrete, Optional = true });
            while (_injectQueue.Count > 0) InjectIfQueued(_injectQueue[0]);
        }

        // ---- instantiating and injecting ----
        internal static List<TypeValuePair> Args(params (Type, object)[] args) => args.Select(a => new TypeValuePair(a.Item1, a.Item2)).ToList();

        public T Instantiate<T>() => (T)InstantiateExplicit(typeof(T), new List<TypeValuePair>());

        internal object Singleton(Type concrete, List<TypeValuePair> args) =>
            _singletons.TryGetValue(concrete, out var instance) ? instance
                : InstantiateExplicit(concrete, new List<TypeValuePair>(args), created => _singletons[concrete] = created);

        internal object InstantiateExplicit(Type type, List<TypeValuePair> args, Action<object> created = null)
        {
            var info = InjectInfo.Of(type);
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract || info.Ctor == null)
                throw new ZenjectException($"Cannot create '{type}' with new (abstract, component or no constructor).");
            if (!s_Constructing.Add(type)) throw new ZenjectException($"Found circular dependency when creating type '{type}'.");
            object[] values;
            try { values = info.Ctor.GetParameters().Select(p => Value(p, null, type, args)).ToArray(); }
            finally { s_Constructing.Remove(type); }
            var instance = Call(type, () => info.Ctor.Invoke(values));
            created?.Invoke(instance);
            InjectExplicit(instance, args);
            return instance;
        }

        public void Inject(object injectable)
        {
            Dequeue(injectable);
            InjectExplicit(injectable, new List<TypeValuePair>());
        }

        internal void QueueForInject(object instance) => _injectQueue.Add(instance);

        // An object queued by a context is injected the first time something resolves it.
        internal void InjectIfQueued(object instance)
        {
            if (Dequeue(instance)) InjectExplicit(instance, new List<TypeValuePair>());
        }

        bool Dequeue(object instance)
        {
            int i = _injectQueue.FindIndex(q => ReferenceEquals(q, instance));
            if (i >= 0) _injectQueue.RemoveAt(i);
            return i >= 0;
        }

        // Fields and properties, then methods; explicit arguments are taken by type first and must all be used.
        void InjectExplicit(object instance, List<TypeValuePair> args)
        {
            var type = instance.GetType();
            var info = InjectInfo.Of(type);
            foreach (var member in info.Members)
            {
                var field = member as FieldInfo;
                var memberType = field?.FieldType ?? ((PropertyInfo)member).PropertyType;
                bool optional = member.IsDefined(typeof(InjectOptionalAttribute));
                var value = Value(memberType, optional, null, instance, type, args);
                if (value == null && optional) continue;
                if (field != null) field.SetValue(instance, value); else ((PropertyInfo)member).SetValue(instance, value);
            }
            foreach (var method in info.Methods)
            {
                var values = method.GetParameters().Select(p => Value(p, instance, type, args)).ToArray();
                Call(type, () => method.Invoke(instance, values));
            }
            if (args.Count > 0)
                throw new ZenjectException($"Passed unnecessary parameters when injecting into type '{type}': {string.Join(", ", args.Select(a => a.Type.Name))}.");
        }

        object Value(ParameterInfo p, object instance, Type objectType, List<TypeValuePair> args) =>
            Value(p.ParameterType, p.IsDefined(typeof(InjectOptionalAttribute)) || p.HasDefaultValue, p.HasDefaultValue ? p.DefaultValue : null, instance, objectType, args);

        object Value(Type memberType, bool optional, object defaultValue, object instance, Type objectType, List<TypeValuePair> args)
        {
            int i = args.FindIndex(a => memberType.IsAssignableFrom(a.Type));
            if (i >= 0)
            {
                var value = args[i].Value;
                args.RemoveAt(i);
                return value;
            }
            return Resolve(new InjectContext
                { Container = this, MemberType = memberType, ObjectType = objectType, ObjectInstance = instance, Optional = optional, Default = defaultValue });
        }

        static object Call(Type type, Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e)
            {
                throw new ZenjectException($"Error occurred while instantiating or injecting '{type}': {e.InnerException?.Message}", e.InnerException);
            }
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            using (GameObject.BeginActivationBatch())
            {
                var component = gameObject.AddComponent<T>();
                Inject(component);
                return component;
            }
        }

        public T InstantiatePrefabForComponentExplicit<T>(Object prefab, List<TypeValuePair> extraArgs) =>
            (T)(object)InstantiatePrefabForComponent(typeof(T), prefab, extraArgs);

        // The arguments go to the one component of the type; every other MonoBehaviour of the copy is injected plainly.
        internal Component InstantiatePrefabForComponent(Type type, Object prefab, List<TypeValuePair> args)
        {
            var gameObject = NewPrefabInstance(prefab, DefaultParent, out var makeActive);
            MonoBehaviour match = null;
            foreach (var behaviour in Injectables(gameObject, false))
                if (!type.IsInstanceOfType(behaviour)) Inject(behaviour);
                else if (match != null) throw new ZenjectException($"Found multiple components of type '{type}' on prefab '{prefab.name}'.");
                else match = behaviour;
            if (match == null) throw new ZenjectException($"Could not find a component of type '{type}' on prefab '{prefab.name}'.");
            InjectExplicit(match, args);
            if (makeActive) gameObject.SetActive(true);
            return match;
        }

        // A copy made inactive before any Awake runs; the caller injects it, then activates it if the prefab was active.
        internal static GameObject NewPrefabInstance(Object prefab, Transform parent, out bool makeActive)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (source == null) throw new ZenjectException("Expected a prefab (a GameObject or one of its components) to instantiate.");
            makeActive = source.activeSelf;
            using (GameObject.BeginActivationBatch())
            {
                var copy = Object.Instantiate(source, parent, false);
                copy.SetActive(false);
                return copy;
            }
        }

        // The MonoBehaviours a context injects under an object (children first); a nested GameObjectContext stands for its subtree.
        internal static List<MonoBehaviour> Injectables(GameObject gameObject, bool contextRoot, List<MonoBehaviour> list = null)
        {
            list ??= new List<MonoBehaviour>();
            var own = gameObject.GetComponents<MonoBehaviour>();
            var nested = contextRoot ? null : own.OfType<GameObjectContext>().FirstOrDefault();
            if (nested != null)
            {
                list.Add(nested);
                return list;
            }
            foreach (Transform child in gameObject.transform) Injectables(child.gameObject, false, list);
            list.AddRange(own.Where(b => !(b is MonoInstaller) && !(b is MonoKernel) && !(contextRoot && b is Context)));
            return list;
        }
    }
}
