/*
 * Object access event row that extends BaseEvent with object type, name, source, server, access
 * mask, OldSd and NewSd text and a success flag.
 */
using Lanletec.Core.Interchange;

namespace Lanletec.Core.Server.Database.Persistent
{
    public class ObjectAccessEvent : BaseEvent
    {
        public ObjectTypes Type { get; set; }

        public string Name { get; set; }

        public string Source { get; set; }

        public string Server { get; set; }

        public int AccessMask { get; set; }

        public string OldSd { get; set; }

        public string NewSd { get; set; }

        public bool IsSuccessful { get; set; }

        public bool? NonBusinessHours { get; set; }
    }
}
