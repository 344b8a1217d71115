/*
 * Base query settings shared by the logon and access event filters: time range, user domain and
 * name, a business-hours flag, member groups and users, and Skip/Take paging.
 */
using System;

namespace Lanletec.Core.Interchange.Events
{
    public class EventFilterBase
    {
        private string _userDomain;
        private string _userName;

        public EventFilterBase()
        {
            // IncludeMembers is never null on a new filter. Skip and Take start at 0 here, and
            // both shown subclasses set Take to 100.
            IncludeMembers = new IncludeMembersFilter();
        }

        public DateTime? From { get; set; }
        public DateTime? To { get; set; }

        public string UserDomain
        {
            get
            {
                return _userDomain;
            }
            set
            {
                // Non-empty values are lower-cased ('CORP' becomes 'corp'), and '' or null stores
                // null.
                _userDomain = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public bool? NonBusinessHours { get; set; }
        public IncludeMembersFilter IncludeMembers { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}
