/*
 * Reads one named configuration value from the server into Value. Name is fixed at construction,
 * and Value stays null until the task has run.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetConfigurationTask : TaskBase
    {
        private readonly IServerManager _serverManager;   
        public string Name { get; private set; }
        public string Value { get; private set; }

        public GetConfigurationTask(IServerManager serverManager, string name)
        {
            _serverManager = serverManager;
            Name = name;
        }

        protected override void ExecuteImlp()
        {
            // There is no cancel check, so a returned value is always stored.
            Value = _serverManager.GetConfigurationTask(Name);
        }
    }
}
