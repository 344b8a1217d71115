// Stand-in for Caliburn.Micro's IoC: the service lookup the bootstrapper installs.
// Only the members this program calls are here.
using System;

namespace Caliburn.Micro
{
    public static class IoC
    {
        /// <summary>
        /// Resolves a service by type and key; set by BootstrapperBase.Initialize to its GetInstance.
        /// </summary>
        public static Func<Type, string, object> GetInstance;
    }
}
