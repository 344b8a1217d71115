/*
 * Configures auditing of one file-system path. The entered path is normalized into a UNC path with
 * a short host name, then background tasks resolve the host and the network path, and their
 * finished messages fill ServerName and LocalPath. Apply chains two tasks: first it sets Success
 * audit rules for Everyone with the mask built from the access flags, then, if that finishes
 * without error, it stores the object configuration and closes the screen. Every task message
 * refreshes IsDataLoading.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using Caliburn.Micro;
using NLog;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Internal.UiManager;
using Exception = System.Exception;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject {
	public class ConfigureFsTrackObjectViewModel : Screen, IHandler<TaskMessage> {
		private readonly ITaskManager _taskManager;
		private readonly IAdManager _adManager;
		private readonly IUiManager _uiManager;
		private readonly IServerManager _serverManager;
		private string _localPath;
		private string _path;
		private string _serverName;

		private string _localPathResolveError;
		private string _serverNameResolveError;

		private long _id;

		private bool _readAccess;
		private bool _modifyAccess;
		private bool _permissionsAccess;
		private bool _takeOwnerAccess;

		public event EventHandler OnClose;

		public ConfigureFsTrackObjectViewModel(ITaskManager taskManager, IAdManager adManager, IUiManager uiManager, IServerManager serverManager) {
			_taskManager = taskManager;
			_adManager = adManager;
			_uiManager = uiManager;
			_serverManager = serverManager;
			// Id starts at -1 and is passed as-is to the configuration task unless a caller sets
			// it.
			_id = -1;

			// By default read access is not audited, while modify, permission-change and
			// take-ownership access are.
			ReadAccess = false;
			ModifyAccess = PermissionsAccess = TakeOwnerAccess = true;
		}

		public ObjectTypes ObjectType { get; set; }

		public string Path {
			get { return _path; }
			set {

				// Setting the same value skips normalization and checks but still raises the
				// change notification.
				if (_path != value) {
					_path = value;
					// A local drive path becomes an administrative-share UNC path on this host;
					// for example, C:\data on host PC1 becomes \\PC1\C$\data.
					if (!Lanletec.Core.Common.Utils.IsUnc(_path) && _path.Contains(":\\"))
						_path = @"\\" + Lanletec.Core.Common.Utils.GetLocalHostName() + @"\" + _path.Replace(@":\", @"$\");

					// Results from the previous path are cleared before the new checks start, so
					// earlier results are not shown beside the new path.
					LocalPath = ServerName = ServerNameResolveError = LocalPathResolveError = string.Empty;
					Check();
				}
				NotifyOfPropertyChange(() => Path);
			}
		}
		public bool ReadAccess {
			get { return _readAccess; }
			set {
				_readAccess = value;
				NotifyOfPropertyChange(() => ReadAccess);
			}
		}
		public bool ModifyAccess {
			get { return _modifyAccess; }
			set {
				_modifyAccess = value;
				NotifyOfPropertyChange(() => ModifyAccess);
			}
		}
		public bool PermissionsAccess {
			get { return _permissionsAccess; }
			set {
				_permissionsAccess = value;
				NotifyOfPropertyChange(() => PermissionsAccess);
			}
		}
		public bool TakeOwnerAccess {
			get { return _takeOwnerAccess; }
			set {
				_takeOwnerAccess = value;
				NotifyOfPropertyChange(() => TakeOwnerAccess);
			}
		}
		public string ServerName {
			// The name is reported in lower case, whatever case the resolver returned.
			get { return _serverName == null ? null : _serverName.ToLower(); }
			set {
				_serverName = value;
				NotifyOfPropertyChange(() => ServerName);
			}
		}
		public string LocalPath {
			get { return _localPath; }
			set {
				_localPath = value;
				NotifyOfPropertyChange(() => LocalPath);
			}
		}
		public string LocalPathResolveError {
			get { return _localPathResolveError; }
			set {
				_localPathResolveError = value;
				NotifyOfPropertyChange(() => LocalPathResolveError);
				// LocalPath is re-raised as well, so anything bound to it re-evaluates against the
				// new error.
				NotifyOfPropertyChange(() => LocalPath);
			}
		}
		public string ServerNameResolveError {
			get { return _serverNameResolveError; }
			set {
				_serverNameResolveError = value;
				NotifyOfPropertyChange(() => ServerNameResolveError);
				NotifyOfPropertyChange(() => ServerName);
			}
		}

		public void Check() {
			// The path check is skipped only when CheckHost has set an error synchronously; the
			// resolver's own error arrives later through Handle.
			CheckHost();
			if (string.IsNullOrEmpty(ServerNameResolveError))
				CheckPath();
		}

		public void Apply() {
			// Only the audit task starts here; the configuration is saved in
			// HandleApplyAuditPermissionsTask after this task finishes.
			_taskManager.RunTask(new ApplyAuditPermissionsTask(Path, "Everyone", ObjectType, ApplyType.Apply, GetMask(), AuditFlags.Success));
		}

		public FileSystemRights GetMask() {
			// Each enabled flag ORs its rights into an empty mask. With the defaults, the result
			// is the six modify rights plus ChangePermissions and TakeOwnership; with every flag
			// off, the mask stays 0.
			var res = (FileSystemRights)0;
			if (ReadAccess)
				res = res | FileSystemRights.ReadAndExecute;
			if (ModifyAccess)
				res = res | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete;
			if (PermissionsAccess)
				res = res | FileSystemRights.ChangePermissions;
			if (TakeOwnerAccess)
				res = res | FileSystemRights.TakeOwnership;
			return res;
		}

		private void CheckHost() {
			if (string.IsNullOrEmpty(Path))
				return;

			// Each rewrite below assigns Path and returns, and the setter then reruns Check on the
			// rewritten value. So ResolveComputerNameTask starts only for a path whose host needs
			// no further rewriting.
			if (!Lanletec.Core.Common.Utils.IsUnc(Path)) {
				ServerNameResolveError = "Invalid UNC path";
				return;
			}

			// Loopback forms are replaced by the local host name; for example, \\localhost\share
			// becomes \\PC1\share.
			if (Path.StartsWith(@"\\localhost")) {
				Path = Path.Replace(@"\\localhost", @"\\" + Lanletec.Core.Common.Utils.GetLocalHostName());
				return;
			}
			if (Path.StartsWith(@"\\127.0.0.1")) {
				Path = Path.Replace(@"\\127.0.0.1", @"\\" + Lanletec.Core.Common.Utils.GetLocalHostName());
				return;
			}

			// When the host differs from its short form, every occurrence of it in the path string
			// is replaced by the short form.
			if (Lanletec.Core.Common.Utils.GetHostFromUnc(Path) != Lanletec.Core.Common.Utils.GetShortHostFromUnc(Path)) {
				Path = Path.Replace(Lanletec.Core.Common.Utils.GetHostFromUnc(Path), Lanletec.Core.Common.Utils.GetShortHostFromUnc(Path));
				return;
			}

			var host = Lanletec.Core.Common.Utils.GetShortHostFromUnc(Path);
			_taskManager.RunTask(new ResolveComputerNameTask(_adManager, host));
		}

		private void CheckPath() {
			if (string.IsNullOrEmpty(Path))
				return;
			_taskManager.RunTask(new ResolveNetworkPathTask(Path, ObjectType));
		}

		public void Handle(TaskMessage message) {
			if (message.Task is ResolveNetworkPathTask)
				HandleResolveNetworkPathTask(message);
			if (message.Task is ResolveComputerNameTask)
				HandleResolveComputerNameTask(message);
			if (message.Task is ApplyAuditPermissionsTask)
				HandleApplyAuditPermissionsTask(message);
			if (message.Task is AddFsObjectsConfigurationTask)
				HandleAddFsObjectsConfigurationTask(message);
			// This is raised after every task message, so the busy state follows each task as it
			// starts and finishes.
			NotifyOfPropertyChange(() => IsDataLoading);
		}

		private void HandleAddFsObjectsConfigurationTask(TaskMessage message) {
			var task = (AddFsObjectsConfigurationTask)message.Task;
			if (message is TaskFinishedMessage) {
				if (!string.IsNullOrEmpty(task.Error)) {
					// On error the screen stays open; only a finish without error closes it.
					_uiManager.ShowError(task.Error);
					return;
				}
				Close();
			}
		}

		private void HandleApplyAuditPermissionsTask(TaskMessage message) {
			var task = (ApplyAuditPermissionsTask)message.Task;
			if (message is TaskFinishedMessage) {
				// A failed audit update ends the chain with an error prompt. On success, the
				// configuration is stored with the same mask cast to int.
				if (!string.IsNullOrEmpty(task.Error))
					_uiManager.ShowError(task.Error);
				else
					_taskManager.RunTask(new AddFsObjectsConfigurationTask(Id, ServerName, Path, LocalPath, ObjectType, (int)GetMask(), _serverManager));
			}
		}

		private void HandleResolveComputerNameTask(TaskMessage message) {
			var task = (ResolveComputerNameTask)message.Task;
			// Canceled lookups and messages other than TaskFinishedMessage are ignored. A finished
			// lookup overwrites the error, and ServerName is set only when there is no error and a
			// computer was returned.
			if (message is TaskFinishedMessage && !task.IsCanceled) {
				ServerNameResolveError = task.Error;
				if (string.IsNullOrEmpty(ServerNameResolveError) && task.Computer != null)
					ServerName = task.Computer.Name;
			}
		}

		private void HandleResolveNetworkPathTask(TaskMessage message) {
			var task = (ResolveNetworkPathTask)message.Task;
			if (message is TaskFinishedMessage && !task.IsCanceled) {
				LocalPathResolveError = task.Error;
				if (string.IsNullOrEmpty(LocalPathResolveError))
					LocalPath = task.LocalPath;
			}
		}

		public bool IsDataLoading {
			// True while a task of any of the four types this screen starts is running.
			get { return _taskManager.IsTaskRunning<ResolveNetworkPathTask>() || _taskManager.IsTaskRunning<ResolveComputerNameTask>() || _taskManager.IsTaskRunning<AddFsObjectsConfigurationTask>() || _taskManager.IsTaskRunning<ApplyAuditPermissionsTask>(); }
		}

		public long Id {
			get { return _id; }
			set { _id = value; }
		}

		private void Close() {
			// OnClose is raised before TryClose, with null event arguments.
			if (OnClose != null)
				OnClose(this, null);
			TryClose();
		}
	}
}
