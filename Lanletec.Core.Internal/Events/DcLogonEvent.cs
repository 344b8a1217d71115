/*
 * A Dc logon record: the logon type, the target and source computers by name and IP, and whether
 * the logon succeeded, on top of the time, source and user fields from EventBase.
 */
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Internal.Events
{
    public class DcLogonEvent : EventBase
    {
        public LogonEventType Type { get; set; }
        public string TargetComputerName { get; set; }
        public string TargetComputerIp { get; set; }
        public string SourceComputerName { get; set; }
        public string SourceComputerIp { get; set; }
        /// <summary>
        /// Nullable, so it can be left unset as well as true or false.
        /// </summary>
        public bool? NonBusinessHours { get; set; }
        public bool IsSuccessful { get; set; }

        public override string ToString()
        {
            // Puts each field on its own tab-indented line; NonBusinessHours is not included.
            return $"\n\tTime: {Time}, \n\tEventSourceId: {EventSourceId}, \n\tType: {Type}, \n\tUserSid: {UserSid}, \n\tUserDomain: {UserDomain}, \n\tUserName: {UserName}, \n\tTargetComputerName: {TargetComputerName}, \n\tTargetComputerIp: {TargetComputerIp}, \n\tSourceComputerName: {SourceComputerName}, \n\tSourceComputerIp: {SourceComputerIp}, \n\tIsSuccessful: {IsSuccessful}";
        }
    }
}
