/*
 * Shows logon events page by page and lets the user filter and export them. A shared
 * LogonEventsFilter drives background tasks that fetch a total count, pages of events and exports.
 * Handle receives each task's messages and fills Reports, sets TotalCount or offers to open the
 * exported file. Reload empties the list and asks for the count and the first page, and
 * LoadNextPage asks for later pages with a filter copy shifted by the number already loaded.
 * Advanced options are edited in separate properties: Advanced loads them from Filter, and
 * ApplyAdvanced writes them back and reloads.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Caliburn.Micro;

    using NLog;

    using Lanletec.Core.Client.AdministrativeConsole.Tasks;
    using Lanletec.Core.Internal.EventAggregator;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Internal.Messages;
    using Lanletec.Core.Internal.UiManager;
    using Lanletec.Core.Interchange.Events;
    using ITaskManager = Lanletec.Core.Internal.Managers.ITaskManager;
    using Lanletec.Core.Common;

    public class LogonReportsViewModel : Screen, IHandler<TaskMessage>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IExportManager _exportManager;

        private readonly IUiManager _uiManager;

        private readonly IServerManager _serverManager;

        private readonly ISettingsManager _settingsManager;

        private readonly ITaskManager _taskManager;

        private bool _isFilterVisible;

        private long _totalCount;

        private bool _isAdvancedVisible;

        /// <summary>
        /// This field and the three bool fields below buffer the advanced panel apart from Filter,
        /// so edits take effect only when ApplyAdvanced copies them in.
        /// </summary>
        private IEnumerable<string> _includeMembers;

        private bool _showLastLogons;

        private bool _showNonBusinessHours;

        private bool _useIncludeMembers;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LogonReportsViewModel"/> class.
        /// </summary>
        public LogonReportsViewModel(
            ITaskManager taskManager,
            IServerManager serverManager,
            ISettingsManager settingsManager,
            IExportManager exportManager,
            IUiManager uiManager)
        {
            Logger.Debug("Created LogonReportsViewModel");

            _taskManager = taskManager;
            _serverManager = serverManager;
            _settingsManager = settingsManager;
            _exportManager = exportManager;
            _uiManager = uiManager;

            Reports = new BindableCollection<DcLogonEvent>();
            // No handler can subscribe before the constructor finishes, so OnFilterReset is not
            // raised from this first reset.
            ResetCommonFilter();
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with null event arguments after ResetCommonFilter has swapped Filter for a fresh
        /// instance.
        /// </summary>
        public event EventHandler OnFilterReset;

        #endregion

        #region Public Properties

        /// <summary>
        /// Reload empties this list and each finished page task appends to it, so its count is the
        /// Skip that LoadNextPage uses next.
        /// </summary>
        public BindableCollection<DcLogonEvent> Reports { get; set; }

        public long TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                this.NotifyOfPropertyChange(() => this.TotalCount);
            }
        }

        /// <summary>
        /// ResetCommonFilter replaces this object rather than clearing it. Reload passes this
        /// instance to its tasks, while Export and LoadNextPage pass copies with their own Skip and
        /// Take.
        /// </summary>
        public LogonEventsFilter Filter { get; private set; }

        /// <summary>
        /// Computed from the task manager, not stored, so bindings see a change only when Handle
        /// raises this notification after a task message.
        /// </summary>
        public bool IsDataLoading
        {
            get
            {
                return _taskManager.IsTaskRunning<GetDcLogonEventsTask>()
                       || _taskManager.IsTaskRunning<GetDcLogonEventsCountTask>()
                       || _taskManager.IsTaskRunning<ExportDcLogonEventsTask>();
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
                this.NotifyOfPropertyChange(() => this.IsFilterVisible);
            }
        }

        public bool IsAdvancedVisible
        {
            get
            {
                return _isAdvancedVisible;
            }
            set
            {
                _isAdvancedVisible = value;
                this.NotifyOfPropertyChange(() => this.IsAdvancedVisible);
            }
        }

        public bool UseIncludeMembers
        {
            get
            {
                return _useIncludeMembers;
            }
            set
            {
                _useIncludeMembers = value;
                this.NotifyOfPropertyChange(() => this.UseIncludeMembers);
                // ActiveAdvancedFiltersCount and AdvancedFiltersText are derived from these
                // buffers, so every advanced setter notifies them as well.
                this.NotifyOfPropertyChange(() => this.ActiveAdvancedFiltersCount);
                this.NotifyOfPropertyChange(() => this.AdvancedFiltersText);
            }
        }

        public bool ShowNonBusinessHours
        {
            get
            {
                return _showNonBusinessHours;
            }
            set
            {
                _showNonBusinessHours = value;
                this.NotifyOfPropertyChange(() => this.ShowNonBusinessHours);
                this.NotifyOfPropertyChange(() => this.ActiveAdvancedFiltersCount);
                this.NotifyOfPropertyChange(() => this.AdvancedFiltersText);
            }
        }

        public bool ShowLastLogons
        {
            get
            {
                return _showLastLogons;
            }
            set
            {
                _showLastLogons = value;
                this.NotifyOfPropertyChange(() => this.ShowLastLogons);
                this.NotifyOfPropertyChange(() => this.ActiveAdvancedFiltersCount);
                this.NotifyOfPropertyChange(() => this.AdvancedFiltersText);
            }
        }

        public IEnumerable<string> IncludeMembers
        {
            get
            {
                return _includeMembers;
            }
            set
            {
                _includeMembers = value;
                this.NotifyOfPropertyChange(() => this.IncludeMembers);
                this.NotifyOfPropertyChange(() => this.ActiveAdvancedFiltersCount);
                this.NotifyOfPropertyChange(() => this.AdvancedFiltersText);
            }
        }

        public string AdvancedFiltersText
        {
            get
            {
                // With ShowLastLogons and UseIncludeMembers on, the count is 2 and the text is '+2
                // advanced filters'. One option gives '+1 advanced filter', and none gives an
                // empty string.
                if (ActiveAdvancedFiltersCount > 0)
                {
                    return "+" + ActiveAdvancedFiltersCount
                           + (ActiveAdvancedFiltersCount > 1 ? " advanced filters" : " advanced filter");
                }
                return "";
            }
        }

        /// <summary>
        /// Counts the panel buffers, not Filter. UseIncludeMembers counts even while IncludeMembers
        /// is null or empty.
        /// </summary>
        public int ActiveAdvancedFiltersCount
        {
            get
            {
                var i = 0;
                if (ShowLastLogons)
                {
                    i++;
                }
                if (ShowNonBusinessHours)
                {
                    i++;
                }
                if (UseIncludeMembers)
                {
                    i++;
                }
                return i;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Dispatches by task type. IsDataLoading is notified for every message, including
        /// unmatched ones, so each start or finish refreshes the busy state.
        /// </summary>
        public void Handle(TaskMessage message)
        {
            if (message.Task is GetDcLogonEventsTask)
            {
                HandleGetDcLogonReportsTask(message);
            }
            else if (message.Task is GetDcLogonEventsCountTask)
            {
                HandleGetDcLogonReportsCountTask(message);
            }
            else if (message.Task is ExportDcLogonEventsTask)
            {
                HandleExportDcLogonReportsTask(message);
            }
            this.NotifyOfPropertyChange(() => this.IsDataLoading);
        }

        /// <summary>
        /// The fresh filter has only Take set to the current page size, which drops every common
        /// and advanced criterion. A caller that wants to keep the advanced ones must put them back
        /// afterwards, as ShowHideFilter does.
        /// </summary>
        void ResetCommonFilter()
        {
            Filter = new LogonEventsFilter { Take = this.PageSize };

            if (OnFilterReset != null)
            {
                OnFilterReset(this, null);
            }
        }

        /// <summary>
        /// Read from settings on each access, so a changed setting applies at the next reset,
        /// export or page request.
        /// </summary>
        public int PageSize
        {
            get
            {
                return _settingsManager.EventsPageSize;
            }
        }

        #endregion

        #region Methods

        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");
            base.OnViewAttached(view, context);
            // Each time a view is attached, the data is loaded again with the current Filter.
            Reload();
        }

        /// <summary>
        /// Closing the panel throws away the common criteria and reloads, while opening it only
        /// changes visibility.
        /// </summary>
        public void ShowHideFilter()
        {
            this.IsFilterVisible = !IsFilterVisible;

            if (!IsFilterVisible)
            {
                // Utils.Update fills oldFilter from the current Filter before the reset, and only
                // its three advanced fields go back into the new Filter.
                var oldFilter = new LogonEventsFilter();
                Utils.Update(this.Filter, oldFilter);

                ResetCommonFilter();
                RstoreAdvancedFilter(oldFilter);
                this.Reload();
            }
        }

        /// <summary>
        /// Only the advanced fields are carried over; paging and the common criteria stay as
        /// ResetCommonFilter left them.
        /// </summary>
        private void RstoreAdvancedFilter(LogonEventsFilter oldFilter)
        {
            Filter.IncludeMembers = oldFilter.IncludeMembers;
            Filter.NonBusinessHours = oldFilter.NonBusinessHours;
            Filter.OnlyLastLogons = oldFilter.OnlyLastLogons;
        }

        public void Reload()
        {
            Logger.Debug("Reload");

            Reports.Clear();
            // The count and the first page run as separate tasks. HandleGetDcLogonReportsCountTask
            // sets TotalCount, and HandleGetDcLogonReportsTask appends the page to the list
            // emptied just above.
            _taskManager.RunTask(new GetDcLogonEventsCountTask(_serverManager, this.Filter));
            _taskManager.RunTask(new GetDcLogonEventsTask(_serverManager, this.Filter));
        }

        public void Export(string path)
        {
            Logger.Debug("Export");
            // The export works on a copy, so its Skip and Take leave the on-screen filter
            // untouched. The copy starts at the first record, with Take equal to the page size.
            var filter = new LogonEventsFilter();
            Utils.Update(this.Filter, filter);
            filter.Skip = 0;
            filter.Take = PageSize;

            _taskManager.RunTask(new ExportDcLogonEventsTask(_serverManager, filter, _exportManager, path));
        }

        /// <summary>
        /// A null flag in Filter loads as false, and the groups are copied into a new list so panel
        /// edits do not reach Filter's list. Filter.IncludeMembers must be non-null here, because
        /// its Groups are read.
        /// </summary>
        public void Advanced()
        {
            ShowLastLogons = Filter.OnlyLastLogons ?? false;
            ShowNonBusinessHours = Filter.NonBusinessHours ?? false;

            if (Filter.IncludeMembers.Groups.Any())
            {
                IncludeMembers = new List<string>(Filter.IncludeMembers.Groups);
                UseIncludeMembers = true;
            }
            else
            {
                UseIncludeMembers = false;
                IncludeMembers = null;
            }

            // ApplyAdvanced also calls this method, and there this toggle closes the open panel.
            IsAdvancedVisible = !IsAdvancedVisible;
            this.NotifyOfPropertyChange(() => this.AdvancedFiltersText);
        }

        /// <summary>
        /// Writes the buffers into Filter, calls Advanced to reload them and close the panel, then
        /// reloads from the first page.
        /// </summary>
        public void ApplyAdvanced()
        {
            Filter.OnlyLastLogons = ShowLastLogons;
            Filter.NonBusinessHours = ShowNonBusinessHours;
            // Groups apply only when the option is on and the list has entries. Otherwise a new
            // IncludeMembersFilter replaces the old one, so no stale groups remain.
            if (UseIncludeMembers && IncludeMembers != null && IncludeMembers.Any())
            {
                Filter.IncludeMembers.Groups = new List<string>(IncludeMembers);
            }
            else
            {
                Filter.IncludeMembers = new IncludeMembersFilter();
            }
            Advanced();
            Reload();
        }

        private void HandleGetDcLogonReportsTask(TaskMessage message)
        {
            var task = (GetDcLogonEventsTask)message.Task;

            // A page overtaken by a newer request, a reload or another page, is dropped.
            if (message is TaskFinishedMessage && !task.IsCanceled && task.Reports != null)
            {
                this.Reports.AddRange(task.Reports);
            }
        }

        private void HandleGetDcLogonReportsCountTask(TaskMessage message)
        {
            var task = (GetDcLogonEventsCountTask)message.Task;

            // A canceled count task leaves the previous TotalCount in place.
            if (message is TaskFinishedMessage && !task.IsCanceled)
            {
                this.TotalCount = task.Count;
            }
        }

        private void HandleExportDcLogonReportsTask(TaskMessage message)
        {
            var task = (ExportDcLogonEventsTask)message.Task;

            // Only a finished, successful export prompts. If the user accepts, the exported path
            // is passed to Process.Start.
            if (message is TaskFinishedMessage && task.IsSuccessful)
            {
                _uiManager.ShowPrompt(
                    "Export completed successfully. Do you want to open this file?",
                    () => System.Diagnostics.Process.Start(task.Path));
            }
        }

        public void LoadNextPage()
        {
            // A new page is requested only when the list holds a whole number of pages. With
            // PageSize 50, 100 loaded events request Skip 100 and Take 50, while 120 loaded means
            // the last page came back short and nothing is requested. An exact multiple still
            // triggers one more request, and PageSize must be non-zero for the modulo.
            if (Reports.Any() && (Reports.Count() % PageSize == 0))
            {
                var filter = new LogonEventsFilter();
                Utils.Update(this.Filter, filter);
                filter.Skip = this.Reports.Count();
                filter.Take = this.PageSize;
                _taskManager.RunTask(new GetDcLogonEventsTask(_serverManager, filter));
            }
        }

        #endregion
    }
}
