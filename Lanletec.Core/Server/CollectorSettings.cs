/*
 * Holds one collector's settings, assigned once in the constructor and exposed read-only through
 * ICollectorSettings.
 */
using System;

namespace Lanletec.Core.Server
{
    public class CollectorSettings : ICollectorSettings
    {
        public CollectorSettings(string id, 
                                int maxEventsPerSession, 
                                TimeSpan interval, 
                                string[] excludes)
        {
            Id = id;
            MaxEventsPerSession = maxEventsPerSession;
            Interval = interval;
            // A null excludes argument becomes an empty array, so the constructor never leaves
            // Excludes null.
            Excludes = excludes ?? new string[0];
        }

        public string Id { get; private set; }
        public int MaxEventsPerSession { get; private set; }
        public TimeSpan Interval { get; private set; }

        public string[] Excludes
        {
            get;
            private set;
        }
    }
}
