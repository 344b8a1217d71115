/*
 * Time and user identity (SID, domain, name) shared by logon and object access events.
 */
using System;

namespace Lanletec.Core.Interchange.Events
{
    public abstract class EventBase
    {
        public DateTime Time { get; set; }
        public string UserSid { get; set; }
        public string UserDomain { get; set; }
        public string UserName { get; set; }
    }
}
