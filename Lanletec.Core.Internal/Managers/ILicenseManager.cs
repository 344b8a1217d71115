using System.Collections.Generic;
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Internal.Managers
{
    /// <summary>
    /// Adds a license from its string, deletes one by product, and lists all licenses or gets one
    /// by product name.
    /// </summary>
    public interface ILicenseManager : IControlAssembly, IInvalidate
    {
        void Add(string license);
        void Delete(string product);
        IEnumerable<LicenseInfo> Get();
        LicenseInfo Get(string productName);
    }
}
