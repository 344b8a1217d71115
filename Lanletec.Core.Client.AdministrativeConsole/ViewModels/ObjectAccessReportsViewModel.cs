/*
 * Lists object access events page by page. Filter holds the active query. Reload clears Reports
 * and starts a count task and a page task with it, and Handle routes their finished results into
 * TotalCount and Reports. LoadNextPage asks for further pages using a copy of Filter offset by the
 * rows already loaded, and Export works on a copy too. The advanced criteria, non-business hours
 * and member groups, are edited through separate properties and only copied into Filter by
 * ApplyAdvanced. Hiding the filter panel resets everything except those advanced parts.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Caliburn.Micro;
    using Tasks;
    using Core.Common;
    using Core.Interchange.Events;
    using Core.Internal.EventAggregator;
    using Core.Internal.Managers;
    using Core.Internal.Messages;
    using Core.Internal.UiManager;
    using Core.Internal.Tasks;
    using NLog;

    public class ObjectAccessReportsViewModel : Screen,
        IHandler<TaskMessage>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IExportManager _exportManager;
        private readonly IUiManager _uiManager;
        private readonly IServerManager _serverManager;
        private readonly ISettingsManager _settingsManager;
        private readonly ITaskManager _taskManager;

        private bool _isFilterVisible;
        private long _totalCount;

        /// <summary>
        /// Editing copies for the advanced panel. They change nothing in Filter until ApplyAdvanced
        /// runs.
        /// </summary>
        private bool _isAdvancedVisible;
        private System.Collections.Generic.IEnumerable<string> _includeMembers;
        private bool _showNonBusinessHours;
        private bool _useIncludeMembers;

        public ObjectAccessReportsViewModel(ITaskManager taskManager, IServerManager serverManager,
            ISettingsManager settingsManager, IExportManager exportManager, IUiManager uiManager)
        {
            Logger.Debug("Created ObjectAccessReportsViewModel");
            _taskManager = taskManager;
            _serverManager = serverManager;
            _settingsManager = settingsManager;
            _exportManager = exportManager;
            _uiManager = uiManager;
            Reports = new BindableCollection<ObjectAccessEvent>();
            // Must follow the _settingsManager assignment, because the new filter's Take reads
            // PageSize from it. No OnFilterReset handler can be attached yet at this point.
            ResetCommonFilter();
        }

        public event EventHandler OnFilterReset; 

        public BindableCollection<ObjectAccessEvent> Reports { get; set; }

        /// <summary>
        /// Set from the count task, so it is the server-side total for Filter rather than the
        /// number of rows in Reports.
        /// </summary>
        public long TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                NotifyOfPropertyChange(() => TotalCount);
            }
        }

        public AccessEventsFilter Filter { get; private set; }

        public bool IsDataLoading
        {
            get
            {
                // True while any of the three tasks is running. Handle re-raises it after every
                // task message.
                return _taskManager.IsTaskRunning<GetObjectAccessEventsTask>() ||
                       _taskManager.IsTaskRunning<GetObjectAccessEventsCountTask>() ||
                       _taskManager.IsTaskRunning<ExportObjectAccessEventsTask>();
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

        public bool IsAdvancedVisible
        {
            get { return _isAdvancedVisible; }
            set
            {
                _isAdvancedVisible = value;
                NotifyOfPropertyChange(() => IsAdvancedVisible);
            }
        }

        public bool UseIncludeMembers
        {
            get { return _useIncludeMembers; }
            set
            {
                _useIncludeMembers = value;
                NotifyOfPropertyChange(() => UseIncludeMembers);
                NotifyOfPropertyChange(() => ActiveAdvancedFiltersCount);
                NotifyOfPropertyChange(() => AdvancedFiltersText);
            }
        }

        public bool ShowNonBusinessHours
        {
            get { return _showNonBusinessHours; }
            set
            {
                _showNonBusinessHours = value;
                NotifyOfPropertyChange(() => ShowNonBusinessHours);
                NotifyOfPropertyChange(() => ActiveAdvancedFiltersCount);
                NotifyOfPropertyChange(() => AdvancedFiltersText);
            }
        }

        public System.Collections.Generic.IEnumerable<string> IncludeMembers
        {
            get { return _includeMembers; }
            set
            {
                _includeMembers = value;
                NotifyOfPropertyChange(() => IncludeMembers);
                NotifyOfPropertyChange(() => ActiveAdvancedFiltersCount);
                NotifyOfPropertyChange(() => AdvancedFiltersText);
            }
        }

        public string AdvancedFiltersText
        {
            get
            {
                // Example: a count of 1 gives "+1 advanced filter", 2 gives "+2 advanced filters",
                // and 0 gives an empty string.
                if (ActiveAdvancedFiltersCount > 0)
                    return "+" + ActiveAdvancedFiltersCount + (ActiveAdvancedFiltersCount > 1 ? " advanced filters" : " advanced filter");
                return "";
            }
        }

        public int ActiveAdvancedFiltersCount
        {
            get
            {
                // Counts the checkboxes only, so UseIncludeMembers adds one even while
                // IncludeMembers is empty or null.
                int count = 0;
                if (ShowNonBusinessHours)
                    count++;
                if (UseIncludeMembers)
                    count++;

                return count;
            }
        }

        public void Handle(TaskMessage message)
        {
            if (message.Task is GetObjectAccessEventsTask)
                HandleGetObjectAccessReportsTask(message);
            else if (message.Task is GetObjectAccessEventsCountTask)
                HandleGetObjectAccessReportsCountTask(message);
            else if (message.Task is ExportObjectAccessEventsTask)
                HandleExportObjectAccessReportsTask(message);

            // Raised for any task message, including ones for tasks this view does not handle.
            NotifyOfPropertyChange(() => IsDataLoading);
        }

        private void ResetCommonFilter()
        {
            // Replaces Filter with a new instance where only Take is set, so every other criterion
            // and Skip return to their defaults.
            Filter = new AccessEventsFilter
                         {
                             Take = PageSize
                         };

            if (OnFilterReset != null)
                OnFilterReset(this, null);
        }

        private void RstoreAdvancedFilter(AccessEventsFilter oldFilter)
        {

            Filter.IncludeMembers = oldFilter.IncludeMembers;
            Filter.NonBusinessHours = oldFilter.NonBusinessHours;
        }

        public void Advanced()
        {
            // NonBusinessHours is compared with true, so a null value shows as unchecked.
            // IncludeMembers and its Groups must be non-null here. The group list is copied, so
            // editing in the panel leaves Filter untouched.
            ShowNonBusinessHours = Filter.NonBusinessHours == true;
            if (Filter.IncludeMembers.Groups.Any())
            {
                IncludeMembers = new System.Collections.Generic.List<string>(Filter.IncludeMembers.Groups);
                UseIncludeMembers = true;
            }
            else
            {
                UseIncludeMembers = false;
                IncludeMembers = null;
            }
            // Toggles the panel. When called from ApplyAdvanced on an open panel, this closes it.
            IsAdvancedVisible = !IsAdvancedVisible;
            NotifyOfPropertyChange(() => AdvancedFiltersText);
        }

        public void ApplyAdvanced()
        {
            Filter.NonBusinessHours = ShowNonBusinessHours;
            // Groups are applied only if the box is checked and at least one member is listed.
            // Otherwise the member filter is replaced with an empty one, and the following
            // Advanced call then unchecks UseIncludeMembers.
            if (UseIncludeMembers && IncludeMembers != null && IncludeMembers.Any())
                Filter.IncludeMembers.Groups = new System.Collections.Generic.List<string>(IncludeMembers);
            else
                Filter.IncludeMembers = new IncludeMembersFilter();

            Advanced();
            Reload();
        }

        public int PageSize
        {
            get { return _settingsManager.EventsPageSize; }
        }

        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");
            base.OnViewAttached(view, context);

            // Each time a view attaches, the list is reloaded from Filter after the base handling.
            Reload();
        }

        public void ShowHideFilter()
        {
            IsFilterVisible = !IsFilterVisible;

            if (!IsFilterVisible)
            {
                // The snapshot must be taken before ResetCommonFilter replaces Filter. Only its
                // advanced parts are put back, so hiding the panel drops the common criteria and
                // reloads.
                var oldFilter = new AccessEventsFilter();
                Utils.Update(Filter, oldFilter);

                ResetCommonFilter();
                RstoreAdvancedFilter(oldFilter);
                Reload();
            }
        }

        public void Reload()
        {
            Logger.Debug("Reload");
            // Clearing first means the page from the task below becomes the start of the list.
            // Both tasks share the same Filter instance, whose Skip is never moved by paging.
            Reports.Clear();

            _taskManager.RunTask(new GetObjectAccessEventsCountTask(_serverManager, Filter));
            _taskManager.RunTask(new GetObjectAccessEventsTask(_serverManager, Filter));
        }

        public void Export(string path)
        {
            Logger.Debug("Export");
            AccessEventsFilter exportFilter = new AccessEventsFilter();
            Utils.Update(Filter, exportFilter);

            // Working on a copy keeps Filter's own Skip and Take intact for later reloads.
            exportFilter.Skip = 0;
            exportFilter.Take = PageSize;

            _taskManager.RunTask(new ExportObjectAccessEventsTask(_serverManager, exportFilter, _exportManager, path));
        }

        private void HandleGetObjectAccessReportsTask(TaskMessage message)
        {
            var task = (GetObjectAccessEventsTask)message.Task;
            // A page overtaken by a newer request, a reload or another page, is dropped.
            if (message is TaskFinishedMessage && !task.IsCanceled && task.Reports != null)
                Reports.AddRange(task.Reports);
        }

        private void HandleGetObjectAccessReportsCountTask(TaskMessage message)
        {
            var task = (GetObjectAccessEventsCountTask)message.Task;
            // Canceled count tasks leave TotalCount unchanged.
            if (message is TaskFinishedMessage && !task.IsCanceled)
                TotalCount = task.Count;
        }

        private void HandleExportObjectAccessReportsTask(TaskMessage message)
        {
            var task = (ExportObjectAccessEventsTask)message.Task;
            // The prompt appears only after a successful export. Accepting it passes the exported
            // file's path to Process.Start.
            if (message is TaskFinishedMessage && task.Successful)
                _uiManager.ShowPrompt("Export completed successfully. Do you want to open this file?", () => System.Diagnostics.Process.Start(task.Path));
        }

        public void LoadNextPage()
        {
            // Loads more only when the list is non-empty and its length is an exact multiple of
            // PageSize, which means the last page came back full. Example with PageSize 50: 100
            // rows ask for Skip 100, Take 50, while 120 rows or 0 rows ask for nothing.
            if (Reports.Any() && Reports.Count() % PageSize == 0)
            {
                AccessEventsFilter filter = new AccessEventsFilter();
                Utils.Update(Filter, filter);

                filter.Skip = Reports.Count();
                filter.Take = PageSize;

                _taskManager.RunTask(new GetObjectAccessEventsTask(_serverManager, filter));
            }
        }
    }
}
