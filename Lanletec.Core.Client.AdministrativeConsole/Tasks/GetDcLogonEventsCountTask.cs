/*
 * Asks the server how many DC logon events match a filter and stores the number in Count, unless
 * the task was canceled during the call.
 */
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetDcLogonEventsCountTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly LogonEventsFilter _filter;
        private readonly IServerManager _serverManager;

        public GetDcLogonEventsCountTask(IServerManager serverManager, LogonEventsFilter filter)
        {
            Logger.Debug("Created GetDcLogonEventsCountTask");
            _serverManager = serverManager;
            _filter = filter;
        }

        public long Count { get; set; }

        protected override void ExecuteImlp()
        {
            var count = _serverManager.GetDcLogonEventsCount(_filter);
            // A canceled task throws away the server's answer, so Count keeps its previous value
            // (0 unless set from outside).
            if (IsCanceled)
            {
                return;
            }

            Count = count;
        }

        /// <summary>
        /// Returns true only for another task of this same type; every other task type gives false.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is GetDcLogonEventsCountTask;
        }
    }
}
