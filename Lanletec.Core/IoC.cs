using System;
using System.Collections.Generic;
using Ninject;
using Lanletec.Core.Internal.Configuration;

namespace Lanletec.Core
{
    public class IoC
    {
        /// <summary>
        /// One kernel, created when the type is first used, is shared by every method here, so
        /// bindings that Configure adds are the ones that Get, GetAll and Inject later use.
        /// </summary>
        private static volatile IKernel _kernel = new StandardKernel();

        /// <summary>
        /// Hands the shared kernel to the configurator to register bindings; run it before any
        /// resolution that needs those bindings.
        /// </summary>
        public static void Configure(IConfigurator configurator)
        {
            configurator.Configure(_kernel);
        }

        public static void Configure<T>(T configurator) where T : IConfigurator
        {
            configurator.Configure(_kernel);
        }

        /// <summary>
        /// Returns the live shared kernel rather than a copy, so changes made through it affect all
        /// later calls.
        /// </summary>
        public static IKernel GetKernel()
        {
            return _kernel;
        }

        public static T Get<T>()
        {
            return _kernel.Get<T>();
        }

        /// <summary>
        /// Resolves the binding registered under the given name.
        /// </summary>
        public static T Resolve<T>(string name)
        {
            return _kernel.Get<T>(name);
        }

        public static object Get(Type service)
        {
            return _kernel.Get(service);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return _kernel.GetAll<T>();
        }

        public static IEnumerable<object> GetAll(Type service)
        {
            return _kernel.GetAll(service);
        }

        /// <summary>
        /// Lets the kernel fill the dependencies of an object that was built outside the kernel.
        /// </summary>
        public static void Inject(object instance)
        {
            _kernel.Inject(instance);
        }
    }
}
