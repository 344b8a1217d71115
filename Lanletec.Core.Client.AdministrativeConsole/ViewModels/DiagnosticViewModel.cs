/*
 * Shows and toggles the server's diagnostic-logging setting. The value is read by a
 * GetConfigurationTask when the view attaches. A change from the UI only starts a
 * SetConfigurationTask; the backing field is updated when that task's finished message arrives,
 * and Handle then re-raises the property so the bound control shows the confirmed state.
 */
using System;
using Caliburn.Micro;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels {
	public class DiagnosticViewModel : Screen, IHandler<TaskMessage> {
		private readonly ITaskManager _taskManager;
		private readonly IServerManager _serverManager;
		private bool _useDiagnosticLogging;

		public DiagnosticViewModel(ITaskManager taskManager, IServerManager serverManager) {
			_taskManager = taskManager;
			_serverManager = serverManager;
		}

		public bool UseDiagnosticLogging {
			get { return _useDiagnosticLogging; }
			set {
				// The field is not set here, so the getter keeps returning the old value until the
				// set task finishes.
				if(_useDiagnosticLogging != value) 
					_taskManager.RunTask(new SetConfigurationTask(_serverManager, "UseDiagnosticLoggingKey", value.ToString()));
			}
		}

		public bool IsDataLoading {
			get { return _taskManager.IsTaskRunning<SetConfigurationTask>() || _taskManager.IsTaskRunning<GetConfigurationTask>(); }
		}

        public string UseDiagnosticLoggingDescription
        {
            // The description text is the logs folder beside the assembly location.
            get { return System.IO.Path.Combine(Lanletec.Core.Common.Utils.GetAssemblyLocation(), "logs"); }
        }

		public void Handle(TaskMessage message) {
			if (message.Task is GetConfigurationTask)
				HandleGetConfigurationTask(message);
			if (message.Task is SetConfigurationTask)
				HandleSetConfigurationTask(message);
			NotifyOfPropertyChange(() => IsDataLoading);
			NotifyOfPropertyChange(() => UseDiagnosticLogging);
		}

		public void Reload() {
			_taskManager.RunTask(new GetConfigurationTask(_serverManager, "UseDiagnosticLoggingKey"));
		}

		private void HandleGetConfigurationTask(TaskMessage message) {
			if (message is TaskFinishedMessage) {
				var task = (GetConfigurationTask)message.Task;
				if (task.IsSuccessful)
					_useDiagnosticLogging = Convert.ToBoolean(task.Value);
			}
		}

		private void HandleSetConfigurationTask(TaskMessage message) {
			if (message is TaskFinishedMessage) {
				var task = (SetConfigurationTask)message.Task;
				if (task.IsSuccessful)
					_useDiagnosticLogging = Convert.ToBoolean(task.Value);
				else
					_useDiagnosticLogging = !Convert.ToBoolean(task.Value);
			}
		}

	    protected override void OnViewAttached(object view, object context) {
	        base.OnViewAttached(view, context);
	        // Reload runs on every view attachment, so each attachment re-reads the setting.
	        Reload();
	    }
	}
}
