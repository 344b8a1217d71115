/*
 * Reads the event source list from the server and pushes it into the sources storage. Cancellation
 * is checked both before and after the remote call.
 */
using System.Linq;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Storages;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetSourcesTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;
        private readonly ISourcesStorage _sourcesStorage;

        public GetSourcesTask(IServerManager serverManager, ISourcesStorage sourcesStorage)
        {
            Logger.Debug("Created GetSourcesTask");
            _serverManager = serverManager;
            _sourcesStorage = sourcesStorage;
        }

        protected override void ExecuteImlp()
        {
            Logger.Debug("Do GetSourcesTask");
            // Checked before the call, so a task that is already canceled never contacts the
            // server.
            if (IsCanceled)
            {
                return;
            }

            var sources = _serverManager.GetSources();
            if (IsCanceled)
            {
                return;
            }

            // ToList materializes the sequence before it reaches the storage; a canceled task
            // leaves the storage untouched.
            _sourcesStorage.Update(sources.ToList());
        }

        /// <summary>
        /// The type check is also true for SyncSourcesTask, because that class derives from this
        /// one.
        /// </summary>
        public override bool ShouldWaitForTask(TaskBase task)
        {
            return task is GetSourcesTask;
        }
    }
}
