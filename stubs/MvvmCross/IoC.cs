// Stand-in for the MvvmCross IoC container (Mvx.IoCProvider, MvvmCross.IoC): a container that builds a
// class through the constructor whose parameters it can resolve, with singletons, lazy singletons,
// per-resolve types and factories. Written from the calls in 002_quadaRaCore and 003_quadaRaDroid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>
    /// Static entry point to the container. A container is created on first use, so registrations may
    /// start before any setup runs.
    /// </summary>
    public static class Mvx
    {
        private static IMvxIoCProvider _ioCProvider;
        private static readonly object Sync = new object();

        public static IMvxIoCProvider IoCProvider
        {
            get
            {
                lock (Sync)
                {
                    return _ioCProvider ??= new MvxIoCProvider();
                }
            }
            internal set
            {
                lock (Sync)
                {
                    _ioCProvider = value;
                }
            }
        }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        /// <summary>True when the type is registered, or is a concrete class the container can build.</summary>
        bool CanResolve(Type type);
        bool CanResolve<T>();

        /// <summary>Throws <see cref="MvxIoCResolveException"/> for an unregistered interface or abstract type.</summary>
        object Resolve(Type type);
        T Resolve<T>();

        /// <summary>False when the type can't be resolved; an error raised while building it is thrown.</summary>
        bool TryResolve(Type type, out object resolved);
        bool TryResolve<T>(out T resolved);

        /// <summary>Builds the type through its constructor, resolving every parameter.</summary>
        object IoCConstruct(Type type);
        T IoCConstruct<T>();

        /// <summary>Every resolve builds a new TTo.</summary>
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        void RegisterType(Type tFrom, Type tTo);

        /// <summary>Every resolve calls the factory.</summary>
        void RegisterType<T>(Func<T> constructor);

        void RegisterSingleton<T>(T instance);

        /// <summary>The factory runs now; its result is the singleton.</summary>
        void RegisterSingleton<T>(Func<T> constructor);

        /// <summary>TImplementation is built on the first resolve and kept.</summary>
        void LazyConstructAndRegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface;

        /// <summary>The factory runs on the first resolve; its result is kept.</summary>
        void LazyConstructAndRegisterSingleton<T>(Func<T> constructor);

        /// <summary>TImplementation is built now and kept.</summary>
        void ConstructAndRegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface;
    }

    /// <summary>
    /// The container. A later registration of a type replaces the earlier one. Resolving a type that
    /// is being built on the same thread (a dependency cycle) throws instead of recursing.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly object _sync = new object();

        [ThreadStatic]
        private static Stack<Type> _building;

        /// <summary>Replaces Mvx.IoCProvider with a new, empty container and returns it.</summary>
        public static IMvxIoCProvider Initialize()
        {
            var container = new MvxIoCProvider();
            Mvx.IoCProvider = container;
            return container;
        }

        public bool CanResolve<T>() => CanResolve(typeof(T));

        public bool CanResolve(Type type) => CanResolve(type, new HashSet<Type>());

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (IsRegistered(type))
                return true;
            if (!IsConstructible(type) || !visiting.Add(type))
                return false;
            try
            {
                return FindConstructor(type, visiting) != null;
            }
            finally
            {
                visiting.Remove(type);
            }
        }

        private bool IsRegistered(Type type)
        {
            lock (_sync)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_sync)
            {
                _resolvers.TryGetValue(type, out resolver);
            }

            if (resolver == null && !IsConstructible(type))
                throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: nothing is registered for it, and it is not a concrete class the container can build.");

            var building = _building ??= new Stack<Type>();
            if (building.Contains(type))
                throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: circular dependency ({string.Join(" -> ", building.Reverse().Select(t => t.Name))} -> {type.Name}).");

            building.Push(type);
            try
            {
                return resolver != null ? resolver() : IoCConstruct(type);
            }
            finally
            {
                building.Pop();
            }
        }

        public bool TryResolve<T>(out T resolved)
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = found ? (T)value : default;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            if (!CanResolve(type))
            {
                resolved = null;
                return false;
            }

            resolved = Resolve(type);
            return true;
        }

        public T IoCConstruct<T>() => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            if (!IsConstructible(type))
                throw new MvxIoCResolveException($"Failed to construct {type.FullName}: it is not a concrete class.");

            var constructor = FindConstructor(type, new HashSet<Type> { type });
            if (constructor == null)
            {
                var missing = type.GetConstructors()
                    .SelectMany(c => c.GetParameters())
                    .Where(p => !p.HasDefaultValue && !CanResolve(p.ParameterType))
                    .Select(p => $"{p.ParameterType.Name} {p.Name}")
                    .Distinct();
                throw new MvxIoCResolveException($"Failed to construct {type.FullName}: no public constructor whose parameters can all be resolved (unresolvable: {string.Join(", ", missing)}).");
            }

            var arguments = constructor.GetParameters()
                .Select(p => p.HasDefaultValue && !CanResolve(p.ParameterType) ? p.DefaultValue : Resolve(p.ParameterType))
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new MvxIoCResolveException($"Failed to construct {type.FullName}: its constructor threw {e.InnerException.GetType().Name}: {e.InnerException.Message}", e.InnerException);
            }
        }

        /// <summary>The public constructor with the most parameters that can all be resolved.</summary>
        private ConstructorInfo FindConstructor(Type type, HashSet<Type> visiting)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, visiting)));
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                   && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray;
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_sync)
            {
                _resolvers[type] = resolver;
            }
        }

        private static Func<object> Lazy(Func<object> create)
        {
            var gate = new object();
            var created = false;
            object instance = null;
            return () =>
            {
                lock (gate)
                {
                    if (!created)
                    {
                        instance = create();
                        created = true;
                    }
                    return instance;
                }
            };
        }

        public void RegisterType<TFrom, TTo>() where TTo : TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType(Type tFrom, Type tTo) => Register(tFrom, () => IoCConstruct(tTo));

        public void RegisterType<T>(Func<T> constructor) => Register(typeof(T), () => constructor());

        public void RegisterSingleton<T>(T instance) => Register(typeof(T), () => instance);

        public void RegisterSingleton<T>(Func<T> constructor) => RegisterSingleton(constructor());

        public void LazyConstructAndRegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface
            => Register(typeof(TInterface), Lazy(() => IoCConstruct(typeof(TImplementation))));

        public void LazyConstructAndRegisterSingleton<T>(Func<T> constructor)
            => Register(typeof(T), Lazy(() => constructor()));

        public void ConstructAndRegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface
            => RegisterSingleton<TInterface>(IoCConstruct<TImplementation>());
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
