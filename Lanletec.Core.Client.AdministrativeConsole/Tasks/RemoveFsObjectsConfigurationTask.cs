/*
 * Removes a file-system object's audit entries locally, then deletes its configuration on the
 * server. The two steps are independent: a failure while changing the audit entries is logged and
 * swallowed, while a failure in the server call propagates.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    internal class RemoveFsObjectsConfigurationTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;
        private readonly FsObject _fsObject;

        public RemoveFsObjectsConfigurationTask(IServerManager serverManager, FsObject fsObject)
        {
            _serverManager = serverManager;
            _fsObject = fsObject;
        }

        protected override void ExecuteImlp()
        {
            try
            {
                // Removes success-audit entries for the Everyone principal, using the object's
                // path, its type and its stored audit rights converted to the rights value.
                new ApplyAuditPermissionsTask(
                    _fsObject.Path, 
                    "Everyone", 
                    _fsObject.Type,
                    ApplyType.Remove,
                    _fsObject.AuditRights.ConvertToRights(),
                    AuditFlags.Success)
                    .Execute();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to remove audit permissions for '{0}'", _fsObject.Path);
            }

            // Runs even when the audit removal above failed, so the server entry can be deleted
            // while local audit entries remain.
            _serverManager.RemoveFsObjectsConfiguration(_fsObject.Id);
        }
    }
}
