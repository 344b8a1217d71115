/*
 * Loads the group-and-user reports from the server and turns a failure into ErrorMessage instead
 * of letting the exception escape. Cancellation overrides both outcomes: a canceled task keeps
 * neither the reports nor the error.
 */
using System;
using System.Collections.Generic;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class GetGroupsAndUsersReportsTask : TaskBase
    {
        private readonly IServerManager _serverManager;

        public GetGroupsAndUsersReportsTask(IServerManager serverManager)
        {
            _serverManager = serverManager;
        }

        public IEnumerable<AdObjectsReport> Reports { get; set; }

        protected override void ExecuteImlp()
        {
            try
            {
                var res = _serverManager.GetGroupsAndUsersReports();
                if (IsCanceled)
                {
                    return;
                }

                Reports = res;
            }
            catch (Exception ex)
            {
                // Errors raised after cancellation are swallowed, so ErrorMessage stays null.
                if (IsCanceled)
                {
                    return;
                }

                ErrorMessage = ex.Message;
            }
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Returns true for this type and for both rebuild task types; all other task types give
        /// false.
        /// </summary>
        public override bool ShouldWaitForTask(TaskBase task)
        {
            return task is GetGroupsAndUsersReportsTask 
                || task is RebuildGroupsAndUsersReportsTask 
                || task is RebuildGroupsAndUsersReportTask;
        }
    }
}
