/*
 * Fetches the number of file-system object configurations for the filter's server, path and local
 * path, and stores it in Count. ShouldCancelTask returns true for any task of this same type. A
 * task that is flagged as canceled once the server call returns keeps its previous Count.
 */
using NLog;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class GetFsObjectsConfigurationCountTask : TaskBase
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly FsObjectConfigurationFilter _filter;
		private readonly IServerManager _serverManager;

		public GetFsObjectsConfigurationCountTask(IServerManager serverManager, FsObjectConfigurationFilter filter)
		{
			Logger.Debug("Created GetFsObjectsConfigurationCountTask");
			_serverManager = serverManager;
			_filter = filter;
		}

		public long Count { get; set; }

		protected override void ExecuteImlp()
		{
			var count = _serverManager.GetFsObjectsConfigurationCount(_filter.Server,_filter.Path, _filter.LocalPath);
			if (IsCanceled)
				return;
			Count = count;
		}

		public override bool ShouldCancelTask(TaskBase task)
		{
			return task is GetFsObjectsConfigurationCountTask;
		}
	}
}
