/*
 * Removes the licence for the product given at construction with one server call. No result is
 * kept, and errors propagate out of ExecuteImlp.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class RemoveLicenseTask : TaskBase
    {
        private readonly string _product;
        private readonly IServerManager _serverManager;

        public RemoveLicenseTask(string product, IServerManager serverManager)
        {
            _product = product;
            _serverManager = serverManager;
        }

        protected override void ExecuteImlp()
        {
            _serverManager.RemoveLicense(_product);
        }
    }
}
