/*
 * Backs a dialog for adding a computer as an event source or editing one. The user types a name
 * and picks collectors, and AddUpdate starts an AddUpdateEventSourceTask. Finished task results
 * come back through Handle: a resolve task fills ComputerName or Error, and a save task either
 * closes the dialog or shows its error. Error, AddAllowed and ResolveAllowed are computed from the
 * name and the checkboxes, and the setters re-raise them.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Caliburn.Micro;
    using Internal.AD;
    using Internal.EventAggregator;
    using Internal.Managers;
    using Interchange.AD;
    using Interchange.EventSources;
    using Internal.Messages;
    using Internal.Tasks;
    using NLog;
    using Tasks;
    using IAdManager = Lanletec.Core.Internal.AD.IAdManager;

    public class AddUpdateComputerSourceViewModel : Screen, IHandler<TaskMessage>
    {
        private readonly IAdManager _adManager;
        private readonly IServerManager _serverManager;
        private readonly ITaskManager _taskManager;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private string _computerName;
        private string _error;
        bool _captureUserLogonEvents;
        bool _captureFileSystemEvents;
        EventSource _source;

        public event EventHandler OnClose;

        /// <summary>
        /// The checkbox defaults go through their setters, which raise AddAllowed. That is harmless
        /// before _computerName is set, because Error treats a null name as empty. A fresh dialog
        /// therefore starts with Error "Value required" and AddAllowed false.
        /// </summary>
        public AddUpdateComputerSourceViewModel(ITaskManager taskManager, IAdManager adManager, IServerManager serverManager)
        {
            Logger.Debug("Created AddUpdateComputerSourceViewModel");
            CaptureUserLogonEvents = false;
            CaptureFileSystemEvents = true;
            _computerName = "";
            _taskManager = taskManager;
            _adManager = adManager;
            _serverManager = serverManager;
        }

        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                _computerName = value;
                // Any edit to the name drops the stored resolve or save error.
                Error = null;
                NotifyOfPropertyChange(() => ComputerName);
                NotifyOfPropertyChange(() => ResolveAllowed);
                NotifyOfPropertyChange(() => Error);
                NotifyOfPropertyChange(() => AddAllowed);
            }
        }

        public bool IsUpdate
        {
            get
            {
                return Source != null;
            }
        }

        public bool CaptureUserLogonEvents
        {
            get
            {
                return _captureUserLogonEvents;
            }
            set
            {
                _captureUserLogonEvents = value;
                NotifyOfPropertyChange(() => CaptureUserLogonEvents);
                NotifyOfPropertyChange(() => AddAllowed);
            }
        }

        public bool CaptureFileSystemEvents
        {
            get
            {
                return _captureFileSystemEvents;
            }
            set
            {
                _captureFileSystemEvents = value;
                NotifyOfPropertyChange(() => CaptureFileSystemEvents);
                NotifyOfPropertyChange(() => AddAllowed);
            }
        }

        /// <summary>
        /// Needs both an empty Error and at least one collector. For example, name "PC1" with only
        /// file system events checked gives true, while unchecking both boxes gives false whatever
        /// the name.
        /// </summary>
        public bool AddAllowed
        {
            get
            {
                return string.IsNullOrEmpty(Error) && (CaptureUserLogonEvents || CaptureFileSystemEvents);
            }
        }

        public bool ResolveAllowed
        {
            get
            {
                return !string.IsNullOrEmpty(ComputerName);
            }
        }

        public string Error
        {
            get
            {
                // A null or empty name always reports "Value required" and masks _error. With a
                // name present, the stored error or null is returned.
                return!string.IsNullOrEmpty(ComputerName) ? _error : "Value required";
            }
            set
            {
                _error = value;
                NotifyOfPropertyChange(() => Error);
                NotifyOfPropertyChange(() => AddAllowed);
            }
        }

        public bool IsDataLoading
        {
            get
            {
                // Read from the task manager on each call, so bindings only see a new value when
                // Handle raises the notification.
                return _taskManager.IsTaskRunning<ResolveComputerNameTask>() || _taskManager.IsTaskRunning<AddUpdateEventSourceTask>();
            }
        }

        public EventSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                // The value must not be null, because its Name and Collectors are read at once.
                // The checkboxes are derived from the same collector names that GetCollectorsList
                // sends, so a loaded source saves back with its collectors.
                _source = value;

                ComputerName = _source.Name;
                CaptureUserLogonEvents = _source.Collectors.Any(x => x.Name == "dclogonscollector");
                CaptureFileSystemEvents = _source.Collectors.Any(x => x.Name == "objectaccesscollector");
            }
        }

        public void Handle(TaskMessage message)
        {
            if (message.Task is ResolveComputerNameTask)
                HandleResolveComputerTask(message);

            // IsDataLoading is re-raised for save and resolve tasks alone.
            if (message.Task is AddUpdateEventSourceTask)
                HandleAddEventSourceTask(message);
            else if (!(message.Task is ResolveComputerNameTask))
                return;

            NotifyOfPropertyChange(() => IsDataLoading);
        }

        private void HandleAddEventSourceTask(TaskMessage message)
        {
            var task = (AddUpdateEventSourceTask)message.Task;

            if (message is TaskFinishedMessage)
            {
                // A finished save closes the dialog when its error is empty, or when the error
                // contains the specific text tested here. Any other error stays on screen through
                // Error.
                if (String.IsNullOrEmpty(task.Error) || task.Error.Contains("http://vendor.example/pricing"))
                    Close();
                else
                    Error = task.Error;
            }
        }

        private void HandleResolveComputerTask(TaskMessage message)
        {
            var task = (ResolveComputerNameTask)message.Task;

            if (message is TaskFinishedMessage)
            {
                // A resolved computer replaces the typed name with the name the task returned,
                // which also clears Error through the name setter. Otherwise the task's error is
                // shown, or a generic message if it has none.
                if (task.Computer != null)
                    ComputerName = task.Computer.Name;
                else if (task.Error != null)
                    Error = task.Error;
                else
                    Error = "Can't resolve computer name";
            }
        }

        /// <summary>
        /// Closes view.
        /// </summary>
        private void Close()
        {
            // Listeners receive OnClose, with null event args, before TryClose asks Caliburn.Micro
            // to close the screen.
            if (OnClose != null)
                OnClose(this, null);
            TryClose();
        }

        public void ComputerNameChanged(string text)
        {
            ComputerName = text;
        }

        public void AddUpdate()
        {
            // One task type serves both add and update. It gets the current name and the chosen
            // collectors, with the source typed as a computer.
            _taskManager.RunTask(new AddUpdateEventSourceTask(
                _serverManager,
                ComputerName,
                GetCollectorsList(),
                EventSourceType.Computer));
        }

        private string[] GetCollectorsList()
        {
            // Example: logon events off and file system events on gives [null,
            // "objectaccesscollector"]. The filter below drops the null, so one collector is sent.
            var result = new[]
                             {
                                 CaptureUserLogonEvents ? "dclogonscollector" : null,
                                 CaptureFileSystemEvents ? "objectaccesscollector" : null
                             }.ToList();
            return result.Where(s => !string.IsNullOrEmpty(s)).ToArray();
        }

        public void Cancel()
        {
            // Runs no task, but still raises OnClose like a finished save.
            Close();
        }
    }
}
