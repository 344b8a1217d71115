using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Common
{
    public static class SddlParser
    {
        /// <summary>
        /// A security descriptor in SDDL as readable lines: owner, group, then one line per access
        /// (DACL) and audit (SACL) entry with its kind, account and rights. Empty text gives empty
        /// text.
        /// </summary>
        public static string Parse(string sddl)
        {
            if (string.IsNullOrEmpty(sddl))
            {
                return string.Empty;
            }

            var descriptor = new RawSecurityDescriptor(sddl);
            var lines = new List<string>();
            if (descriptor.Owner != null)
            {
                lines.Add("Owner: " + GetName(descriptor.Owner));
            }
            if (descriptor.Group != null)
            {
                lines.Add("Group: " + GetName(descriptor.Group));
            }
            foreach (var acl in new[] { descriptor.DiscretionaryAcl, descriptor.SystemAcl }.Where(x => x != null))
            {
                foreach (var ace in acl.OfType<QualifiedAce>())
                {
                    lines.Add(string.Format("{0} {1}: {2}{3}", ace.AceQualifier, GetName(ace.SecurityIdentifier),
                        ObjectAccessEvent.AccessMaskToString(ace.AccessMask), ace.IsInherited ? " (inherited)" : string.Empty));
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The account name of a SID, or the SID itself when it can't be translated.
        /// </summary>
        private static string GetName(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return sid.Value;
            }
        }
    }
}
