/*
 * Logon event row that extends BaseEvent with logon type, target and source computer names and
 * IPs, a success flag and a nullable NonBusinessHours flag. The four computer setters follow
 * BaseEvent's rule: null becomes "N/A" and the value is lowercased.
 */
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Server.Database.Persistent
{
    public class DcLogonEvent : BaseEvent
    {
        public LogonEventType Type { get; set; }

        private string _targetComputerName;
        public string TargetComputerName
        {
            get { return _targetComputerName; }
            set
            {
                value = value ?? "N/A";
                _targetComputerName = value.ToLower();
            }
        }

        private string _targetComputerIp;
        public string TargetComputerIp
        {
            get { return _targetComputerIp; }
            set
            {
                value = value ?? "N/A";
                _targetComputerIp = value.ToLower();
            }
        }

        private string _sourceComputerName;
        public string SourceComputerName
        {
            get { return _sourceComputerName; }
            set
            {
                value = value ?? "N/A";
                _sourceComputerName = value.ToLower();
            }
        }

        private string _sourceComputerIp;
        public string SourceComputerIp
        {
            get { return _sourceComputerIp; }
            set
            {
                value = value ?? "N/A";
                _sourceComputerIp = value.ToLower();
            }
        }

        public bool? NonBusinessHours { get; set; }

        public bool IsSuccessful { get; set; }
    }
}
