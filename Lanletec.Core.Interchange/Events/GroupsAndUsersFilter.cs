/*
 * Query settings for listing directory users and groups by domain, name, DN, time ranges and bad
 * password count. Unlike the event filters, its strings are stored exactly as given.
 */
using System;

namespace Lanletec.Core.Interchange.Events
{
    public class GroupsAndUsersFilter
    {
        public string Domain { get; set; }
        public string Name { get; set; }
        public string Dn { get; set; }

        public DateTime? LastLogonTimeFrom { get; set; }
        public DateTime? LastLogonTimeTo { get; set; }
        public DateTime? BadPasswordTimeFrom { get; set; }
        public DateTime? BadPasswordTimeTo { get; set; }
        public DateTime? WhenChangedTimeFrom { get; set; }
        public DateTime? WhenChangedTimeTo { get; set; }

        public int? BadPasswordCount { get; set; }
    }
}
