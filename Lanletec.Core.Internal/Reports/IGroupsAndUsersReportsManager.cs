/*
 * Lists group and user reports, finds the users of a group by its name, and rebuilds all reports
 * or one by id.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Internal.Reports
{
    public interface IGroupsAndUsersReportsManager
    {
        IEnumerable<AdObjectsReport> Get();

        IEnumerable<User> GetUsersByGroupName(string groupName);
        void Rebuild();
        void Rebuild(string id);
    }
}
