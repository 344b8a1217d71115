/*
 * Shows the server's list of configured file system objects page by page, lets the user remove
 * entries, and switches the server's TrackOnlyConfiguredFileSystemPaths setting. Every server call
 * starts as a task through the task manager. Results come back later as TaskMessage instances to
 * Handle, which sends each task type to its own handler. Reload clears the list and requests the
 * total count, the first page and the tracking setting; LoadNextPage appends further pages built
 * from the shared Filter. The tracking flag changes only when a configuration task finishes, not
 * when its property is set.
 */
using System;
using System.Linq;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Internal.Messages;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    #region Using Directives

    using System.Diagnostics;

    using NLog;

    using Caliburn.Micro;

    using Lanletec.Core.Interchange.Reports;
    using Lanletec.Core.Internal.EventAggregator;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Internal.Messages;
    using Lanletec.Core.Internal.UiManager;

    #endregion

    /// <summary>
    /// File System Configuration View Model
    /// </summary>
    public class FileSystemConfigurationViewModel : Screen,
        IHandler<TaskMessage>
    {
        #region Fields

        private readonly IUiManager _uiManager;

        private readonly IServerManager _serverManager;

        private readonly ISettingsManager _settingsManager;

        private readonly ITaskManager _taskManager;

        #endregion

        #region Private Fields

        private bool _isFilterVisible;

        private long _totalCount;

        private FsObject _selectedItem;

        #endregion

        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemConfigurationViewModel"/> class.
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
        public FileSystemConfigurationViewModel(
            ITaskManager taskManager, 
            IServerManager serverManager,
            ISettingsManager settingsManager,
            IUiManager uiManager)
        {
            Logger.Debug("Created FileSystemConfigurationViewModel");
            _taskManager = taskManager;
            _serverManager = serverManager;
            _settingsManager = settingsManager;
            _uiManager = uiManager;
            // Created before ResetFilter and before any view attaches, so Reload and the task
            // handlers find a collection to clear and fill.
            Objects = new BindableCollection<FsObject>();

            // Builds the first Filter with Take set to one page; no handler can be attached to
            // OnFilterReset yet, so the event is not raised here.
            ResetFilter();
        }

        #endregion

        #region Public Properties
        
        #region TotalCount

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

        #endregion

        #region OnFilterReset

        public event EventHandler OnFilterReset;

        #endregion

        #region Objects

        /// <summary>
        /// Gets or sets the objects.
        /// </summary>
        /// <value>
        /// The objects.
        /// </value>
        public BindableCollection<FsObject> Objects { get; set; }
        #endregion
    
        #region Filter

        /// <summary>
        /// Gets the filter.
        /// </summary>
        public FsObjectConfigurationFilter Filter { get; private set; }
        #endregion
    
        #region IsDataLoading

        /// <summary>
        /// Gets a value indicating whether this instance is data loading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is data loading; otherwise, <c>false</c>.
        /// </value>
        public bool IsDataLoading
        {
            get
            {
                // True while any of these five load or change tasks is running; Handle raises the
                // change notification for this property after every task message, so the busy
                // state follows each task's start and finish.
                return _taskManager.IsTaskRunning<GetFsObjectsConfigurationTask>() ||
                       _taskManager.IsTaskRunning<AddFsObjectsConfigurationTask>() ||
                       _taskManager.IsTaskRunning<SetConfigurationTask>() ||
                       _taskManager.IsTaskRunning<GetConfigurationTask>() 
                       || _taskManager.IsTaskRunning<GetFsObjectsConfigurationCountTask>();
            }
        }

        #endregion

        /// <summary>
        /// Holds the tracking value last confirmed by a finished GetConfigurationTask or
        /// SetConfigurationTask; only those two handlers write it.
        /// </summary>
        private bool _trackConfigured;
        public bool TrackConfigured
        {
            get
            {
                return _trackConfigured;
            }
            set
            {
                // The setter never stores the value. It only sends a value that differs from the
                // field to the server, and HandleSetConfigurationTask updates the field and
                // notifies once the task finishes, so until then the getter returns the old value.
                if (_trackConfigured != value)
                {
                    _taskManager.RunTask(new SetConfigurationTask(_serverManager, "TrackOnlyConfiguredFileSystemPaths", value.ToString()));
                }
            }
        }

        #region SelectedItem

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public FsObject SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {

                // Only IsItemSelected is notified here; SelectedItem itself raises no change
                // notification.
                _selectedItem = value;
                NotifyOfPropertyChange(() => IsItemSelected);
            }
        }
        #endregion

        #region IsFilterVisible

        /// <summary>
        /// Gets or sets a value indicating whether this instance is filter visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is filter visible; otherwise, <c>false</c>.
        /// </value>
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

        #region IsItemSelected

        /// <summary>
        /// Gets a value indicating whether this instance is item selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is item selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsItemSelected
        {
            get
            {
                return SelectedItem != null;
            }
        }
        #endregion
    
        #endregion

        #region Public Methods
        
        public void Handle(TaskMessage message)
        {
            // Dispatch is by the task's runtime type, and each handler checks for a finish message
            // itself, so start messages only reach the IsDataLoading notification at the end.
            if (message.Task is GetFsObjectsConfigurationTask)
            {
                HandleGetFsObjectsConfigurationTask(message);
            }
            else if (message.Task is GetFsObjectsConfigurationCountTask)
            {
                HandleGetFsObjectsConfigurationCountTask(message);
            }

            if (message.Task is AddFsObjectsConfigurationTask)
            {
                HandleAddFsObjectsConfigurationTask(message);
            }

            if (message.Task is RemoveFsObjectsConfigurationTask)
            {
                HandleRemoveFsObjectsConfigurationTask(message);
            }

            if (message.Task is SetConfigurationTask)
            {
                HandleSetConfigurationTask(message);
            }

            if (message.Task is GetConfigurationTask)
            {
                HandleGetConfigurationTask(message);
            }

            NotifyOfPropertyChange(() => IsDataLoading);
        }

        private void HandleGetConfigurationTask(TaskMessage message)
        {
            var task = (GetConfigurationTask)message.Task;
            // Only a finished task is applied; a failed read keeps the old field value, but the
            // notification is still raised so the view re-reads it.
            if (message is TaskFinishedMessage)
            {
                
                if (task.IsSuccessful)
                {
                    _trackConfigured = Convert.ToBoolean(task.Value);
                }

                NotifyOfPropertyChange(() => TrackConfigured);
            }
        }

        private void HandleSetConfigurationTask(TaskMessage message)
        {
            var task = (SetConfigurationTask)message.Task;
            if (message is TaskFinishedMessage)
            {
                if (task.IsSuccessful)
                {
                    // Success stores the parsed Value and failure stores its negation; if Value
                    // holds the requested setting, the negation restores the value held before the
                    // request, because the setter only sends values that differ from the field.
                    // Example: a request for true fails, so the field becomes false.
                    _trackConfigured = Convert.ToBoolean(task.Value);
                }
                else
                {
                    _trackConfigured = !Convert.ToBoolean(task.Value);
                }

                NotifyOfPropertyChange(() => TrackConfigured);
            }
        }

        private void HandleRemoveFsObjectsConfigurationTask(TaskMessage message)
        {
            // Reloads on any finish, successful or not, so the list shows the server's state after
            // the removal attempt.
            if (message is TaskFinishedMessage)
            {
                Reload();
            }
        }

        private void HandleAddFsObjectsConfigurationTask(TaskMessage message)
        {
            var task = (AddFsObjectsConfigurationTask)message.Task;
            // A non-empty Error skips the reload, leaving the current rows and paging as they are.
            if (message is TaskFinishedMessage && string.IsNullOrEmpty(task.Error))
            {
                Reload();
            }
        }

        private void ResetFilter()
        {
            // A new filter object replaces the old one and discards any user criteria; only Take
            // is set, to one page, and Skip is left at its default.
            Filter = new FsObjectConfigurationFilter
                {
                    Take = PageSize
                };
            // Lets listeners clear their own filter state; the null check skips the call when
            // nobody has subscribed.
            if (OnFilterReset != null)
            {
                OnFilterReset(this, null);
            }
        }

        public void Remove()
        {
            Utils.CheckPermissions();
            if (IsItemSelected)
            {
                // The removal task starts only from the prompt's confirm callback, and that
                // callback reads SelectedItem at the moment it runs.
                _uiManager.ShowPrompt(string.Format("Do you want to remove '{0}' from list?", SelectedItem.Path), 
                    () =>
                    {
                        _taskManager.RunTask(new RemoveFsObjectsConfigurationTask(_serverManager, SelectedItem));
                    });
            }
        }

        #region PageSize

        public int PageSize
        {
            get
            {
                // Read from settings on each access, so a changed page size applies to the next
                // reset and the next paging check.
                return _settingsManager.EventsPageSize;
            }
        }

        #endregion

        /// <summary>
        /// Called when view was attached.
        /// </summary>
        /// <param name="view">The view.</param><param name="context">The view context.</param>
        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");

            base.OnViewAttached(view, context);

            // Each attach starts a fresh load of the count, the first page and the tracking
            // setting.
            Reload();
        }
        
        #region ShowHideFilter

        /// <summary>
        /// Shows or hides filter.
        /// </summary>
        public void ShowHideFilter()
        {
            IsFilterVisible = !IsFilterVisible;
            // Hiding the filter also drops its criteria and reloads, so a hidden filter does not
            // keep narrowing the list.
            if (!IsFilterVisible)
            {
                Reset();
            }
        }
        #endregion

        #region Reset

        /// <summary>
        /// Resets filter.
        /// </summary>
        public void Reset()
        {
            Logger.Debug("Reset");
            ResetFilter();
            Reload();
        }
        #endregion

        #region Reload

        /// <summary>
        /// Reloads data.
        /// </summary>
        public void Reload()
        {
            Logger.Debug("Reload");
            // Cleared first because the page handler only appends; without this, the new first
            // page would be added after the old rows.
            Objects.Clear();

            // The three tasks start one after another without waiting. Each result is applied by
            // its own handler when its finish message arrives, so the count and the rows may
            // arrive in either order.
            _taskManager.RunTask(new GetFsObjectsConfigurationCountTask(_serverManager, Filter));

            _taskManager.RunTask(new GetFsObjectsConfigurationTask(_serverManager, Filter));

            _taskManager.RunTask(new GetConfigurationTask(_serverManager, "TrackOnlyConfiguredFileSystemPaths"));
        }
        #endregion
    
        #endregion
        
        #region Private Methods

        private void HandleGetFsObjectsConfigurationTask(TaskMessage message)
        {
            var task = (GetFsObjectsConfigurationTask)message.Task;
            // Results are appended, so this handler serves both the first page from Reload and
            // later pages from LoadNextPage; a null result adds nothing.
            if (message is TaskFinishedMessage && task.Objects != null)
            {
                Objects.AddRange(task.Objects);
            }
        }

        private void HandleGetFsObjectsConfigurationCountTask(TaskMessage message)
        {
            var task = (GetFsObjectsConfigurationCountTask)message.Task;
            // A canceled count task leaves TotalCount at its last value.
            if (message is TaskFinishedMessage && !task.IsCanceled)
            {
                TotalCount = task.Count;
            }
        }
        
        #region LoadNextPage

        public void LoadNextPage()
        {
            // A full last page is taken as the sign that more rows may exist. Example: with
            // PageSize 50 and 100 rows loaded, a request for Skip 100, Take 50 is sent; with 120
            // rows the last page was short, so nothing is requested. An empty list requests
            // nothing and leaves the first page to Reload.
            if (Objects.Any() && Objects.Count() % PageSize == 0)
            {
                // Paging values are set on a separate filter built from the current Filter, so
                // Filter itself keeps the first-page Take that Reload uses.
                var filter = new FsObjectConfigurationFilter();
                Common.Utils.Update(Filter, filter);
                filter.Skip = Objects.Count();
                filter.Take = PageSize;
                _taskManager.RunTask(new GetFsObjectsConfigurationTask(_serverManager, filter));
            }
        }

        #endregion
    
        #endregion
    }
}
