/*
 * Query settings for object access events. They add object name, source, server, object type,
 * access mask and success flag to the user, time and paging fields of EventFilterBase. String
 * fields are lower-cased, and empty strings become null. The value-type fields are nullable, so
 * each stays null until assigned.
 */
using System.Globalization;

namespace Lanletec.Core.Interchange.Events
{
    public class AccessEventsFilter : EventFilterBase
    {
        private string _source;
        private string _name;
        private string _server;

        public AccessEventsFilter()
        {
            // Defaults: From is a fixed early date, parsed with the invariant culture so it reads
            // the same under any locale. Take is 100, and Skip stays 0.
            From = System.DateTime.Parse("Feb 4 1984", CultureInfo.InvariantCulture);
            Take = 100;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // 'Report.TXT' is stored as 'report.txt', while '' and null both store null, so
                // readers need to test only for null.
                _name = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = !string.IsNullOrEmpty(value) ? value.ToLower() : null;
            }
        }

        public ObjectTypes? Type { get; set; }
        public int? AccessMask { get; set; }
        public bool? IsSuccessful { get; set; }

        public override string ToString()
        {
            return string.Format(@"Take: {0}, Skip: {1}, IsSuccessful: {2}, AccessMask: {3}, Type: {4}, Server: {5}, Source: {6}, " +
                @"Name: {7}, UserName: {8}, UserDomain: {9}, To: {10}, From: {11}",
                Take, Skip, IsSuccessful, AccessMask, Type, Server, Source, Name, UserName, 
                UserDomain, To, From);
        }
    }
}
