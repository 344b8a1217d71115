/*
 * Domain controller logon or logoff record with target and source computer names and addresses and
 * a success flag, added to the time and user fields of EventBase.
 */
namespace Lanletec.Core.Interchange.Events
{
    public enum LogonEventType
    {
        Logon,
        Logoff
    }

    public class DcLogonEvent : EventBase
    {
        public LogonEventType Type { get; set; }
        public string TargetComputerName { get; set; }
        public string TargetComputerIp { get; set; }
        public string SourceComputerName { get; set; }
        public string SourceComputerIp { get; set; }
        public bool IsSuccessful { get; set; }
    }
}
