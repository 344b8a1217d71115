/*
 * Lists event sources of one kind, either computers or file system as chosen by Type, read from
 * local sources storage. It reacts to task messages to keep that list current. Finished add,
 * update and remove tasks start GetSourcesTask, and its finish reads storage into Sources again.
 * Finished sync tasks show an error only when it differs from the one last shown. A finished,
 * error-free file-system configuration for a host not yet listed prompts to add that host as a
 * computer source.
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
    using Lanletec.Core.Internal.Storages;
    using Lanletec.Core.Internal.UiManager;
    using Lanletec.Core.Interchange.Configuration;
    using Lanletec.Core.Interchange.EventSources;

    public class SourcesViewModel : Screen, IHandler<TaskMessage>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IServerManager _serverManager;

        private readonly ISourcesStorage _sourcesStorage;

        private readonly ITaskManager _taskManager;

        private readonly IUiManager _uiManager;

        private EventSource _selectedItem;

        private ICollection<EventSource> _sources;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SourcesViewModel"/> class.
        /// </summary>
        public SourcesViewModel(
            ITaskManager taskManager,
            IServerManager serverManager,
            ISourcesStorage sourcesStorage,
            IUiManager uiManager)
        {
            Logger.Debug("Created SourcesViewModel");

            _sources = new BindableCollection<EventSource>();
            _taskManager = taskManager;
            _serverManager = serverManager;
            _sourcesStorage = sourcesStorage;
            _uiManager = uiManager;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Any value other than SourceTypes.Computers selects file-system sources. Type is read
        /// only when the list is rebuilt, so setting it does not refresh Sources by itself.
        /// </summary>
        public SourceTypes Type { get; set; }

        public ICollection<EventSource> Sources
        {
            get
            {
                return _sources;
            }
            set
            {
                _sources = value;
                this.NotifyOfPropertyChange(() => this.Sources);
            }
        }

        /// <summary>
        /// The setter raises a change only for IsItemSelected, which Remove checks before
        /// prompting.
        /// </summary>
        public EventSource SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                this.NotifyOfPropertyChange(() => this.IsItemSelected);
            }
        }

        /// <summary>
        /// Holds the last sync error shown. An error-free run does not clear it, so the same error
        /// returning after a success is not shown again.
        /// </summary>
        public string LastSyncError { get; private set; }

        public bool IsItemSelected
        {
            get
            {
                return SelectedItem != null;
            }
        }

        public bool IsDataLoading
        {
            get
            {
                return _taskManager.IsTaskRunning<GetSourcesTask>()
                       || _taskManager.IsTaskRunning<RemoveSourcesTask>();
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Handle(TaskMessage message)
        {
            Logger.Debug("Handle {0} message", message.GetType());

            // Sync messages are checked on their own, outside the else-if chain below, and then
            // pass through that chain without matching.
            if (message.Task is SyncSourcesTask)
            {
                HandleSyncSourcesTask(message);
            }

            if (message.Task is GetSourcesTask)
            {
                HandleGetSourcesTask(message);
            }
            else if (message.Task is AddUpdateEventSourceTask)
            {
                HandleAddEventSourceTask(message);
            }
            else if (message.Task is RemoveSourcesTask)
            {
                HandleRemoveEventSourceTask(message);
            }
            else if (message.Task is AddFsObjectsConfigurationTask)
            {
                HandleAddFsObjectsConfigurationTask(message);
            }
            this.NotifyOfPropertyChange(() => this.IsDataLoading);
        }

        private void HandleAddFsObjectsConfigurationTask(TaskMessage message)
        {
            var task = (AddFsObjectsConfigurationTask)message.Task;

            if (message is TaskFinishedMessage && string.IsNullOrEmpty(task.Error))
            {
                // Host names compare case-insensitively, so a server 'FS01' matches an existing
                // source 'fs01' and no prompt is shown. Every listed source needs a non-null Name.
                var isSourceExists = Sources.Any(x => x.Name.Equals(task.Server, StringComparison.OrdinalIgnoreCase));

                if (!isSourceExists)
                {
                    // Accepting starts AddUpdateEventSourceTask for the host as a computer source
                    // with the 'objectaccesscollector' collector. Its finish is handled by
                    // HandleAddEventSourceTask.
                    _uiManager.ShowPrompt(
                        string.Format("Do you want to start monitoring of '{0}' host?", task.Server),
                        () => this._taskManager.RunTask(new AddUpdateEventSourceTask(_serverManager, task.Server, new[] { "objectaccesscollector" }, EventSourceType.Computer)));
                }
            }
        }

        /// <summary>
        /// Leaves Sources untouched here; the list changes when the GetSourcesTask finishes.
        /// </summary>
        public void Reload()
        {
            _taskManager.RunTask<GetSourcesTask>();
        }

        public void Remove()
        {
            if (IsItemSelected)
            {
                // The confirm action reads SelectedItem when the user accepts, not when the prompt
                // is built.
                _uiManager.ShowPrompt(
                    string.Format("Do you want to remove computer {0} from list?", this.SelectedItem.Name),
                    () => _taskManager.RunTask(new RemoveSourcesTask(_serverManager, this.SelectedItem.Id)));
            }
        }

        private void HandleRemoveEventSourceTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                Reload();
            }
        }

        private void HandleAddEventSourceTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                // The list is refreshed after every finished add or update, failed or not. Only
                // errors that contain one fixed marker text are shown, and other errors are not
                // reported from here.
                Reload();

                var task = (AddUpdateEventSourceTask)message.Task;

                if (!string.IsNullOrEmpty(task.Error) && task.Error.Contains("http://vendor.example/pricing"))
                {
                    this._uiManager.ShowError(task.Error);
                }
            }
        }

        private void HandleGetSourcesTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                UpdateSources();
            }
        }

        private void HandleSyncSourcesTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                var task = (SyncSourcesTask)message.Task;
                // Identical errors from the periodic sync are shown once in a row. For example,
                // errors A, A, B, A show A, B, A.
                if (!string.IsNullOrEmpty(task.Error))
                {
                    if (task.Error != LastSyncError)
                    {
                        this._uiManager.ShowError(task.Error);
                        LastSyncError = task.Error;
                    }
                }
            }
        }

        #endregion

        protected override void OnViewAttached(object view, object context)
        {
            Logger.Debug("OnViewAttached");
            base.OnViewAttached(view, context);
            // Fills the list straight from storage, with no task, so it shows what storage already
            // holds.
            UpdateSources();
        }

        private void UpdateSources()
        {
            var eventSourceType = Type == SourceTypes.Computers ? EventSourceType.Computer : EventSourceType.FileSystem;

            // Replaces the whole collection rather than editing it in place, which raises the
            // Sources change notification.
            Sources = new BindableCollection<EventSource>(_sourcesStorage.Get(eventSourceType));
        }
    }
}
