/*
 * Holds one user's name, domain, display name, principal name and security identifier, with only
 * the name stored lowercase.
 */
using System;
using System.Security.Principal;

namespace Lanletec.Core.Interchange.Users
{
    public class User
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            // A null value throws from ToLower; Domain and the other strings keep their original
            // casing.
            set { _name = value.ToLower(); }
        }
        
        public string Domain { get; set; }

        public string DisplayName { get; set; }

        public string UserPrincipalName { get; set; }

        public SecurityIdentifier Sid { get; set; }

        public override string ToString()
        {
            // UserPrincipalName is not included in this text.
            return String.Format("Name '{0}', Domain '{1}', DisplayName '{2}', Sid '{3}'", Name, Domain, DisplayName, Sid);
        }
    }
}
