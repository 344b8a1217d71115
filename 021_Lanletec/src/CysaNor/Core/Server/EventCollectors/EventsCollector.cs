namespace CysaNor.Core.Server.EventCollectors
{
    using System;
    using System.Diagnostics.Eventing.Reader;
    using System.Linq;
    using System.Net.NetworkInformation;
    using Lanletec.Core.Interchange.EventSources;
    using Lanletec.Core.Interchange.License;
    using NLog;
    using Lanletec.Core.Common;
    using Lanletec.Core.Internal;
    using Lanletec.Core.Internal.AD;
    using Lanletec.Core.Internal.Database;
    using Lanletec.Core.Internal.EventCollectors;
    using Lanletec.Core.Internal.Events;
    using Lanletec.Core.Internal.Managers;
    using Lanletec.Core.Server;

    public abstract class EventsCollector : IEventCollectorManager
    {
        // For safety measure
        private const int InitialSyncMaxEventsPerSessionLimit = 10000;

        private readonly IEventPublisher _eventPublisher;
        private readonly ISettingsManager _settingsManager;
        private readonly IDatabaseManager _databaseManager;
        private readonly IAdManager _adManager;
        private readonly ITaskManager _taskManager;
        private readonly IEventLogReaderManager _eventLogReaderManager;
        private readonly ILicenseManager _licenseManager;
        private readonly TimeSpan _interval;
        private readonly int _maxEventsPerSession;

        private string _domain;
        private string _usename;
        private RepeatTask _syncTask;
        private bool _initialSync;

        public Logger Logger { get; private set; }

        public DateTime LastSync { get; private set; }

        public string LastErrorMessage { get; private set; }

        public string Server { get; set; }

        public long EventSourceId { get; set; }

        public long CollectorId { get; set; }

        protected abstract Lanletec.Core.Internal.Events.EventBase ProcessRecord(IEventRecordWrapper eventLogRecord);

        protected abstract int[] GetEventIdsToCollect();

        protected abstract string GetLicensedProductName();

        protected EventsCollector(Logger logger, IEventPublisher eventPublisher, ISettingsManager settingsManager, IDatabaseManager databaseManager, IAdManager adManager,
            ITaskManager taskManager, IEventLogReaderManager eventLogReaderManager, ILicenseManager licenseManager,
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
            Logger.Debug("Collector '{0}' for event source '{1}' started", CollectorId, EventSourceId);

            var eventSourceCollectorDescription = _databaseManager.GetEventSourceCollector(EventSourceId, CollectorId);
            if (eventSourceCollectorDescription == null)
            {
                throw new Exception(string.Format("Can't find collector '{0}'", CollectorId));
            }

            LastSync = eventSourceCollectorDescription.LastSync.ToUniversalTime();
            LastErrorMessage = eventSourceCollectorDescription.ErrorMessage;
            // A stored LastSync of default(DateTime) means this collector has never synced, so the
            // first pass uses the fixed initial limit instead of the configured one.
            _initialSync = LastSync == default(DateTime);

            _syncTask = new RepeatTask(WorkThread);
            _taskManager.RunPeriodicTask(_syncTask, _interval);
        }

        public void Stop()
        {
            _taskManager.CancelTask(_syncTask);
        }

        private void WorkThread()
        {
            Logger.Debug("Event collector '{0}' for event source '{1}' trying to grab new events after '{2}'", CollectorId, EventSourceId, LastSync);

            SetCredentials();

            var processedEventsNumber = 0;

            // The query uses a strict "greater than", so one millisecond is added to skip the
            // event already recorded as LastSync. Example: LastSync 10:00:00.250 gives sync time
            // 10:00:00.251; the trailing "Z" marks it as UTC, matching the UTC conversion in
            // Start.
            var syncTime = (LastSync + TimeSpan.FromMilliseconds(1)).ToString("yyyy-MM-ddTHH:mm:ss.fff");
            Logger.Debug("Server '{0}', user domain '{1}' and name '{2}', sync time '{3}'", Server, _domain, _usename, syncTime);

            var query = new EventLogQuery("Security", PathType.LogName, "*[System[" + EventIdsToSearchQuery(GetEventIdsToCollect()) + " and (TimeCreated/@SystemTime > \"" + syncTime + "Z\")]]");
            query.Session = new EventLogSession(Server, _domain, _usename, _settingsManager.AdminPassword, SessionAuthentication.Default);

            var logQuery = query;
            Lanletec.Core.Internal.Events.EventBase lastEvent = null;
            try
            {
                var license = _licenseManager.Get(GetLicensedProductName());
                // With no license record at all, no check is made and collection goes ahead.
                if (license != null)
                {
                    CheckLicense(license);
                }
                
                // The first sync may face the whole history of the log, so it is capped at
                // InitialSyncMaxEventsPerSessionLimit; later passes use the configured limit.
                var maxEventsPerSession = _initialSync ? InitialSyncMaxEventsPerSessionLimit : _maxEventsPerSession;

                using (var eventLogReader = _eventLogReaderManager.Open(logQuery))
                {
                    var eventUnknown = eventLogReader.ReadEvent();

                    while (eventUnknown != null && processedEventsNumber < maxEventsPerSession)
                    {
                        Logger.Trace("Trying to process event '{0}' created '{1}'", eventUnknown.Id, eventUnknown.TimeCreated);

                        var eventActual = ProcessRecord(eventUnknown);
                        
                        // Checked after ProcessRecord so a cancelled task stops before publishing;
                        // the finally block still saves the last published time.
                        if (_syncTask.IsCanceled)
                        {
                            Logger.Debug("Task canceled, stop event getting");
                            return;
                        }

                        if (eventActual != null && _eventPublisher.Publish(eventActual))
                        {
                            lastEvent = eventActual;

                            // Progress is saved when the count is 0, 100, 200 and so on, so a
                            // failure mid-pass resumes near where it stopped instead of rereading
                            // everything.
                            if (processedEventsNumber % 100 == 0)
                            {
                                UpdateCollector(lastEvent.Time, string.Empty);
                            }

                            // Only published events count toward the limit, so a pass can read
                            // many more records than maxEventsPerSession when most are filtered
                            // out.
                            processedEventsNumber++;
                        }

                        eventUnknown = eventLogReader.ReadEvent();
                    }
                }
                    

                // A pass that ends without an exception clears any stored error, keeping the
                // current LastSync.
                if (LastErrorMessage != string.Empty)
                {
                    UpdateCollector(LastSync, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't read remote event logs for event source '{0}'", EventSourceId);
                
                // Test assertion failures are matched by type name and rethrown so they are not
                // stored as collector errors.
                if (ex.GetType().Name == "AssertFailedException")
                {
                    throw;
                }

                // The error is written only when it changes, which avoids a database write on
                // every pass while the same failure repeats.
                if (LastErrorMessage != ex.Message)
                {
                    UpdateCollector(LastSync, ex.Message);
                }
            }
            finally
            {
                // Cleared even after a failure, so the larger initial limit applies to one pass
                // only.
                _initialSync = false;
                // Saves the time of the last published event even when the pass stopped early or
                // failed, so the next query starts after it.
                if (lastEvent != null && LastSync != lastEvent.Time)
                {
                    UpdateCollector(lastEvent.Time, LastErrorMessage);
                }

                Logger.Debug("Event collector '{0}' for event source '{1}' grabbed '{2}' events, new sync time '{3}'", CollectorId, EventSourceId, processedEventsNumber, LastSync);
            }
        }

        /// <summary>
        /// Order matters: expiry is reported before the computer count, and Invalid last; any throw
        /// ends the pass and is stored as the collector error.
        /// </summary>
        private void CheckLicense(LicenseInfo license)
        {
            if (license.State == LicenseState.Expired)
            {
                throw new Exception("The product license has expired and must be renewed.");
            }

            if (license.Exceeded)
            {
                throw new Exception("You have exceeded the number of monitored computers allowed with this license.");
            }

            if (license.State == LicenseState.Invalid)
            {
                throw new Exception(license.Error);
            }
        }

        /// <summary>
        /// Domain and name are worked out once and kept for later passes.
        /// </summary>
        private void SetCredentials()
        {
            if (string.IsNullOrEmpty(_domain))
            {
                _domain = Utils.GetAccountDomain(_settingsManager.AdminName);
            }

            // For some Domain Joined machines account from UPN format with no UPN suffix but with server domain!?
            if (string.IsNullOrEmpty(_domain))
            {
                Logger.Debug("User domain empty");
                _domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }

            if (string.IsNullOrEmpty(_usename))
            {
                _usename = Utils.GetAccountName(_settingsManager.AdminName);
            }
        }

        /// <summary>
        /// Reads the stored row, changes only LastSync and ErrorMessage, writes it back, then
        /// mirrors both in memory so later comparisons use the saved values.
        /// </summary>
        private void UpdateCollector(DateTime lastSyncTime, string errorMessage)
        {
            var eventSourceCollectorDescription = _databaseManager.GetEventSourceCollector(EventSourceId, CollectorId);
            eventSourceCollectorDescription.LastSync = lastSyncTime;
            eventSourceCollectorDescription.ErrorMessage = errorMessage;

            _databaseManager.UpdateEventSourceCollector(EventSourceId, CollectorId, eventSourceCollectorDescription);

            LastErrorMessage = errorMessage;
            LastSync = lastSyncTime;
        }

        /// <summary>
        /// Builds the EventID part of the XPath filter. Example: {4768, 4769} gives
        /// "((EventID=4768) or (EventID=4769))"; a single id has no outer brackets, and an empty
        /// array gives an empty string.
        /// </summary>
        public static string EventIdsToSearchQuery(int[] ids)
        {
            var idSearch = "";
            for (int i = 0; i < ids.Count(); i++)
            {
                idSearch = idSearch + "(EventID=" + ids[i] + ")";
                if (i != ids.Count() - 1)
                    idSearch = idSearch + " or ";
            }
            if (ids.Count() > 1)
                idSearch = "(" + idSearch + ")";
            return idSearch;
        }
    }
}
