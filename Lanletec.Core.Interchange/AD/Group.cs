/*
 * Directory group record holding its member entries and a ManagedBy value; ToString shows only the
 * name and SID, not the members.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.AD
{
    public class Group : AdObjectBase
    {
        public IEnumerable<String> Member { get; set; }
        public String ManagedBy { get; set; }

        public override string ToString()
        {
            return string.Format(@"Name '{0}', Sid '{1}'", Name, Sid);
        }
    }
}
