/*
 * Directory user record with display and principal names, password, logon and bad-password times,
 * a bad-password count and token groups.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.AD
{
    public class User : AdObjectBase
    {
        public String DisplayName { get; set; }
        public String UserPrincipalName { get; set; }
        public DateTime PasswordLastChanged { get; set; }
        public DateTime LastLogonTimeStamp { get; set; }
        public DateTime BadPasswordTime { get; set; }
        
        /// <summary>
        /// Unlike SidHistory, TokenGroups gets no default, so it stays null until assigned.
        /// </summary>
        public IEnumerable<String> TokenGroups { get; set; }
        public int BadPwdCount { get; set; }

        public override string ToString()
        {
            // Unlike Computer and Group, the text includes Domain.
            return string.Format(@"Name '{0}', Domain '{1}', DisplayName '{2}', Sid '{3}'", Name, Domain, DisplayName, Sid);
        }
    }
}
