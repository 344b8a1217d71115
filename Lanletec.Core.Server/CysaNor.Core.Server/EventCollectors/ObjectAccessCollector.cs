/*
 * Turns security log records with IDs 4663 and 4670 into ObjectAccessEvent objects for the
 * EventsCollector base class. The polling interval and the per-session event cap both come from
 * the collector settings entry whose Id is "objectaccesscollector". ProcessRecord dispatches on
 * the record ID, and AttemptToAccessAnObject filters the record, normalizes its domain and builds
 * the event. A null return yields no event for that record.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using NLog;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Principals;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Server;
using Lanletec.Core.Common;

namespace CysaNor.Core.Server.EventCollectors
{

    public class ObjectAccessCollector : EventsCollector
    {
        private readonly IPrincipalsManager _principalsManager;

        /// <summary>
        /// Single is called twice on the same collection; it throws if the "objectaccesscollector"
        /// entry is missing or appears more than once, so construction fails before the base is set
        /// up.
        /// </summary>
        public ObjectAccessCollector(IEventPublisher eventPublisher, ISettingsManager settingsManager,
                                     IDatabaseManager databaseManager, IPrincipalsManager principalsManager, IAdManager adManager, ITaskManager taskManager,
                                     IEventLogReaderManager eventLogReaderManager, ILicenseManager licenseManager)
            : base(LogManager.GetCurrentClassLogger(), eventPublisher, settingsManager, databaseManager, adManager, taskManager,
                eventLogReaderManager, licenseManager, settingsManager.Collectors.Single(x => x.Id == "objectaccesscollector").Interval, settingsManager.Collectors.Single(x => x.Id == "objectaccesscollector").MaxEventsPerSession)
        {
            _principalsManager = principalsManager;
        }

        
        /// <summary>
        /// Called by the base collector for each record read; the event ID decides which builder
        /// runs.
        /// </summary>
        protected override EventBase ProcessRecord(IEventRecordWrapper eventLogRecord)
        {
            switch (eventLogRecord.Id)
            {
                case 4663:
                case 4670:
                    return AttemptToAccessAnObject(eventLogRecord);

                // Only reached if the query returns IDs outside GetEventIdsToCollect; the record
                // is skipped and not counted.
                default:
                    Logger.Error("Unsupported event id '{0}'", eventLogRecord.Id);
                    return null;
            }
        }

        /// <summary>
        /// Returns null for computer accounts and for 4663 reads whose mask is exactly 0x40000 or
        /// 0x80000. Masks that combine these bits with others, such as 0xC0000, are still kept.
        /// </summary>
        private EventBase AttemptToAccessAnObject(IEventRecordWrapper eventLogRecord)
        {
            var ev = new EventModel(eventLogRecord);
            // Computer accounts are dropped before any other field is read.
            if (ev.AccountName.IsComputerAccount())
                return null;

            // Plain descriptor reads on 4663 are routine and dropped; 4670 records are always
            // kept.
            if (
                ev.Id == 4663
            && (ev.AccessMask == 0x40000               /* 4663: Query dacl */
            || ev.AccessMask == 0x80000))              /* 4663: Query sacl */
                return null;
            // The domain starts as the value from the record and is only replaced by a non-null
            // DNS name returned from the principals manager.
            string domain = ev.AccountDomain;
            // NetBIOS domain names are swapped for the DNS name when one is known, otherwise kept
            // as is.
            if (Lanletec.Core.Common.Utils.IsNetbiosDomainName(domain))
            {
                var fullDomainName = _principalsManager.GetDnsDomainNameByNetbios(domain);
                if (fullDomainName != null)
                    domain = fullDomainName;
            }
            // IsSuccessful is always true because both handled IDs are built here without checking
            // an outcome; EventSourceId and Server are inherited values, not read from the record.
            return new ObjectAccessEvent
            {
                EventSourceId = EventSourceId,
                Time = ev.Time,
                UserSid = ev.AccountSid.ToString(),
                UserName = ev.AccountName,
                UserDomain = domain,
                Source = ev.ProcessName,
                Name = ev.Name,
                Server = Server,
                AccessMask = ev.AccessMask,
                OldSd = ev.OldSd,
                NewSd = ev.NewSd,
                NonBusinessHours = ev.NonBuisenessHours,
                IsSuccessful = true,
            };
        }

        protected override int[] GetEventIdsToCollect()
        {
            // Must match the IDs ProcessRecord handles, since these also build the log query
            // filter.
            return new int[] { 4663, 4670 };
        }

        /// <summary>
        /// The base class uses this product name when it checks the license.
        /// </summary>
        protected override string GetLicensedProductName()
        {
            return "CysaNor File System Auditor";
        }
    }
}
