/*
 * Turns domain controller security log records into logon and logoff events. The base collector
 * reads records with the IDs from GetEventIdsToCollect and passes each one to ProcessRecord.
 * ProcessRecord routes by event ID to a converter, which wraps the record in an EventModel and
 * either builds a DcLogonEvent or returns null to skip it. A successful logon needs two records: a
 * Kerberos TGT request (4768) is cached in the shared TgtEventsBag and later claimed by a service
 * ticket request (4769) for the same account and source IP, so each 4768 must be processed before
 * its 4769 partner. All four converters skip computer accounts.
 */
namespace Lanletec.Core.Server.EventCollectors
{
    using System;
    using System.Linq;
    using Interchange.Events;
    using Interchange.Principals;
    using NLog;
    using CysaNor.Core.Server.EventCollectors;
    using Lanletec.Core.Common;
    using Lanletec.Core.Internal;
    using Lanletec.Core.Internal.AD;
    using Lanletec.Core.Internal.Database;
    using Lanletec.Core.Internal.Events;
    using Lanletec.Core.Internal.Managers;
    using DcLogonEvent = Lanletec.Core.Internal.Events.DcLogonEvent;
    using EventBase = Lanletec.Core.Internal.Events.EventBase;

    public class DcLogonsCollector : EventsCollector
    {
        private readonly IPrincipalsManager _principalsManager;
        /// <summary>
        /// Pending TGT requests live here between ProcessRecord calls for as long as the collector
        /// exists, so a 4768 and its 4769 can be paired even when handled in separate calls.
        /// </summary>
        private readonly TgtEventsBag _tgtEventsBag;

        /// <summary>
        /// Interval and per-session event cap come from the collector settings entry with ID
        /// dclogonscollector; Single throws InvalidOperationException if that entry is missing or
        /// appears more than once, so construction fails.
        /// </summary>
        public DcLogonsCollector(IEventPublisher eventPublisher, ISettingsManager settingsManager, IDatabaseManager databaseManager,
            IPrincipalsManager principalsManager, IAdManager adManager, ITaskManager taskManager, IEventLogReaderManager eventLogReaderManager, ILicenseManager licenseManager)
            : base(LogManager.GetCurrentClassLogger(), eventPublisher, settingsManager, databaseManager, adManager, taskManager, eventLogReaderManager, licenseManager,
            settingsManager.Collectors.Single(x => x.Id == "dclogonscollector").Interval,
            settingsManager.Collectors.Single(x => x.Id == "dclogonscollector").MaxEventsPerSession)
        {
            _principalsManager = principalsManager;
            _tgtEventsBag = new TgtEventsBag();
        }

        /// <summary>
        /// A null result means the record produces no event. An ID not handled here is logged as an
        /// error and skipped.
        /// </summary>
        protected override Core.Internal.Events.EventBase ProcessRecord(IEventRecordWrapper eventLogRecord)
        {
            switch (eventLogRecord.Id)
            {
                case 4768:
                    return ProcessKerberosAuthenticationTicketRequested(eventLogRecord);
                case 4769:
                    return ProcessKerberosServiceTicketRequested(eventLogRecord);
                case 4771:
                    return ProcessPreAuthenticationFailed(eventLogRecord);
                case 4647:
                    return ProcessUserInitiatedLogoff(eventLogRecord);
                case 4779:
                    return ProcessSessionDisconnected(eventLogRecord);
                default:
                    Logger.Error("Unsupported event id '{0}'", eventLogRecord.Id);
                    return null;
            }
        }

        /// <summary>
        /// These five IDs must stay in step with the cases in ProcessRecord and with the IDs that
        /// EventModel's properties accept.
        /// </summary>
        protected override int[] GetEventIdsToCollect()
        {
            return new int[] { 4768, 4769, 4771, 4647, 4779 };
        }

        protected override string GetLicensedProductName()
        {
            return "CysaNor Logon Reporter";
        }

        #region Process event methods

        private EventBase ProcessUserInitiatedLogoff(IEventRecordWrapper eventLogRecord)
        {
            return ConvertEventLogRecordToUserLogoff(new EventModel(eventLogRecord));
        }

        private EventBase ProcessSessionDisconnected(IEventRecordWrapper eventLogRecord)
        {
            return ConvertEventLogRecordToUserDisconnect(new EventModel(eventLogRecord));
        }

