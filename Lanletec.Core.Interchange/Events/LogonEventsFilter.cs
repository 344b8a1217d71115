/*
 * Query settings for domain controller logon events, on top of EventFilterBase. They add target
 * and source computer names and addresses, the logon or logoff type, a success flag and
 * OnlyLastLogons. Each string setter lower-cases non-empty values and stores null for empty ones.
 * ToString writes every field on one line, inherited ones included.
 */
using System.Globalization;

namespace Lanletec.Core.Interchange.Events
{
    public class LogonEventsFilter : EventFilterBase
    {
        private string _targetComputerName;
        private string _targetComputerIp;
        private string _sourceComputerName;
        private string _sourceComputerIp;

        public LogonEventsFilter()
        {
            // Defaults: a fixed early From, parsed with the invariant culture, and Take 100.
            From = System.DateTime.Parse("Feb 4 1984", CultureInfo.InvariantCulture);
            Take = 100;
        }

        public string TargetComputerName
        {
            get
            {
                return _targetComputerName;
            }
            set
            {
                _targetComputerName = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string TargetComputerIp
        {
            get
            {
                return _targetComputerIp;
            }
            set
            {
                // Addresses are lower-cased too: 'FE80::1' is stored as 'fe80::1', while an IPv4
                // address is unchanged.
                _targetComputerIp = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string SourceComputerName
        {
            get
            {
                return _sourceComputerName;
            }
            set
            {
                _sourceComputerName = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string SourceComputerIp
        {
            get
            {
                return _sourceComputerIp;
            }
            set
            {
                _sourceComputerIp = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }
        
        /// <summary>
        /// These three start null, which is distinct from an explicit Logon (value 0) or false.
        /// </summary>
        public LogonEventType? Type { get; set; }
        public bool? IsSuccessful { get; set; }

        public bool? OnlyLastLogons { get; set; }

        public override string ToString()
        {
            return string.Format(@"From: {0}, To: {1}, UserDomain: {2}, UserName: {3}, TargetComputerName: {4}, " +
                @"TargetComputerIp: {5}, SourceComputerName: {6}, SourceComputerIp: {7}, Type: {8}, IsSuccessful: {9}, OnlyLastLogons: {10}, " +
                @"Skip: {11}, Take: {12}",
                From, To, UserDomain, UserName, TargetComputerName, TargetComputerIp, SourceComputerName, SourceComputerIp,
                Type, IsSuccessful, OnlyLastLogons, Skip, Take);
        }
    }
}
