/*
 * Serves the groups and users reports from the reports manager to authenticated users. It also
 * asks the manager to rebuild them, either all at once or one by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json;
using NLog;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Reports;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class GroupsAndUsersController: ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IGroupsAndUsersReportsManager _reportsManager;

        public GroupsAndUsersController(IGroupsAndUsersReportsManager reportsManager )
        {
            _reportsManager = reportsManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public IEnumerable<AdObjectsReport> Get()
        {
            Logger.Debug("Get groups and users reports request");
            return _reportsManager.Get();
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public ReportBase Get(string id)
        {
            Logger.Debug("Get group request");
            // Fetches the full report list and returns the first report with a matching id, or
            // null when none matches.
            return _reportsManager.Get().FirstOrDefault(x => x.Id == id);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("rebuild")]
        public void PostRebuild()
        {
            Logger.Debug("Rebuild groups and users reports request");
            _reportsManager.Rebuild();
        }

        [AuthorizeVerifiedUsers]
        [ActionName("rebuild")]
        public void PostRebuild(string id)
        {
            Logger.Debug("Rebuild groups and users report '{0}' request", id);
            _reportsManager.Rebuild(id);
        }
    }
}
