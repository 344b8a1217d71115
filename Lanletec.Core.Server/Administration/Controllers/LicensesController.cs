/*
 * Lists, reads, adds and deletes licenses for authenticated users through the license manager,
 * addressing each license by its product name.
 */
using System.Collections.Generic;
using System.Web.Http;
using NLog;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal.Managers;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class LicensesController:ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ILicenseManager _licenseManager;

        public LicensesController(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public IEnumerable<LicenseInfo> Get()
        {
            Logger.Debug("Get all licenses request");
            return _licenseManager.Get();
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public LicenseInfo Get(string product)
        {
            Logger.Debug("Get license request for product '{0}'",product);
            return _licenseManager.Get(product);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Post(string license)
        {
            Logger.Debug("Add license request");
            _licenseManager.Add(license);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Delete(string product)
        {
            Logger.Debug("Delete license request");
            _licenseManager.Delete(product);
        }
    }
}
