/*
 * Lists licenses and lets the user add or remove them, running each server call as a task through
 * the task manager. Handle receives task messages: a finished load replaces Licenses, and a
 * finished add or remove triggers another load so the list follows the server. IsDataLoading is
 * renotified on every message, because task start and task end both change it.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    #region Using Directives

    using System.Collections.Generic;

    using Caliburn.Micro;

    using Lanletec.Core.Client.AdministrativeConsole.Tasks;
    using Lanletec.Core.Internal.EventAggregator;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Internal.Messages;
    using Lanletec.Core.Internal.Tasks;
    using Lanletec.Core.Interchange.License;

    #endregion

    public class LicensesViewModel : Screen, IHandler<TaskMessage>
    {
        #region Fields

        private readonly ITaskManager _taskManager;

        private readonly IServerManager _serverManager;

        private LicenseInfo _selectedItem;

        private IEnumerable<LicenseInfo> _licenses;

        #endregion

        #region Constructors and Destructors

        public LicensesViewModel(ITaskManager taskManager, IServerManager serverManager)
        {
            // Starts as an empty collection so bindings have something to show before the first
            // load finishes; that load then replaces it with the task's own sequence.
            _licenses = new BindableCollection<LicenseInfo>();
            _taskManager = taskManager;
            _serverManager = serverManager;
        }

        #endregion

        #region Public Properties

        public IEnumerable<LicenseInfo> Licenses
        {
            get
            {
                return _licenses;
            }

            set
            {
                _licenses = value;
                NotifyOfPropertyChange(() => Licenses);
            }
        }

        public LicenseInfo SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                _selectedItem = value;
                // Only IsItemSelected is notified here, since it is derived from this value; no
                // notification is raised for SelectedItem itself.
                NotifyOfPropertyChange(() => IsItemSelected);
            }
        }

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
                // Counts any running license task of these types, not only ones started here,
                // because no Id condition is given.
                return _taskManager.IsTaskRunning<GetLicensesTask>()
                       || _taskManager.IsTaskRunning<AddLicenseTask>()
                       || _taskManager.IsTaskRunning<RemoveLicenseTask>();
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Reload()
        {
            _taskManager.RunTask<GetLicensesTask>();
        }

        public void Handle(TaskMessage message)
        {
            if (message.Task is GetLicensesTask)
            {
                HandleGetLicensesTask(message);
            }

            if (message.Task is AddLicenseTask)
            {
                HandleAddLicenseTask(message);
            }

            if (message.Task is RemoveLicenseTask)
            {
                HandleRemoveLicenseTask(message);
            }

            NotifyOfPropertyChange(() => IsDataLoading);
        }

        #endregion

        #region Methods

        /// <summary>
        /// After a finished remove or add, the whole list is loaded again instead of being edited
        /// locally.
        /// </summary>
        private void HandleRemoveLicenseTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                Reload();
            }
        }

        private void HandleAddLicenseTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                Reload();
            }
        }

        private void HandleGetLicensesTask(TaskMessage message)
        {
            if (message is TaskFinishedMessage)
            {
                var task = (GetLicensesTask)message.Task;
                Licenses = task.Licenses;
            }
        }

        #endregion

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Loads the list each time a view is attached.
            Reload();
        }

        public void AddLicense(string license)
        {
            // The license string is passed on unchanged; the list refreshes once the task's
            // finished message arrives.
            _taskManager.RunTask(new AddLicenseTask(license, _serverManager));
        }

        public void RemoveLicense()
        {
            // Does nothing without a selection; the license to remove is identified by its product
            // name.
            if (SelectedItem != null)
            {
                _taskManager.RunTask(new RemoveLicenseTask(SelectedItem.ProductName, _serverManager));
            }
        }
    }
}