        private EventBase ProcessKerberosAuthenticationTicketRequested(IEventRecordWrapper eventLogRecord)
        {
            return ConvertEventLogRecordToDcSuccessfulLogon(new EventModel(eventLogRecord));
        }

        /// <summary>
        /// Both ticket events share one converter, which tells them apart by model.Id.
        /// </summary>
        private EventBase ProcessKerberosServiceTicketRequested(IEventRecordWrapper eventLogRecord)
        {
            return ConvertEventLogRecordToDcSuccessfulLogon(new EventModel(eventLogRecord));
        }

        private EventBase ProcessPreAuthenticationFailed(IEventRecordWrapper eventLogRecord)
        {
            return ConvertEventLogRecordToDcUnsuccessfulLogon(new EventModel(eventLogRecord));
        }

        #endregion

        #region Convert methods

        /// <summary>
        /// A failed pre-authentication (4771) becomes an unsuccessful logon. EventModel has no
        /// domain mapping for 4771, so the domain comes from the directory user looked up by SID
        /// and is null when no user is found. For a localhost source IP the name lookup is skipped
        /// and the source name stays null.
        /// </summary>
        private EventBase ConvertEventLogRecordToDcUnsuccessfulLogon(EventModel model)
        {
            if (Utils.IsComputerAccount(model.AccountName))
            {
                return null;
            }

            var computerIp = model.SourceComputerIp;
            var computerName = Utils.IsLocalHostIp(computerIp) ? null : _principalsManager.GetShortComputerNameByIp(computerIp);
            var user = _principalsManager.GetUserBySid(model.AccountSid);

            return new DcLogonEvent
            {
                EventSourceId = EventSourceId,
                Type = LogonEventType.Logon,
                Time = model.Time,
                UserSid = model.AccountSid.ToString(),
                UserName = model.AccountName,
                UserDomain = user?.Domain,
                SourceComputerIp = computerIp,
                SourceComputerName = computerName,
                NonBusinessHours = model.NonBuisenessHours,
                IsSuccessful = false
            };
        }

        /// <summary>
        /// Pairs a service ticket request with an earlier TGT request for the same account and
        /// source IP to produce a successful logon; every other path returns null.
        /// </summary>
        private DcLogonEvent ConvertEventLogRecordToDcSuccessfulLogon(EventModel model)
        {
            if (Utils.IsComputerAccount(model.AccountName))
            {
                return null;
            }

            // Fist add event 4768 to cache
            if (model.Id == 4768)
            {
                // A TGT request alone yields no event; it is cached under its account name and
                // source IP until a matching 4769 arrives, and a later 4768 for the same pair
                // replaces it.
                _tgtEventsBag.Push(model);
                return null;
            }

            // Early exit when no TGT is cached, so the key lookup below is skipped.
            if (_tgtEventsBag.IsEmpty())
            {
                return null;
            }

            // Then find it in cache by id 4768
            var event4768Model = _tgtEventsBag.Pop(model.AccountName, model.SourceComputerIp);
            if (event4768Model == null)
            {
                return null;
            }

            // Only a service ticket within 10 seconds after its TGT counts: a TGT at 10:00:00 and
            // a ticket at 10:00:07 give 7 s and pass, while a ticket at 10:00:12 gives 12 s and is
            // dropped. A ticket timed before its TGT gives a negative span and also passes.
            if (model.Time - event4768Model.Time > TimeSpan.FromSeconds(10))
            {
                return null;
            }

            // Only tickets for service names ending in $, the form used by computer accounts, are
            // kept, because the target computer is derived from that name below.
            if (!model.ServiceName.EndsWith("$"))
            {
                return null;
            }

            var computerName = Utils.GetComputerNameFromServiceName(model.ServiceName);
            var computerIpByName = _principalsManager.GetComputerIpByName(computerName);
            string sourceComputerIp;
            string sourceComputerName;
            // When the client address is localhost, the source is taken to be the target computer
            // itself, using the name and IP found from the service name.
            if (Utils.IsLocalHostIp(model.SourceComputerIp))
            {
                sourceComputerIp = computerIpByName;
                sourceComputerName = computerName;
            }
            else
            {
                sourceComputerIp = model.SourceComputerIp;
                sourceComputerName = _principalsManager.GetShortComputerNameByIp(sourceComputerIp);
            }

            // Domain and SID come from the TGT record, because EventModel maps neither for 4769. A
            // NetBIOS domain is replaced by its DNS name when the lookup returns one and is
            // otherwise kept as is.
            var domainToUse = event4768Model.AccountDomain;

            if (Utils.IsNetbiosDomainName(domainToUse))
            {
                var dnsName = _principalsManager.GetDnsDomainNameByNetbios(domainToUse);
                if(dnsName != null)
                {
                    domainToUse = dnsName;
                }
            }

            return new DcLogonEvent
            {
                EventSourceId = EventSourceId,
                Type = LogonEventType.Logon,
                Time = model.Time,
                UserSid = event4768Model.AccountSid.ToString(),
                UserName = event4768Model.AccountName,
                UserDomain = domainToUse,
                SourceComputerIp = sourceComputerIp,
                SourceComputerName = sourceComputerName,
                TargetComputerIp = computerIpByName,
                TargetComputerName = computerName,
                NonBusinessHours = model.NonBuisenessHours,
                IsSuccessful = true,
            };
        }

