/*
 * Deletes one event source, chosen by the id given at construction, through a single server call
 * with no result, cancel check or catch.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class RemoveSourcesTask : TaskBase
    {
        private readonly IServerManager _serverManager;
        private readonly long _sourceId;

        public RemoveSourcesTask(IServerManager serverManager, long sourceId)
        {
            _serverManager = serverManager;
            _sourceId = sourceId;
        }

        protected override void ExecuteImlp()
        {
            _serverManager.RemoveEventSource(_sourceId);
        }
    }
}
