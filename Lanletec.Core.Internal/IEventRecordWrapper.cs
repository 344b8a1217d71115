/*
 * Disposable view of an event log record: its id, machine name, user SID and property values.
 * RecordId and TimeCreated are nullable.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Lanletec.Core.Internal
{
    public interface IEventRecordWrapper : IDisposable
    {
        int Id { get; }
        long? RecordId { get; }
        string MachineName { get; }
        SecurityIdentifier UserSid { get; }
        DateTime? TimeCreated { get; }
        IList<object> Properties { get; }
    }
}
