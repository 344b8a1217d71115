/*
 * Holds the fields shared by stored events: id, owning event source, time and user identity. The
 * three user setters replace null with "N/A" and then lowercase the value, so every row stores
 * these columns in one spelling.
 */
using System;

namespace Lanletec.Core.Server.Database.Persistent
{
    public class BaseEvent
    {
        public long Id { get; set; }

        public long EventSourceId { get; set; }

        public DateTime Time { get; set; }

        private string _userSid;
        public string UserSid
        {
            get { return _userSid;}
            set
            {
                // For example, a null domain is stored as "n/a", because the replacement is
                // lowercased too.
                value = value ?? "N/A";
                _userSid = value.ToLower();
            }
        }

        private string _userDomain;
        public string UserDomain
        {
            get { return _userDomain; }
            set
            {
                value = value ?? "N/A";
                _userDomain = value.ToLower();
            }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                value = value ?? "N/A";
                _userName = value.ToLower();
            }
        }
    }
}
