/*
 * Base for periodic collectors that pull selected Security log events from a remote server and
 * publish them. Start loads the stored collector row for EventSourceId and CollectorId, so those
 * and Server must be set first, then schedules WorkThread at the configured interval; Stop cancels
 * that task. Each pass queries events strictly after LastSync, turns each record into an event
 * through the derived ProcessRecord, publishes it, and checkpoints the last published time through
 * UpdateCollector, which writes the database row and then LastSync and LastErrorMessage. Derived
 * classes supply the event ids, the record conversion and the licensed product name.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Server;

namespace CysaNor.Core.Server.EventCollectors
{
    public abstract class EventsCollector: IEventCollectorManager
    {
        private readonly IEventPublisher _eventPublisher;
        private readonly ISettingsManager _settingsManager;
        private readonly IDatabaseManager _databaseManager;
        private readonly IAdManager _adManager;
        private readonly ITaskManager _taskManager;
        private readonly IEventLogReaderManager _eventLogReaderManager;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Delay between passes, handed to the task manager in Start.
        /// </summary>
        private readonly TimeSpan _interval;
        /// <summary>
        /// Publish limit for every pass after the first; the first pass uses
        /// InitialSyncMaxEventsPerSessionLimit instead.
        /// </summary>
        private readonly int _maxEventsPerSession;
        /// <summary>
        /// Created in Start; WorkThread polls its IsCanceled flag and Stop passes it to CancelTask.
        /// </summary>
        private RepeatTask _syncTask;
        private bool _initialSync;
        // For safety measure
        private const int InitialSyncMaxEventsPerSessionLimit = 10000;
        /// <summary>
        /// Connection domain and user name, filled by SetCredentials on the first pass and reused
        /// by later passes.
        /// </summary>
        private string _domain;
        private string _usename;

        public Logger Logger { get; private set; }
        /// <summary>
        /// Time of the last published event in UTC, used as the exclusive lower bound of the next
        /// query.
        /// </summary>
        public DateTime LastSync { get; private set; }
        public string LastErrorMessage { get; private set; }
        public string Server { get; set; }
        public long EventSourceId { get; set; }
        public long CollectorId { get; set; }

        protected EventsCollector(Logger logger, IEventPublisher eventPublisher, ISettingsManager settingsManager,
            IDatabaseManager databaseManager, IAdManager adManager, ITaskManager taskManager,
            IEventLogReaderManager eventLogReaderManager, ILicenseManager licenseManager,
            TimeSpan interval, int maxEventsPerSession)
        {
            Logger = logger ?? LogManager.GetCurrentClassLogger();
            _eventPublisher = eventPublisher;
            _settingsManager = settingsManager;
            _databaseManager = databaseManager;
            _adManager = adManager;
            _taskManager = taskManager;
            _eventLogReaderManager = eventLogReaderManager;
            _licenseManager = licenseManager;
            _interval = interval;
            _maxEventsPerSession = maxEventsPerSession;
        }

        public void Start()
        {
            Logger.Debug("Collector '{0}' for event source '{1}' started", this.CollectorId, this.EventSourceId);

            EventCollector collector = _databaseManager.GetEventSourceCollector(this.EventSourceId, this.CollectorId);
            if (collector == null)
                throw new Exception(string.Format("Can't find collector '{0}'", this.CollectorId));

            this.LastSync = collector.LastSync.ToUniversalTime();
            this.LastErrorMessage = collector.ErrorMessage;
            // A collector with no stored sync time has never run, so its first pass reads with the
            // larger initial limit. The stored value is tested: west of UTC, ToUniversalTime moves
            // the empty one.
            this._initialSync = collector.LastSync == default(DateTime);

            _syncTask = new RepeatTask(this.WorkThread);
            _taskManager.RunPeriodicTask(_syncTask, _interval);
        }

        public void Stop()
        {
            // Cancellation is only observed between records inside WorkThread, so a pass in
            // progress finishes its current record first.
            _taskManager.CancelTask(this._syncTask);
        }

        protected abstract EventBase ProcessRecord(IEventRecordWrapper eventLogRecord);

        protected abstract int[] GetEventIdsToCollect();

        protected abstract string GetLicensedProductName();

        private void WorkThread()
        {
            Logger.Debug("Event collector '{0}' for event source '{1}' trying to grab new events after '{2}'", this.CollectorId, this.EventSourceId, this.LastSync);

            // Runs before the session is built because the session needs the domain and name; the
            // password, by contrast, is read from settings on each pass.
            this.SetCredentials();

            int eventsCount = 0;

            // The last stored event's time, so the strict ">" in the query does not re-read that
            // event; the format keeps the log's full precision and the "Z" marks it as UTC.
            var syncTime = this.LastSync; // exclusive

            string syncTimeString = syncTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");

            Logger.Debug("Server '{0}', user domain '{1}' and name '{2}', sync time '{3}'", Server, _domain, _usename, syncTimeString);

            // Example: ids 4663 and 4670 after time S give *[System[((EventID=4663) or
            // (EventID=4670)) and (TimeCreated/@SystemTime > "SZ")]].
            EventLogQuery query =
                new EventLogQuery("Security", PathType.LogName, "*[System[" +
                                                                 EventIdsToSearchQuery(this.GetEventIdsToCollect()) +
                                                                 " and (TimeCreated/@SystemTime > \"" + syncTimeString + "Z\")]]");

            query.Session = new EventLogSession(this.Server, _domain, _usename, _settingsManager.AdminPassword, SessionAuthentication.Default);

            EventBase lastEvent = null;

            try
            {
                // A missing license skips the checks; a failing one throws into the catch below,
                // so its message becomes the stored error and no events are read.
                var license = _licenseManager.Get(GetLicensedProductName());
                if (license != null)
                    CheckLicense(license);

                int maxEventsPerSession = this._initialSync ? InitialSyncMaxEventsPerSessionLimit : this._maxEventsPerSession;

                using (var reader = _eventLogReaderManager.Open(query))
                {
                    var eventLog = reader.ReadEvent();
                    // The limit ends a session only before a record of a later time than the last
                    // published event, as the next session reads after that time.
                    while (eventLog != null && (eventsCount < maxEventsPerSession || lastEvent != null && eventLog.TimeCreated?.ToUniversalTime() == lastEvent.Time))
                    {
                        Logger.Trace("Trying to process event '{0}' created '{1}'", eventLog.Id, eventLog.TimeCreated);

                        // Processing comes before the cancel check, so a record processed on a
                        // canceled pass is dropped without being published.
                        var eventBase = ProcessRecord(eventLog);

                        // Checked after each record so Stop takes effect within one event, or the
                        // rest of the last published event's time; returning still runs the
                        // finally block, which saves the last published time.
                        if (this._syncTask.IsCanceled && !(lastEvent != null && eventLog.TimeCreated?.ToUniversalTime() == lastEvent.Time))
                        {
                            Logger.Debug("Task canceled, stop event getting");
                            return;
                        }

                        // Only published events advance lastEvent and the count, so records that
                        // ProcessRecord maps to null or that Publish rejects don't count toward
                        // the limit.
                        if (eventBase != null && _eventPublisher.Publish(eventBase))
                        {
                            lastEvent = eventBase;

                            // The count is tested before it is incremented, so checkpoints land on
                            // the 1st, 101st, 201st published event, and a pass that fails later
                            // still has its progress stored up to the last checkpoint.
                            if (eventsCount % 100 == 0)
                                this.UpdateCollector(lastEvent.Time, string.Empty);

                            eventsCount++;
                        }
                        eventLog = reader.ReadEvent();
                    }
                }

                // A completed pass clears any stored error; a null message loaded from the
                // database also differs from string.Empty and is cleared here.
                if (this.LastErrorMessage != string.Empty)
                    this.UpdateCollector(this.LastSync, string.Empty);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex, "Can't read remote event logs for event source '{0}'", this.EventSourceId);

                // An exception whose type name is AssertFailedException is rethrown; any other is
                // logged and stored as the collector's error.
                if (ex.GetType().Name == "AssertFailedException")
                    throw;

                // Writes only when the message changes, so a repeating failure costs one database
                // update rather than one per pass; LastSync is written back unchanged.
                if (this.LastErrorMessage != ex.Message)
                    this.UpdateCollector(this.LastSync, ex.Message);
            }
            finally
            {
                // Cleared whether the pass succeeded or failed, so only the first pass after Start
                // can use the larger limit.
                this._initialSync = false;

                // Stores progress made since the last every-hundred checkpoint, keeping whatever
                // error message the catch may have set.
                if (lastEvent != null && this.LastSync != lastEvent.Time)
                    this.UpdateCollector(lastEvent.Time, this.LastErrorMessage);

                query.Session.Dispose();

                Logger.Debug("Event collector '{0}' for event source '{1}' grabbed '{2}' events, new sync time '{3}'", this.CollectorId, this.EventSourceId, eventsCount, this.LastSync);
            }
        }

        private void CheckLicense(LicenseInfo license)
        {
            // Checked in this order, so an expired license reports expiry even if it is also
            // exceeded or invalid.
            if (license.State == LicenseState.Expired)
                throw new Exception("The product license has expired and must be renewed.");

            if (license.Exceeded)
                throw new Exception("You have exceeded the number of monitored computers allowed with this license.");

            if (license.State == LicenseState.Invalid)
                throw new Exception(license.Error);
        }

        private void SetCredentials()
        {
            // The domain comes from the admin account name first; the machine's network domain is
            // the fallback when that yields nothing.
            if (string.IsNullOrEmpty(_domain))
                _domain = Lanletec.Core.Common.Utils.GetAccountDomain(_settingsManager.AdminName);

            // For some Domain Joined machines account from UPN format with no UPN suffix but with server domain!?
            if (string.IsNullOrEmpty(_domain))
            {
                Logger.Debug("User domain empty");
                _domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }

            if (string.IsNullOrEmpty(_usename))
                _usename = Lanletec.Core.Common.Utils.GetAccountName(_settingsManager.AdminName);
        }

        private void UpdateCollector(DateTime lastSyncTime, string errorMessage)
        {
            // Re-reads the row so only LastSync and ErrorMessage change; the in-memory properties
            // are set only after the database update returns, so a failed write leaves them as
            // they were.
            EventCollector collector = _databaseManager.GetEventSourceCollector(this.EventSourceId, this.CollectorId);
            collector.LastSync = lastSyncTime;
            collector.ErrorMessage = errorMessage;
            _databaseManager.UpdateEventSourceCollector(this.EventSourceId, this.CollectorId, collector);

            this.LastErrorMessage = errorMessage;
            this.LastSync = lastSyncTime;
        }

        public static string EventIdsToSearchQuery(int[] ids)
        {
            string res = "";
            // Example: [4663] gives (EventID=4663), and [4663, 4670] gives ((EventID=4663) or
            // (EventID=4670)), where the outer parentheses keep the or-group together against the
            // and that follows it in the query.
            for (int i = 0; i < ids.Count(); i++)
            {
                res += "(EventID=" + ids[i] + ")";
                if (i != ids.Count() - 1)
                    res += " or ";
            }
            if (ids.Count() > 1)
                res = "(" + res + ")";
            return res;
        }
    }
}
