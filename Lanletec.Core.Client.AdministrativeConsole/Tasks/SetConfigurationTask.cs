/*
 * Sends one named configuration value to the server. Name and Value are fixed at construction, and
 * there is no result or cancel check.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class SetConfigurationTask : TaskBase
    {
        private readonly IServerManager _serverManager;
        public string Name { get; private set; }
        public string Value { get; private set; }

        public SetConfigurationTask(IServerManager serverManager, string name, string value)
        {
            _serverManager = serverManager;
            Name = name;
            Value = value;
        }

        protected override void ExecuteImlp()
        {
            // Exceptions from the server call propagate out of ExecuteImlp.
            _serverManager.SetConfigurationTask(Name, Value);
        }
    }
}
