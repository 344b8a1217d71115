/*
 * Asks the server to rebuild the one groups-and-users report named by Id. Nothing is returned, and
 * exceptions propagate out of ExecuteImlp.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class RebuildGroupsAndUsersReportTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;

        public string Id { get; set; }

        public RebuildGroupsAndUsersReportTask(string id, IServerManager serverManager)
        {
            Id = id;
            _serverManager = serverManager;
        }

        protected override void ExecuteImlp()
        {
            // There is no cancel check, so once the task runs, the request always reaches the
            // server.
            _serverManager.RebuildGroupsAndUsersReport(Id);
        }
    }
}
