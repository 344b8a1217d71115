/*
 * Fetches the DC logon events that match a filter and publishes them in Reports. The result is
 * dropped if the task was canceled while the server call ran.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetDcLogonEventsTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly LogonEventsFilter _filter;
        private readonly IServerManager _serverManager;

        public GetDcLogonEventsTask(IServerManager serverManager, LogonEventsFilter filter)
        {
            Logger.Debug("Created GetDcLogonEventsTask");
            _serverManager = serverManager;
            _filter = filter;
        }

        public IEnumerable<DcLogonEvent> Reports { get; set; }

        protected override void ExecuteImlp()
        {
            // The sequence is stored as returned, without ToList, so any deferred work runs later,
            // when Reports is enumerated.
            var reports = _serverManager.GetDcLogonEvents(_filter);
            // On cancel, Reports keeps its earlier value, which is null by default, so callers
            // must treat null as no data.
            if (IsCanceled)
            {
                return;
            }

            Reports = reports;
        }

        /// <summary>
        /// Returns true only for other GetDcLogonEventsTask instances.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is GetDcLogonEventsTask;
        }
    }
}
