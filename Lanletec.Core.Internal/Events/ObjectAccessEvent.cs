/*
 * An object access record: the object type, name, source and server, the access mask, the OldSd
 * and NewSd strings, and whether the access succeeded, on top of the fields from EventBase.
 */
using Lanletec.Core.Interchange;

namespace Lanletec.Core.Internal.Events
{
    public class ObjectAccessEvent : EventBase
    {
        public ObjectTypes Type { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Server { get; set; }
        public int AccessMask { get; set; }
        public string OldSd { get; set; }
        public string NewSd { get; set; }
        public bool? NonBusinessHours { get; set; }
        public bool IsSuccessful { get; set; }

        public override string ToString()
        {
            // One tab-indented line per field; NonBusinessHours is left out.
            return $"\n\tTime: {Time}, \n\tEventSourceId: {EventSourceId}, \n\tUserSid: {UserSid}, \n\tUserDomain: {UserDomain}, \n\tUserName: {UserName}, \n\tType: {Type}, \n\tName: {Name}, \n\tSource: {Source}, \n\tServer: {Server}, \n\tAccessMask: {AccessMask}, \n\tOldSd: {OldSd}, \n\tNewSd: {NewSd}, \n\tIsSuccessful: {IsSuccessful}";
        }
    }
}
