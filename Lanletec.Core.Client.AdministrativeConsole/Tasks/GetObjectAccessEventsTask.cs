/*
 * Fetches the object access events that match an access filter and publishes them in Reports. The
 * result is discarded if the task was canceled while the server call ran.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetObjectAccessEventsTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly AccessEventsFilter _filter;
        private readonly IServerManager _serverManager;

        public GetObjectAccessEventsTask(IServerManager serverManager, AccessEventsFilter filter)
        {
            Logger.Debug("Created GetObjectAccessEventsTask");
            _serverManager = serverManager;
            _filter = filter;
        }

        public IEnumerable<ObjectAccessEvent> Reports { get; set; }

        protected override void ExecuteImlp()
        {
            // Stored as returned, without ToList, so any deferred work happens when Reports is
            // enumerated.
            var reports = _serverManager.GetObjectAccessEvents(_filter);
            // On cancel, Reports keeps its earlier value, null by default.
            if (IsCanceled)
            {
                return;
            }

            Reports = reports;
        }

        /// <summary>
        /// Returns true only for other GetObjectAccessEventsTask instances.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is GetObjectAccessEventsTask;
        }
    }
}