        /// <summary>
        /// A user-initiated logoff (4647) becomes a logoff on the computer that logged it.
        /// EventModel maps no source IP for 4647, so only the target fields are set.
        /// </summary>
        private EventBase ConvertEventLogRecordToUserLogoff(EventModel model)
        {
            if (Utils.IsComputerAccount(model.AccountName))
            {
                return null;
            }

            // Check for domain suffix and remove it
            var computerName = Utils.GetShortComputerName(model.MachineName);
            var computerIpByName = _principalsManager.GetComputerIpByName(computerName);

            var domainToUse = model.AccountDomain;

            if (Utils.IsNetbiosDomainName(domainToUse))
            {
                var dnsName = _principalsManager.GetDnsDomainNameByNetbios(domainToUse);
                if (dnsName != null)
                {
                    domainToUse = dnsName;
                }
            }

            return new DcLogonEvent
            {
                EventSourceId = EventSourceId,
                Type = LogonEventType.Logoff,
                Time = model.Time,
                UserSid = model.AccountSid.ToString(),
                UserName = model.AccountName,
                UserDomain = domainToUse,
                TargetComputerIp = computerIpByName,
                TargetComputerName = computerName,
                NonBusinessHours = model.NonBuisenessHours,
                IsSuccessful = true,
            };
        }

        /// <summary>
        /// A session disconnect (4779) is reported as a logoff. EventModel maps no SID for 4779, so
        /// the SID is resolved from the account name and is null when no user matches.
        /// </summary>
        private EventBase ConvertEventLogRecordToUserDisconnect(EventModel model)
        {
            if (Utils.IsComputerAccount(model.AccountName))
            {
                return null;
            }

            var computerName = Utils.GetShortComputerName(model.MachineName);
            var computerIpByName = _principalsManager.GetComputerIpByName(computerName);

            string sourceComputerIp;
            string sourceComputerName;
            // Same localhost substitution as for logons; otherwise the client name is read from
            // the record and shortened.
            if (Utils.IsLocalHostIp(model.SourceComputerIp))
            {
                sourceComputerIp = computerIpByName;
                sourceComputerName = computerName;
            }
            else
            {
                sourceComputerIp = model.SourceComputerIp;
                sourceComputerName = Utils.GetShortComputerName(model.SourceComputerName);
            }

            var userByName = _principalsManager.GetUserByName(model.AccountName);

            var domainToUse = model.AccountDomain;

            if (Utils.IsNetbiosDomainName(domainToUse))
            {
                var dnsName = _principalsManager.GetDnsDomainNameByNetbios(domainToUse);
                if (dnsName != null)
                {
                    domainToUse = dnsName;
                }
            }

            return new DcLogonEvent
            {
                EventSourceId = EventSourceId,
                Type = LogonEventType.Logoff,
                Time = model.Time,
                UserSid = userByName?.Sid,
                UserName = model.AccountName,
                UserDomain = domainToUse,
                SourceComputerIp = sourceComputerIp,
                SourceComputerName = sourceComputerName,
                TargetComputerIp = computerIpByName,
                TargetComputerName = computerName,
                NonBusinessHours = model.NonBuisenessHours,
                IsSuccessful = true
            };
        }

        #endregion

    }
}
