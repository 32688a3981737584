// Stand-in for Zenject's small public types (Zenject DI library): the injection attributes, the kernel
// interfaces, installers, explicit arguments, LazyInject, placeholder factories and the exception.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Unlike Zenject's InjectAttribute, this one has no Id, Optional or Source settings, so a
    /// member cannot ask for an id or an injection source.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectOptionalAttribute : Attribute { }

    public interface IInitializable { void Initialize(); }
    public interface ITickable { void Tick(); }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }

    public class TypeValuePair
    {
        public readonly Type Type;
        public readonly object Value;
        public TypeValuePair(Type type, object value) { Type = type; Value = value; }
    }

    public static class InjectUtil
    {
        public static List<TypeValuePair> CreateArgListExplicit<TParam1, TParam2>(TParam1 param1, TParam2 param2) =>
            new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2) };
    }

    // Resolves T from the container on first use of Value.
    public class LazyInject<T>
    {
        readonly DiContainer _container;
        readonly InjectContext _context;
        bool _hasValue;
        T _value;

        internal LazyInject(DiContainer container, InjectContext context) { _container = container; _context = context; }

        public T Value
        {
            get
            {
                if (!_hasValue) { _value = (T)_container.Resolve(_context); _hasValue = true; }
                return _value;
            }
        }
    }

    public abstract class InstallerBase
    {
        [Inject] DiContainer _container;
        protected DiContainer Container => _container;
        public abstract void InstallBindings();
    }

    public abstract class Installer : InstallerBase { }

    public abstract class Installer<TParam1, TDerived> : InstallerBase where TDerived : Installer<TParam1, TDerived>
    {
        public static void Install(DiContainer container, TParam1 p1) =>
            ((TDerived)container.InstantiateExplicit(typeof(TDerived), DiContainer.Args((typeof(TParam1), p1)))).InstallBindings();
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] DiContainer _container;
        protected DiContainer Container => _container;
        public abstract void InstallBindings();
    }

    public interface IFactory<TParam1, TParam2, TParam3, TValue>
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3);
    }

    interface IPlaceholderFactory
    {
        Func<List<TypeValuePair>, object> Creator { set; }
    }

    // A factory whose Create makes the value as its BindFactory binding says.
    public abstract class PlaceholderFactoryBase<TValue> : IPlaceholderFactory
    {
        Func<List<TypeValuePair>, object> _creator;
        Func<List<TypeValuePair>, object> IPlaceholderFactory.Creator { set => _creator = value; }

        internal TValue CreateInternal(params (Type, object)[] args) => (TValue)_creator(DiContainer.Args(args));
    }

    /// <summary>
    /// Unlike Zenject's PlaceholderFactory&lt;TValue&gt;, this class does not implement
    /// IFactory&lt;TValue&gt;, which this stub does not define.
    /// </summary>
    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create() => CreateInternal();
    }

    /// <summary>
    /// Likewise, unlike Zenject, this class implements no IFactory&lt;TParam1, TValue&gt;.
    /// </summary>
    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1) => CreateInternal((typeof(TParam1), param1));
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3) =>
            CreateInternal((typeof(TParam1), param1), (typeof(TParam2), param2), (typeof(TParam3), param3));
    }

    /// <summary>
    /// Unlike Zenject's six-parameter factory, this class implements no matching IFactory
    /// interface.
    /// </summary>
    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TParam5, TParam6, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5, TParam6 param6) =>
            CreateInternal((typeof(TParam1), param1), (typeof(TParam2), param2), (typeof(TParam3), param3),
                (typeof(TParam4), param4), (typeof(TParam5), param5), (typeof(TParam6), param6));
    }
}
