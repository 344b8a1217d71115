/*
 * Wraps one Security log record and exposes its fields by fixed position in the record's property
 * list, casting each value to the expected type. Time comes back in UTC and throws when the record
 * has no creation time, and the non-business-hours flag is evaluated on that UTC value.
 * AccessMask, OldSd and NewSd depend on the event id: a 4663 record carries the mask itself, while
 * a 4670 record carries old and new descriptor strings from which a mask is chosen.
 */
using System;
using System.Security.Principal;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;

namespace CysaNor.Core.Server.EventCollectors
{
    public class EventModel
    {
        /// <summary>
        /// Every getter reads from this record on each access, so nothing is cached and each call
        /// re-reads and re-casts the stored property.
        /// </summary>
        private readonly IEventRecordWrapper _eventLogRecord;

        public EventModel(IEventRecordWrapper eventLogRecord)
        {
            _eventLogRecord = eventLogRecord;
        }

        /// <summary>
        /// Id
        /// </summary>
        public int Id
        {
            get
            {
               return _eventLogRecord.Id;
            }
        }

        /// <summary>
        /// Time
        /// </summary>
        public DateTime Time
        {
            get
            {
                // Throws instead of returning a default, so reading Time or NonBuisenessHours on a
                // record without a timestamp raises an exception whose message names the record
                // id.
                if (!_eventLogRecord.TimeCreated.HasValue)
                    throw new ArgumentException(string.Format("Event '{0}' doesn't contain time property", _eventLogRecord.RecordId));

                return _eventLogRecord.TimeCreated.Value.ToUniversalTime();
            }
        }

        /// <summary>
        /// NonBusiness
        /// </summary>
        public bool NonBuisenessHours
        {
            get
            {
                return this.Time.IsNonBuisenessHours();
            }
        }

        /// <summary>
        /// AccountSid
        /// </summary>
        public SecurityIdentifier AccountSid
        {
            get
            {
                return (SecurityIdentifier) _eventLogRecord.Properties[0];
            }
        }

        /// <summary>
        /// AccountDomain
        /// </summary>
        public string AccountDomain
        {
            get
            {
                return (string)_eventLogRecord.Properties[2];
               
            }
        }

        /// <summary>
        /// AccountName
        /// </summary>
        public string AccountName
        {
            get
            {
                // Position 1 holds the stored name, which is passed through Utils.GetAccountName
                // rather than returned as it is.
                var accountName = (string)_eventLogRecord.Properties[1];
                
                return Utils.GetAccountName((accountName));
            }
        }

        /// <summary>
        /// File Name
        /// </summary>
        public string Name
        {
            get
            {
                //ObjectName exposed as string in EventData
                //[6]

                return (string)_eventLogRecord.Properties[6];
            }
        }

        /// <summary>
        /// ProcessName
        /// </summary>
        public string ProcessName
        {
            get
            {
                //ProcessName exposed as string in EventData
                //[11]

                return (string)_eventLogRecord.Properties[11];
            }
        }

        /// <summary>
        /// Operation type
        /// </summary>
        public int AccessMask
        {
            get
            {
                // For 4663 the mask is read as an int from position 9 and returned unchanged.
                if (_eventLogRecord.Id == 4663)
                    return (int) _eventLogRecord.Properties[9];

                // Otherwise the mask is picked from the descriptors: 0x80000 if either string
                // starts with "O:", else 0x40000; for an id other than 4670 both strings are
                // empty, so the result is 0x40000.
                return this.OldSd.StartsWith("O:") || this.NewSd.StartsWith("O:") ? 0x80000 : 0x40000;
            }
        }

        public string OldSd
        {
            get
            {
                // Positions 8 and 9 of a 4670 record hold the old and new descriptors; any other
                // id yields an empty string rather than null, so StartsWith in AccessMask always
                // has a string to test.
                if (_eventLogRecord.Id == 4670)
                    return (string) _eventLogRecord.Properties[8];

                return string.Empty;
            }
        }

        public string NewSd
        {
            get
            {
                if (_eventLogRecord.Id == 4670)
                    return (string) _eventLogRecord.Properties[9];

                return string.Empty;
            }
        }
    }
}
