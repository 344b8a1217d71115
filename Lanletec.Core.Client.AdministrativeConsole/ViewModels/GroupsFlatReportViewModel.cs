/*
 * Shows one directory-objects report, chosen by Id, and narrows it with a user-editable filter.
 * Loading, rebuilding and status polling run as tasks through the task manager. Their results
 * arrive as TaskMessage notifications in Handle, which store the matching report through the
 * Report setter. Filtering runs on a background task over a deep clone of the raw report, so the
 * raw report stays whole, and the getter returns the filtered copy once one exists. ResetFilter
 * drops the filtered copy together with the filter object, and OnFilterUpdated queues filter runs
 * so they run one after another.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using NLog;

    using Lanletec.Core.Client.AdministrativeConsole.Tasks;
    using Lanletec.Core.Common;
    using Lanletec.Core.Internal.EventAggregator;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Internal.Messages;
    using Lanletec.Core.Internal.UiManager;
    using Lanletec.Core.Interchange.AD;
    using Lanletec.Core.Interchange.Events;
    using Lanletec.Core.Interchange.Reports;

    using Type = Lanletec.Core.Interchange.Reports.Type;

    #endregion

    public class GroupsFlatReportViewModel : Screen, IHandler<TaskMessage>
    {
        #region Static Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly IServerManager _serverManager;

        private readonly IExportManager _exportManager;

        private readonly IUiManager _uiManager;

        private readonly ITaskManager _taskManager;

        /// <summary>
        /// Deep-cloned, filtered copy of _report; null until a filter run finishes, and null again
        /// after ResetFilter.
        /// </summary>
        private AdObjectsReport _reportFiltered;

        /// <summary>
        /// Raw report as last received; filter runs read it and never change it.
        /// </summary>
        private AdObjectsReport _report;

        private bool _isFilterVisible;

        /// <summary>
        /// Last filter run, or the tail of the queued runs; it stays null until OnFilterUpdated is
        /// first called, which is how the Report setter tells whether filtering is in use.
        /// </summary>
        private Task _filterTask;

        #endregion

        #region Constructors and Destructors

        public GroupsFlatReportViewModel(
            ITaskManager taskManager,
            IServerManager serverManager,
            IExportManager exportManager,
            IUiManager uiManager)
        {
            _taskManager = taskManager;
            _serverManager = serverManager;
            _exportManager = exportManager;
            _uiManager = uiManager;

            // Creates the first empty filter; nothing can be subscribed to OnFilterReset yet, so
            // only the new filter and the notification take effect.
            ResetFilter();
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with null event args after the filter object is replaced, so a view bound to the
        /// old instance can rebind.
        /// </summary>
        public event EventHandler OnFilterReset;

        #endregion

        #region Public Properties

        /// <summary>
        /// Identifies which server report this view shows; Reload and Rebuild send it, and task
        /// results and running-task checks are matched against it.
        /// </summary>
        public string Id { get; set; }

        public GroupsAndUsersFilter Filter { get; private set; }

        /// <summary>
        /// Reads return the filtered copy once one exists, otherwise the raw report. Writes replace
        /// the raw report and, once a filter has run, filter the new report again.
        /// </summary>
        public AdObjectsReport Report
        {
            get
            {
                return FilterReports();
            }

            set
            {
                _report = value;
                if (_filterTask != null)
                {
                    OnFilterUpdated();
                }
                // IsDataLoading is notified as well because it reads Report.State.
                NotifyOfPropertyChange(() => Report);
                NotifyOfPropertyChange(() => IsDataLoading);
            }
        }

        public bool IsDataLoading
        {
            get
            {
                // True while this view's load or rebuild task runs, or while the stored report
                // reports InProgress; the periodic status poll is not counted, so a poll alone
                // never shows loading.
                return _taskManager.IsTaskRunning<GetGroupsReportTask>(x => x.Id == Id)
                       || _taskManager.IsTaskRunning<RebuildGroupsAndUsersReportTask>(x => x.Id == Id)
                       || (Report != null && Report.State == State.InProgress);
            }
        }

        public bool IsFilterVisible
        {
            get
            {
                return _isFilterVisible;
            }

            set
            {
                _isFilterVisible = value;
                NotifyOfPropertyChange(() => IsFilterVisible);
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Handle(TaskMessage message)
        {
            // Each task type is tested separately rather than as else-if, and IsDataLoading is
            // renotified for every message because both task start and task end change it.
            if (message.Task is GetGroupsReportTask)
            {
                HandleGetGroupsReportTask(message);
            }

            if (message.Task is GetGroupsAndUsersReportsTask)
            {
                HandleGetGroupsAndUsersReportsTask(message);
            }

            if (message.Task is RebuildGroupsAndUsersReportTask)
            {
                HandleRebuildGroupsAndUsersReportTask(message);
            }

            NotifyOfPropertyChange(() => IsDataLoading);
        }

        public void ShowHideFilter()
        {
            IsFilterVisible = !IsFilterVisible;

            // Hiding the filter also clears it, so hidden criteria never keep narrowing the
            // report.
            if (!IsFilterVisible)
            {
                ResetFilter();
            }
        }

        #endregion

        #region Methods

        private AdObjectsReport FilterReports()
        {
            // Without a raw report this returns null even if an old filtered copy remains.
            if (_report == null)
            {
                return null;
            }

            if (_reportFiltered != null)
            {
                return _reportFiltered;
            }

            return _report;
        }

        private void FilterReportsTask()
        {
            // Clones first because filtering replaces Items lists; doing it on _report would lose
            // items that a later, looser filter should show again.
            var report = _report.DeepClone();

            switch (report.Type)
            {
                case Type.Flat:
                    FilterFlatReport((AdObjectsFlatReport)report);
                    break;
                case Type.Categorized:
                    FilterCategorizedReport((AdObjectsCategorizedReport)report);
                    break;
                default:
                    // Any other report type throws inside the task and leaves the previous
                    // filtered copy in place.
                    throw new ArgumentOutOfRangeException();
            }

            // Swapped in only after every criterion has been applied, so the getter never returns
            // a half-filtered copy.
            _reportFiltered = report;
            NotifyOfPropertyChange(() => Report);
        }

        private void FilterCategorizedReport(AdObjectsCategorizedReport report)
        {
            // Each category is narrowed on its own; categories left with no items stay in the
            // report.
            foreach (Category<AdObjectBase> category in report.Categories)
            {
                FilterReport(category);
            }
        }

        private void FilterFlatReport(AdObjectsFlatReport report)
        {
            FilterReport(report);
        }

        private void FilterReport(IItems<AdObjectBase> report)
        {
            // Criteria apply in turn, each narrowing the result of the one before, so an item must
            // match every criterion that is set. Text criteria are case-insensitive substring
            // matches: Name "adm" keeps "Admins" and "sysadm" but drops "Users".
            if (!string.IsNullOrEmpty(Filter.Domain))
            {
                report.Items = report.Items.Where(item => item.Domain.Contains(Filter.Domain, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            if (!string.IsNullOrEmpty(Filter.Name))
            {
                report.Items = report.Items.Where(item => item.Name.Contains(Filter.Name, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            if (!string.IsNullOrEmpty(Filter.Dn))
            {
                report.Items = report.Items.Where(item => item.DistinguishedName.Contains(Filter.Dn, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            // The item's time is converted to local time before comparing, so filter bounds are
            // read as local times; both bounds are inclusive.
            if (Filter.WhenChangedTimeFrom != null)
            {
                report.Items =
                    report.Items.Where(item => item.WhenChanged.ToLocalTime() >= Filter.WhenChangedTimeFrom).
                        ToList();
            }

            if (Filter.WhenChangedTimeTo != null)
            {
                report.Items =
                    report.Items.Where(item => item.WhenChanged.ToLocalTime() <= Filter.WhenChangedTimeTo).
                        ToList();
            }

            if (Filter.BadPasswordCount != null)
            {
                // From here on, the criteria are those of users, so items that are no users don't
                // match them.
                report.Items =
                    report.Items.Where(x => (x as User)?.BadPwdCount == Filter.BadPasswordCount).
                        ToList();
            }

            // With both bounds set, a user is kept only if its last logon lies between them
            // inclusive; a From later than To leaves nothing.
            if (Filter.LastLogonTimeFrom != null)
            {
                report.Items =
                    report.Items.Where(item => (item as User)?.LastLogonTimeStamp.ToLocalTime() >= Filter.LastLogonTimeFrom).
                        ToList();
            }

            if (Filter.LastLogonTimeTo != null)
            {
                report.Items =
                    report.Items.Where(item => (item as User)?.LastLogonTimeStamp.ToLocalTime() <= Filter.LastLogonTimeTo).
                        ToList();
            }

            if (Filter.BadPasswordTimeFrom != null)
            {
                report.Items =
                    report.Items.Where(item => (item as User)?.BadPasswordTime.ToLocalTime() >= Filter.BadPasswordTimeFrom).
                        ToList();
            }

            if (Filter.BadPasswordTimeTo != null)
            {
                report.Items =
                    report.Items.Where(item => (item as User)?.BadPasswordTime.ToLocalTime() <= Filter.BadPasswordTimeTo).
                        ToList();
            }
        }

        private void ResetFilter()
        {
            // Replaces the filter object rather than clearing its fields, so the view must rebind
            // through OnFilterReset. The filtered copy goes with the old filter.
            Filter = new GroupsAndUsersFilter();
            _reportFiltered = null;
            // Notifying Report makes bindings fall back to the raw report at once.
            NotifyOfPropertyChange(() => Report);

            if (OnFilterReset != null)
            {
                OnFilterReset(this, null);
            }
        }

        private void RunGetStatusTask()
        {
            // Polls the status of all groups and users reports every five seconds;
            // HandleGetGroupsAndUsersReportsTask picks this view's report out of each result by
            // Id.
            _taskManager.RunPeriodicTask(new GetGroupsAndUsersReportsTask(_serverManager), TimeSpan.FromSeconds(5));
        }

        private void HandleRebuildGroupsAndUsersReportTask(TaskMessage message)
        {
            // A finished rebuild only starts polling; the new report is then taken from the poll
            // results, not from the rebuild task.
            if (message is TaskFinishedMessage)
            {
                RunGetStatusTask();
            }
        }

        private void HandleGetGroupsAndUsersReportsTask(TaskMessage message)
        {
            var task = (GetGroupsAndUsersReportsTask)message.Task;

            if ((message is TaskFinishedMessage) && (task.Reports != null))
            {
                // Reports for other views are ignored, and when none matches, the current report
                // stays.
                AdObjectsReport report = task.Reports.FirstOrDefault(x => x.Id == Id);

                if (report != null)
                {
                    Report = report;
                }
            }
            NotifyOfPropertyChange(() => Report);
        }

        private void HandleGetGroupsReportTask(TaskMessage message)
        {
            var task = (GetGroupsReportTask)message.Task;

            // Only a finished load that carries a report with this view's Id replaces the current
            // one.
            if (message is TaskFinishedMessage && task.Report != null && task.Report.Id == Id)
            {
                Report = task.Report;

                // An error report is still stored before its message is shown.
                if (Report.State == State.Error)
                {
                    _uiManager.ShowError(Report.ErrorMessage);
                }
            }

            NotifyOfPropertyChange(() => Report);
        }

        #endregion

        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");

            base.OnViewAttached(view, context);

            // Reloads every time a view is attached, not only the first time.
            Reload();
        }

        public void OnFilterUpdated()
        {
            // Only one filter run at a time. A change made while a run is in progress runs again
            // after it, with the values then set.
            if (_filterTask == null || _filterTask.IsCompleted)
            {
                // Task.Factory.StartNew runs the filter on a thread-pool thread, so the getter
                // returns the previous copy until the run finishes.
                _filterTask = Task.Factory.StartNew(FilterReportsTask);
            }
            else
            {
                // ContinueWith runs even when the previous run threw, so one failed run does not
                // stall the queue.
                _filterTask = _filterTask.ContinueWith(x => FilterReportsTask());
            }
        }

        public void Reload()
        {
            // The result arrives later through Handle in HandleGetGroupsReportTask.
            _taskManager.RunTask(new GetGroupsReportTask(Id, _serverManager));
        }

        public void Rebuild()
        {
            _taskManager.RunTask(new RebuildGroupsAndUsersReportTask(Id, _serverManager));
        }

        public void Export(string fileName)
        {
            // Exports what the view shows: the filtered copy if one exists, otherwise the raw
            // report, wrapped as a one-item list.
            var items = new List<AdObjectsReport> { FilterReports() };

            _taskManager.RunTask(new ExportGroupsAndUsersTask(items, _exportManager, fileName));
        }
    }
}
