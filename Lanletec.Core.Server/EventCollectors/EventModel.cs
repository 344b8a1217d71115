/*
 * Reads typed fields from a Windows security event record on demand and picks the property index
 * by event ID, so one field name maps to different positions in different events. Nothing is
 * cached: each property read goes back to the wrapped record. Any property without a mapping for
 * the record's ID throws ArgumentException, so callers must read only the fields their event ID
 * supports, as the collector's converters do.
 */
namespace Lanletec.Core.Server.EventCollectors
{
    using System;
    using System.Security.Principal;
    using Lanletec.Core.Common;
    using Lanletec.Core.Internal;

    public class EventModel
    {
        private readonly IEventRecordWrapper _eventLogRecord;

        public EventModel(IEventRecordWrapper eventLogRecord)
        {
            _eventLogRecord = eventLogRecord;
        }

        public int Id => _eventLogRecord.Id;

        public string MachineName => _eventLogRecord.MachineName;

        /// <summary>
        /// Returned in UTC. A record without a creation time throws instead of getting a default,
        /// since the TGT pairing window compares these values.
        /// </summary>
        public DateTime Time
        {
            get
            {
                if (!_eventLogRecord.TimeCreated.HasValue)
                {
                    throw new ArgumentException($"Event '{_eventLogRecord.RecordId}' doesn't contain time property");
                }

                return _eventLogRecord.TimeCreated.Value.ToUniversalTime();
            }
        }

        /// <summary>
        /// Evaluated on the UTC time and recomputed on every read.
        /// </summary>
        public bool NonBuisenessHours => Utils.IsNonBuisenessHours(Time);

        /// <summary>
        /// Mapped for 4768 and 4779 (index 1) and 4647 (index 2); 4769 and 4771 throw, so the
        /// collector takes their domain from elsewhere.
        /// </summary>
        public string AccountDomain
        {
            get
            {
                switch (_eventLogRecord.Id)
                {
                    case 4768:
                    case 4779:
                        return (string)_eventLogRecord.Properties[1];
                    case 4647:
                        return (string)_eventLogRecord.Properties[2];
                    default:
                        throw new ArgumentException(string.Format("Unsupported event id '{0}'", _eventLogRecord.Id));
                }
            }
        }

        /// <summary>
        /// No mapping for 4769 or 4779. The cast requires the value at that index to be a
        /// SecurityIdentifier.
        /// </summary>
        public SecurityIdentifier AccountSid
        {
            get
            {
                switch (_eventLogRecord.Id)
                {
                    case 4768:
                        return (SecurityIdentifier)_eventLogRecord.Properties[2];
                    case 4771:
                        return (SecurityIdentifier)_eventLogRecord.Properties[1];
                    case 4647:
                        return (SecurityIdentifier)_eventLogRecord.Properties[0];
                    default:
                        throw new ArgumentException(string.Format("Unsupported event id '{0}'", _eventLogRecord.Id));
                }
            }
        }

        /// <summary>
        /// Works for every ID: 4647 keeps the name at index 1 and all others at 0. The raw value is
        /// normalized by Utils.GetAccountName before the cache keys and computer-account checks use
        /// it.
        /// </summary>
        public string AccountName
        {
            get
            {
                string accountName;
                switch (_eventLogRecord.Id)
                {
                    case 4647:
                        accountName = (string)_eventLogRecord.Properties[1];
                        break;
                    default:
                        accountName = (string)_eventLogRecord.Properties[0];
                        break;
                }

                return Utils.GetAccountName(accountName);
            }
        }

        /// <summary>
        /// 4647 has no mapping and throws, so the logoff converter never reads this property.
        /// </summary>
        public string SourceComputerIp
        {
            get
            {
                switch (_eventLogRecord.Id)
                {
                    case 4768:
                        return Utils.CleanComputerIp((string)_eventLogRecord.Properties[9]);
                    case 4769:
                    case 4771:
                        return Utils.CleanComputerIp((string)_eventLogRecord.Properties[6]);
                    case 4779:
                        return Utils.CleanComputerIp((string)_eventLogRecord.Properties[5]);
                    default:
                        throw new ArgumentException(string.Format("Unsupported event id '{0}'", _eventLogRecord.Id));
                }
            }
        }

        /// <summary>
        /// Only 4779 is mapped; every other ID throws.
        /// </summary>
        public string SourceComputerName
        {
            get
            {
                switch (_eventLogRecord.Id)
                {
                    case 4779:
                        return Utils.CleanComputerIp((string)_eventLogRecord.Properties[4]);
                    default:
                        throw new ArgumentException(string.Format("Unsupported event id '{0}'", _eventLogRecord.Id));
                }
            }
        }


        /// <summary>
        /// 4768 keeps it at index 3 and 4769 at index 2; other IDs throw.
        /// </summary>
        public string ServiceName
        {
            get
            {
                switch (_eventLogRecord.Id)
                {
                    case 4768:
                        return (string)_eventLogRecord.Properties[3];
                    case 4769:
                        return (string)_eventLogRecord.Properties[2];
                    default:
                        throw new ArgumentException(string.Format("Unsupported event id '{0}'", _eventLogRecord.Id));
                }
            }
        }
    }
}
