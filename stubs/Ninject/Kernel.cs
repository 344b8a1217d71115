// Stand-in for Ninject (the dependency injection container), which no package registry reachable
// here serves. It holds only the members this program calls: StandardKernel/IKernel, Bind<T>()
// with To<U>(), ToMethod(), InSingletonScope() and Named(), Get, GetAll and Inject, with
// constructor injection; a concrete class that has no binding resolves as itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Activation;
using Ninject.Syntax;

namespace Ninject
{
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
        T Get<T>(string name);
        object Get(Type service);
        IEnumerable<T> GetAll<T>();
        IEnumerable<object> GetAll(Type service);
        void Inject(object instance);
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (_bindings) _bindings.Add(binding);
            return new BindingBuilder<T>(binding);
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public T Get<T>(string name)
        {
            var binding = BindingsOf(typeof(T)).FirstOrDefault(x => x.Name == name);
            if (binding == null)
            {
                throw new ActivationException(string.Format("No binding named '{0}' for '{1}'", name, typeof(T)));
            }
            return (T)Activate(binding);
        }

        public object Get(Type service)
        {
            var bindings = BindingsOf(service);
            var unnamed = bindings.Where(x => x.Name == null).ToList();
            if (unnamed.Count == 1) return Activate(unnamed[0]);
            if (unnamed.Count == 0 && bindings.Count == 1) return Activate(bindings[0]);
            if (bindings.Count > 1)
            {
                throw new ActivationException(string.Format("More than one binding for '{0}'", service));
            }
            if (service == typeof(IKernel)) return this;
            if (IsSelfBindable(service)) return Create(service);
            throw new ActivationException(string.Format("No binding for '{0}'", service));
        }

        public IEnumerable<T> GetAll<T>()
        {
            return GetAll(typeof(T)).Cast<T>();
        }

        public IEnumerable<object> GetAll(Type service)
        {
            return BindingsOf(service).Select(Activate).ToList();
        }

        /// <summary>
        /// Nothing in this program marks properties or methods for injection, so an existing
        /// instance has nothing to receive.
        /// </summary>
        public void Inject(object instance)
        {
        }

        public void Dispose()
        {
        }

        private List<Binding> BindingsOf(Type service)
        {
            lock (_bindings) return _bindings.Where(x => x.Service == service).ToList();
        }

        private object Activate(Binding binding)
        {
            if (!binding.Singleton) return Build(binding);
            lock (binding)
            {
                return binding.Instance ?? (binding.Instance = Build(binding));
            }
        }

        private object Build(Binding binding)
        {
            return binding.Method != null ? binding.Method(new Context(this)) : Create(binding.Implementation);
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved.
        /// </summary>
        private object Create(Type type)
        {
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new ActivationException(string.Format("No constructor of '{0}' can be satisfied", type));
            }
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type)
        {
            return type == typeof(IKernel) || BindingsOf(type).Any() || IsSelfBindable(type);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters;
        }
    }

    internal class Binding
    {
        public Binding(Type service)
        {
            Service = service;
            Implementation = service;
        }

        public Type Service { get; private set; }
        public Type Implementation { get; set; }
        public Func<IContext, object> Method { get; set; }
        public bool Singleton { get; set; }
        public string Name { get; set; }
        public object Instance { get; set; }
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Method = ctx => method(ctx);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> Named(string name)
        {
            _binding.Name = name;
            return this;
        }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingWhenInNamedWithOrOnSyntax<T> Named(string name);
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }

    internal class Context : IContext
    {
        public Context(IKernel kernel)
        {
            Kernel = kernel;
        }

        public IKernel Kernel { get; private set; }
    }
}
