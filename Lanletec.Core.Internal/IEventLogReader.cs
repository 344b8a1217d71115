/*
 * A reader is opened from an EventLogQuery and returns one wrapped record per ReadEvent call; each
 * reader is disposable.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;

namespace Lanletec.Core.Internal
{
    public interface IEventLogReader : IDisposable
    {
        IEventRecordWrapper ReadEvent();
    }
    public interface IEventLogReaderManager
    {
        IEventLogReader Open(EventLogQuery query);
    }
}
