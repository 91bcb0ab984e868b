// Replaces MvvmCross's IoC container (Mvx, MvvmCross.IoC): registration, lazy singletons, constructor
// injection and the CreatableTypes scan, as AppCore and AppCoreUIDroid call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// The first access creates an empty container if none exists yet; in MvvmCross this
        /// property stays null until the setup has initialized the container.
        /// </summary>
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance ?? MvxIoCProvider.Initialize();

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();

        public static bool CanResolve<T>() where T : class => IoCProvider.CanResolve<T>();

        public static bool TryResolve<T>(out T resolved) where T : class => IoCProvider.TryResolve(out resolved);

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => IoCProvider.RegisterSingleton(instance);

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
            => IoCProvider.RegisterSingleton(constructor);

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IoCProvider.RegisterType<TInterface, TType>();

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IoCProvider.LazyConstructAndRegisterSingleton<TInterface, TType>();

        public static void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IoCProvider.ConstructAndRegisterSingleton<TInterface, TType>();

        public static T IoCConstruct<T>() where T : class => IoCProvider.IoCConstruct<T>();
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type interfaceType, Type type);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton(Type interfaceType, object instance);
        void RegisterSingleton(Type interfaceType, Func<object> constructor);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly object _lock = new object();

        public static MvxIoCProvider Instance { get; private set; }

        /// <summary>Starts a new, empty container and makes it the one Mvx.IoCProvider returns.</summary>
        public static IMvxIoCProvider Initialize()
        {
            Instance = new MvxIoCProvider();
            Instance.RegisterSingleton<IMvxIoCProvider>(Instance);
            return Instance;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock) return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
                throw new InvalidOperationException($"Failed to resolve type {type.FullName}");
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                {
                    resolved = null;
                    return false;
                }
            }
            resolved = resolver();
            return true;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved; a parameter
        /// that can't be resolved but has a default value takes the default.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    continue;
                var arguments = parameters
                    .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            // This is also InvalidOperationException, not MvvmCross's MvxIoCResolveException.
            throw new InvalidOperationException($"Failed to construct {type.FullName}: no constructor whose parameters can all be resolved");
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterType(typeof(TInterface), typeof(TType));

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
            => Register(typeof(TInterface), constructor);

        public void RegisterType(Type interfaceType, Type type) => Register(interfaceType, () => IoCConstruct(type));

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => RegisterSingleton(typeof(TInterface), instance);

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
            => RegisterSingleton(typeof(TInterface), () => constructor());

        public void RegisterSingleton(Type interfaceType, object instance) => Register(interfaceType, () => instance);

        public void RegisterSingleton(Type interfaceType, Func<object> constructor)
        {
            var singleton = new LazySingleton(constructor);
            Register(interfaceType, singleton.Get);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), IoCConstruct(typeof(TType)));

        private void Register(Type type, Func<object> resolver)
        {
            lock (_lock) _resolvers[type] = resolver;
        }

        /// <summary>Constructs on first use; a failed construction is tried again on the next use.</summary>
        internal class LazySingleton
        {
            private readonly Func<object> _constructor;
            private object _instance;
            private bool _constructing;

            public LazySingleton(Func<object> constructor) => _constructor = constructor;

            public object Get()
            {
                lock (this)
                {
                    if (_instance != null)
                        return _instance;
                    if (_constructing)
                        throw new InvalidOperationException("Circular dependency while constructing a singleton");
                    _constructing = true;
                    try
                    {
                        return _instance = _constructor();
                    }
                    finally
                    {
                        _constructing = false;
                    }
                }
            }
        }
    }

    /// <summary>A scanned type and the service types it is registered under.</summary>
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        /// <summary>Concrete, non-generic classes of the assembly that have a public constructor.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors().Any());

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<Type> Except(this IEnumerable<Type> types, params Type[] except)
            => types.Where(t => !except.Contains(t));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        /// <summary>
        /// Each type is constructed once, on the first resolution of any of its interfaces, and that
        /// one instance serves them all.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
            {
                var implementationType = pair.ImplementationType;
                var instance = new MvxIoCProvider.LazySingleton(() => Mvx.IoCProvider.IoCConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    Mvx.IoCProvider.RegisterSingleton(serviceType, instance.Get);
            }
        }
    }
}
