/*
 * Lists group and user reports held by the server, keeps them current by polling, and lets the
 * user rebuild or export them. Attaching the view starts a task that repeats every five seconds.
 * Each finished poll merges the returned reports into Reports by Id, and polling stops once no
 * report is in progress or the server returns an error. Reload starts a rebuild whose completion
 * restarts polling. Export passes the reports to an export task, and a successful export offers to
 * open the written file.
 */
using Lanletec.Core.Client.AdministrativeConsole.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    #region Using Directives

    using System.Diagnostics;
    using System.Linq;

    using NLog;

    using Caliburn.Micro;

    using Lanletec.Core.Common;
    using Lanletec.Core.Interchange.Reports;
    using Lanletec.Core.Internal.EventAggregator;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Internal.Messages;
    using Lanletec.Core.Internal.UiManager;

    #endregion

    /// <summary>
    /// Groups And Users Reports View Model
    /// </summary>
    public class GroupsAndUsersReportsViewModel : Screen,
        IHandler<TaskMessage>
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly ITaskManager _taskManager;

        private readonly IServerManager _serverManager;

        private readonly ISettingsManager _settingsManager;

        private readonly IExportManager _exportManager;

        private readonly IUiManager _uiManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsAndUsersReportsViewModel"/> class.
        /// </summary>
        /// <param name="taskManager">
        /// The task manager.
        /// </param>
        /// <param name="serverManager">
        /// The server manager.
        /// </param>
        /// <param name="settingsManager">
        /// The settings manager.
        /// </param>
        public GroupsAndUsersReportsViewModel(
            ITaskManager taskManager, 
            IServerManager serverManager,
            ISettingsManager settingsManager,
            IExportManager exportManager,
            IUiManager uiManager)
        {
            Logger.Debug("Created GroupsAndUsersReportsViewModel");
            _taskManager = taskManager;
            _serverManager = serverManager;
            _settingsManager = settingsManager;
            _exportManager = exportManager;
            _uiManager = uiManager;
            // Filled and updated in place by UpdateReports; this class only adds items to it and
            // never removes them.
            Reports = new BindableCollection<AdObjectsReport>();
        }

        #endregion

        #region Public Properties
        
        #region Reports

        public BindableCollection<AdObjectsReport> Reports { get; set; }
        #endregion

        #endregion

        #region Public Methods


        /// <summary>
        /// Called when view was attached.
        /// </summary>
        /// <param name="view">The view.</param><param name="context">The view context.</param>
        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");

            base.OnViewAttached(view, context);

            RunGetStatusTask();
        }

        private void RunGetStatusTask()
        {
            // Repeats the fetch every five seconds until a handler cancels it; it is called again
            // after a rebuild to resume polling.
            _taskManager.RunPeriodicTask(new GetGroupsAndUsersReportsTask(_serverManager), System.TimeSpan.FromSeconds(5));
        }

        #region Reload

        /// <summary>
        /// Reloads data.
        /// </summary>
        public void Reload()
        {
            Logger.Debug("Reload");
            // Only starts the rebuild; the list is refreshed by the polling that
            // HandleRebuildGroupsAndUsersReportsTask restarts.
            _taskManager.RunTask(new RebuildGroupsAndUsersReportsTask(_serverManager));
        }
        #endregion

        #region IsDataLoading

        /// <summary>
        /// Gets a value indicating whether this instance is report loading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is report loading; otherwise, <c>false</c>.
        /// </value>
        public bool IsDataLoading
        {
            get
            {
                return _taskManager.IsTaskRunning<RebuildGroupsAndUsersReportsTask>() ||
                       _taskManager.IsTaskRunning<GetGroupsAndUsersReportsTask>();
            }
        }
        #endregion

        public void Handle(TaskMessage message)
        {
            if (message.Task is GetGroupsAndUsersReportsTask)
            {
                HandleGetGroupsAndUsersReportsTask(message);
            }

            if (message.Task is RebuildGroupsAndUsersReportsTask)
            {
                HandleRebuildGroupsAndUsersReportsTask(message);
            }
            else if (message.Task is ExportGroupsAndUsersTask)
            {
                HandleExportGroupsAndUsersTask(message);
            }

            // Runs after every message, including start messages, so the busy state follows both
            // rebuilds and polls.
            NotifyOfPropertyChange(() => IsDataLoading);
        }

        private void HandleExportGroupsAndUsersTask(TaskMessage message)
        {
            var task = (ExportGroupsAndUsersTask)message.Task;
            if (message is TaskFinishedMessage && task.IsSuccessful)
            {
                _uiManager.ShowPrompt("Export completed successfully. Do you want to open this file?",
                    ()=>
                        { 
                            // Process.Start with a file path opens the file through the shell in
                            // its associated program; this runs only if the user confirms the
                            // prompt.
                            Process.Start(task.Path);
                        });
            }
        }

        private void HandleRebuildGroupsAndUsersReportsTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                // Restarts polling on any finish, successful or not, because earlier polling may
                // have been canceled once no report was in progress.
                RunGetStatusTask();
            }
        }

        #endregion
    
        #region Private Methods

        private void HandleGetGroupsAndUsersReportsTask(TaskMessage message)
        {

            var task = (GetGroupsAndUsersReportsTask)message.Task;
            if (message is TaskFinishedMessage)
            {
                if (task.Reports != null)
                {
                    UpdateReports(task.Reports);

                    // Polling stops once no report is in progress; All returns true for an empty
                    // Reports, so an empty result also stops it.
                    if (Reports.All(x => x.State != State.InProgress))
                    {
                        _taskManager.CancelTask<GetGroupsAndUsersReportsTask>();
                    }
                }
                else if (!string.IsNullOrEmpty(task.ErrorMessage))
                {
                    // Polling is canceled before the error is shown, so the same error is not
                    // shown again on every poll.
                    _taskManager.CancelTask<GetGroupsAndUsersReportsTask>();
                    _uiManager.ShowError(task.ErrorMessage);
                }
            }

        }

        private void UpdateReports(System.Collections.Generic.IEnumerable<AdObjectsReport> reports)
        {
            foreach (AdObjectsReport report in reports)
            {
                // Matching is by Id. A report with a new Id is added, and an existing one is
                // updated in place, so the item object the view already holds stays the same.
                var exist = Reports.FirstOrDefault(x => x.Id == report.Id);
                if (exist == null)
                {
                    Reports.Add(report);
                }
                else
                {
                    // Only a change in State or GenerateTime triggers the copy; differences in
                    // other fields alone leave the existing item untouched.
                    var toUpdate = exist.State != report.State || exist.GenerateTime != report.GenerateTime;
                    if (toUpdate)
                    {
                        Utils.Update(report, exist);
                        // Needed because changing an item's properties does not change the
                        // collection itself, so the view would not otherwise redraw the row.
                        Reports.Refresh();
                    }
                }
            }

            NotifyOfPropertyChange(() => Reports);
        }

        #region Export

        public void Export(string fileName)
        {
            // Exports whatever Reports holds when this is called; the finished export is handled
            // by HandleExportGroupsAndUsersTask.
            _taskManager.RunTask(new ExportGroupsAndUsersTask(Reports, _exportManager, fileName));
        }

        #endregion
    
        #endregion
    }
}
