/*
 * Holds one computer's name, operating system, account-control flags and security identifier, with
 * the name kept lowercase.
 */
using System;
using System.Security.Principal;

namespace Lanletec.Core.Interchange.Computers
{
    public class Computer
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            // ToLower uses the current culture, and a null value throws here instead of being
            // stored.
            set { _name = value.ToLower(); }
        }

        public string Os { get; set; }

        public int UserAccountControl { get; set; }

        public SecurityIdentifier Sid { get; set; }

        public override string ToString()
        {
            return String.Format("Name '{0}', Sid '{1}', UserAccountControl '{2}'", Name, Sid, UserAccountControl);
        }
    }
}
