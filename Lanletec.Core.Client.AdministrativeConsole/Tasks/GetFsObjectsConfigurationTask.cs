/*
 * Pairs a plain filter class, which holds selection and Skip/Take paging for file-system object
 * configuration, with a task that sends every filter field to the server and keeps the returned
 * objects. The task reads the filter when it runs, not when it is built, so changes made to the
 * filter in between are used.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class FsObjectConfigurationFilter
    {
        public string Server { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Nullable, so a query can be sent with no object type chosen.
        /// </summary>
        public ObjectTypes? Type { get; set; }
        public string LocalPath { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    public class GetFsObjectsConfigurationTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly FsObjectConfigurationFilter _filter;
        private readonly IServerManager _serverManager;

        public GetFsObjectsConfigurationTask(IServerManager serverManager, FsObjectConfigurationFilter filter)
        {
            Logger.Debug("Created GetFsObjectsConfigurationTask");
            _serverManager = serverManager;
            _filter = filter;
        }

        public IEnumerable<FsObject> Objects { get; set; }

        protected override void ExecuteImlp()
        {
            // The filter fields are passed by position in this order: server, path, type, local
            // path, skip, take.
            var res = _serverManager.GetFsObjectsConfiguration(_filter.Server, _filter.Path, _filter.Type, _filter.LocalPath, _filter.Skip, _filter.Take);
            // If the task was canceled, the result is thrown away and Objects stays null.
            if (IsCanceled)
            {
                return;
            }

            Objects = res;
        }

        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is GetFsObjectsConfigurationTask;
        }
    }
}
