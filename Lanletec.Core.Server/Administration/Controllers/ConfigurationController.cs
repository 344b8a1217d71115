/*
 * Reads and stores named configuration values for authenticated users through the injected
 * configuration manager. Both actions share the DefaultAction name: GET returns a value and POST
 * adds one.
 */
using System.Net.Http.Formatting;
using System.Web.Http;
using Lanletec.Core.Internal.Configuration;
using NLog;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class ConfigurationController: ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IConfigurationManager _configurationManager;

        public ConfigurationController(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public string Get(string name)
        {
            return _configurationManager.Get(name);
        }

        [ActionName("DefaultAction")]
        [AuthorizeVerifiedUsers]
        public void Post(string name, string value)
        {
            _configurationManager.Add(name, value);
        }
    }
}
