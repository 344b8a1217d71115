/*
 * Contract for code that applies its setup to a given Ninject kernel.
 */
using Ninject;

namespace Lanletec.Core.Internal.Configuration
{
    #region Usings

    #endregion

    public interface IConfigurator
    {
        void Configure(IKernel kernel);
    }
}
