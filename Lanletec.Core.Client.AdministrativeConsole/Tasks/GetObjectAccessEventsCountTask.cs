/*
 * Asks the server how many object access events match an access filter and stores the number in
 * Count. The answer is dropped if the task was canceled during the call.
 */
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetObjectAccessEventsCountTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly AccessEventsFilter _filter;
        private readonly IServerManager _serverManager;

        public GetObjectAccessEventsCountTask(IServerManager serverManager, AccessEventsFilter filter)
        {
            Logger.Debug("Created GetObjectAccessEventsCountTask");
            _serverManager = serverManager;
            _filter = filter;
        }

        public long Count { get; set; }

        protected override void ExecuteImlp()
        {
            var count = _serverManager.GetObjectAccessEventsCount(_filter);
            // When canceled, Count keeps its previous value, which is 0 unless set from outside.
            if (IsCanceled)
            {
                return;
            }

            Count = count;
        }

        /// <summary>
        /// Returns true only for another GetObjectAccessEventsCountTask; any other task type gives
        /// false.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is GetObjectAccessEventsCountTask;
        }
    }
}
