/*
 * Fetches one report, chosen by Id, from the server into Report. The result is dropped if the task
 * was canceled during the call.
 */
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetGroupsReportTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;

        public GetGroupsReportTask(string id, IServerManager serverManager)
        {
            Logger.Debug("Created GetGroupsReportTask");
            Id = id;
            _serverManager = serverManager;
        }

        /// <summary>
        /// Id is settable, so whatever value it holds when the task runs is the one sent to the
        /// server.
        /// </summary>
        public string Id { get; set; }

        public AdObjectsReport Report { get; set; }

        protected override void ExecuteImlp()
        {
            var res = _serverManager.GetGroupsReport(Id);
            if (IsCanceled)
            {
                return;
            }

            Report = res;
        }
    }
}
