using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Ninject;

namespace Lanletec.Core.Server.Configuration
{
    /// <summary>
    /// Lets Web API create controllers and their services through the kernel. A type the kernel
    /// can't build gives null, so Web API falls back to its own defaults.
    /// </summary>
    public class DependencyResolver : IDependencyResolver
    {
        private readonly IKernel _kernel;

        public DependencyResolver(IKernel kernel)
        {
            _kernel = kernel;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _kernel.Get(serviceType);
            }
            catch (ActivationException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _kernel.GetAll(serviceType).ToList();
        }

        public IDependencyScope BeginScope()
        {
            return this;
        }

        public void Dispose()
        {
        }
    }
}
