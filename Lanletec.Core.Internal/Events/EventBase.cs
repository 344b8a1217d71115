/*
 * Fields that every internal event carries: when it happened, its event source id, and the user's
 * SID, domain and name.
 */
using System;

namespace Lanletec.Core.Internal.Events
{
    public abstract class EventBase
    {
        public DateTime Time { get; set; }
        public long EventSourceId { get; set; }
        public string UserSid { get; set; }
        public string UserDomain { get; set; }
        public string UserName { get; set; }
    }
}
