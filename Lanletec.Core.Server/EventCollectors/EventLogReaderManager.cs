using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Security.Principal;
using Lanletec.Core.Internal;

namespace Lanletec.Core.Server.EventCollectors
{
    /// <summary>
    /// Opens event log queries (local or remote, as the query's session says).
    /// </summary>
    public class EventLogReaderManager : IEventLogReaderManager
    {
        public IEventLogReader Open(EventLogQuery query)
        {
            return new EventLogReaderWrapper(new EventLogReader(query));
        }
    }

    public class EventLogReaderWrapper : IEventLogReader
    {
        private readonly EventLogReader _reader;

        public EventLogReaderWrapper(EventLogReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Null when the query has no more records.
        /// </summary>
        public IEventRecordWrapper ReadEvent()
        {
            var record = _reader.ReadEvent();
            return record == null ? null : new EventRecordWrapper(record);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }

    public class EventRecordWrapper : IEventRecordWrapper
    {
        private readonly EventRecord _record;

        public EventRecordWrapper(EventRecord record)
        {
            _record = record;
            // Read once: each value keeps the type the log gives it (SecurityIdentifier, string, number).
            Properties = record.Properties.Select(x => x.Value).ToList();
        }

        public int Id => _record.Id;

        public long? RecordId => _record.RecordId;

        public string MachineName => _record.MachineName;

        public SecurityIdentifier UserSid => _record.UserId;

        public DateTime? TimeCreated => _record.TimeCreated;

        public IList<object> Properties { get; private set; }

        public void Dispose()
        {
            _record.Dispose();
        }
    }
}
