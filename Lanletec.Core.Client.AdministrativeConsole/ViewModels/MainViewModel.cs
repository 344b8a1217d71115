/*
 * Keeps source synchronisation running while this screen is active. Activation starts
 * SyncSourcesTask every 15 seconds through the task manager and deactivation cancels it, so the
 * two overrides must stay paired.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    using System;

    using Caliburn.Micro;

    using NLog;

    using Lanletec.Core.Client.AdministrativeConsole.Tasks;
    using Lanletec.Core.Internal.Managers;

    public class MainViewModel : Screen
    {
        private readonly ITaskManager _taskManager;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel(
            ITaskManager taskManager)
        {
            Logger.Debug("Created SourcesViewModel");

            _taskManager = taskManager;
        }

        #endregion

        #region Methods

        protected override void OnActivate()
        {
            Logger.Debug("Created OnActivate");
            base.OnActivate();
            // SourcesViewModel reacts to finished SyncSourcesTask messages by showing errors it
            // has not already shown.
            _taskManager.RunPeriodicTask<SyncSourcesTask>(TimeSpan.FromSeconds(15));
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            _taskManager.CancelTask<SyncSourcesTask>();
        }
        #endregion
    }
}
