/*
 * Fetches the licence list from the server into Licenses. There is no cancel check or catch, so an
 * exception from the call propagates out of ExecuteImlp and Licenses stays null.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    internal class GetLicensesTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;
        
        public IEnumerable<LicenseInfo> Licenses { get; set; }

        public GetLicensesTask(IServerManager serverManager)
        {
            Logger.Debug("Created GetLicensesTask");
            _serverManager = serverManager;
        }

        protected override void ExecuteImlp()
        {
            Licenses = _serverManager.GetLicenses();
        }
    }
}
