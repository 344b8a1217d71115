/*
 * Read-only contract for a collector's id, per-session event cap, interval and excludes.
 */
using System;

namespace Lanletec.Core.Server
{
    public interface ICollectorSettings
    {
        string Id { get; }
        int MaxEventsPerSession { get; }
        TimeSpan Interval { get; }
        string[] Excludes { get; }

    }
}
