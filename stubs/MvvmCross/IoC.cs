// Stand-in for MvvmCross 5's IoC (Mvx, MvvmCross.Platform.IoC): a small container with singletons,
// lazy singletons, constructor injection and the CreatableTypes().EndingWith().AsInterfaces() registration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private static readonly object _lock = new object();

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            Func<object> factory;
            lock (_lock)
            {
                // A type with no registration throws InvalidOperationException here, unlike
                // MvvmCross, which throws its own MvxIoCResolveException.
                if (!_factories.TryGetValue(type, out factory))
                    throw new InvalidOperationException("No registration for " + type.FullName);
            }
            return factory();
        }

        public static bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public static bool CanResolve(Type type)
        {
            lock (_lock) return _factories.ContainsKey(type);
        }

        public static void RegisterSingleton<T>(T instance) where T : class => Register(typeof(T), () => instance);

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var lazy = new Lazy<object>(() => IocConstruct(typeof(TType)));
            Register(typeof(TInterface), () => lazy.Value);
        }

        internal static void Register(Type type, Func<object> factory)
        {
            lock (_lock) _factories[type] = factory;
        }

        /// <summary>
        /// Builds the type with its public constructor of most parameters, each resolved from the container.
        /// </summary>
        public static object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

namespace MvvmCross.Platform.IoC
{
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
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Any());

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix)
            => types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        /// <summary>
        /// Each implementation is built once, on the first resolve of any of its interfaces.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
            {
                var lazy = new Lazy<object>(() => Mvx.IocConstruct(pair.ImplementationType));
                foreach (var service in pair.ServiceTypes)
                    Mvx.Register(service, () => lazy.Value);
            }
        }
    }
}
