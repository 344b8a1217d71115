/*
 * Flat row model that ReportToGroupsConverter fills from each AD object. Category is set only for
 * categorized reports, and the logon and bad-password fields only for User items; otherwise they
 * keep their defaults.
 */
using System;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class GroupModel
    {
        public string Category { get; set; }
        public string Domain { get; set; }
        public string PrincipalName { get; set; }
        public string DistinguishedName { get; set; }
        public DateTime LastLogonTime { get; set; }
        public DateTime WhenChanged { get; set; }
        public DateTime BadPasswordTime { get; set; }
        public int BadPwdCount { get; set; }
    }
}
