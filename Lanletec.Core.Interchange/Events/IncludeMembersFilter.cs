/*
 * Lists of group and user entries for an event filter; both start as empty lists, so neither is
 * null on a new instance.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.Events
{
    public class IncludeMembersFilter
    {
        public IncludeMembersFilter()
        {
            Groups = new List<String>();
            Users = new List<String>();
        }

        public IEnumerable<String> Groups { get; set; }
        public IEnumerable<String> Users { get; set; }
    }
}
