/*
 * Runs the inherited source fetch but turns any exception into Error plus a log entry, so failures
 * never propagate.
 */
using System;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Storages;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class SyncSourcesTask : GetSourcesTask
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public SyncSourcesTask(IServerManager serverManager, ISourcesStorage sourcesStorage) : base(serverManager, sourcesStorage)
        {
            Logger.Debug("Created SyncSourcesTask");
        }

        public string Error { get; set; }

        protected override void ExecuteImlp()
        {
            try
            {
                // This includes the base class's cancel checks and storage update; the wait rule
                // is inherited unchanged.
                base.ExecuteImlp();
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Logger.Error(ex, "Can't get sources\n");
            }
        }
    }
}
