/*
 * Asks the server, in one parameterless call, to rebuild the groups-and-users reports. There is no
 * result, cancel check or error handling.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class RebuildGroupsAndUsersReportsTask : TaskBase
    {
        private readonly IServerManager _serverManager;

        public RebuildGroupsAndUsersReportsTask(IServerManager serverManager)
        {
            _serverManager = serverManager;
        }

        protected override void ExecuteImlp()
        {
            _serverManager.RebuildGroupsAndUsersReports();
        }
    }
}
