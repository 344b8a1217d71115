/*
 * Sends a request to add a file-system object configuration for one server. The constructor
 * captures the id, paths, object type and audit rights, and ExecuteImlp passes them to the server
 * manager. Any exception is caught and its message is stored in Error, so the task completes
 * normally and callers must read Error to detect failure.
 */
using System;
using NLog;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Interchange;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class AddFsObjectsConfigurationTask : TaskBase
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly long _id;
		private readonly string _path;
		private readonly string _localPath;
		private readonly ObjectTypes _type;
		private readonly int _auditRights;
		private readonly IServerManager _serverManager;

		public AddFsObjectsConfigurationTask(long id, string server, string path, string localPath, ObjectTypes type, int auditRights, IServerManager serverManager)
		{
			Logger.Debug("Created AddFsObjectsConfigurationTask");
			_id = id;
			_path = path;
			_localPath = localPath;
			_type = type;
			_auditRights = auditRights;
			_serverManager = serverManager;
			Server = server;
		}

		public string Error { get; set; }

		public string Server { get; private set; }

		protected override void ExecuteImlp()
		{
			try
			{
				_serverManager.AddFsObjectsConfigurationTask(_id, Server, _path, _localPath, _type, _auditRights);
			}
			catch (Exception e)
			{
				Error = e.Message;
			}
		}
	}
}
