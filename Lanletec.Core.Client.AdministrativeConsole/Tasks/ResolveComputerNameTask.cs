/*
 * Looks up a computer by name through the AD manager and exposes either the Computer found or an
 * error message. Exceptions never leave the task: they are logged, and their message is copied to
 * Error.
 */
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Tasks;
using NLog;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class ResolveComputerNameTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAdManager _adManager;
        private readonly string _nameToResolve;

        public ResolveComputerNameTask(IAdManager adManager, string nameToResolve)
        {
            Logger.Debug("Created ResolveComputerNameTask");
            _adManager = adManager;
            _nameToResolve = nameToResolve;
        }

        protected override void ExecuteImlp()
        {
            try
            {
                // Computer is set only on success; after a failure it stays null and Error holds
                // the message.
                Computer = _adManager.GetComputerByName(_nameToResolve);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Unable to resolve computer name '{0}'", _nameToResolve);
                Error = ex.Message;
            }
        }

        public Computer Computer { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// A newer lookup cancels this one, so an older name's result never overwrites it.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is ResolveComputerNameTask;
        }
    }
}
