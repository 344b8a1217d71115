/*
 * Holds one EventCollectorsManager per event source id and routes collector adds and deletes to
 * it. Start walks every event source id in the database. Start(long) resolves a fresh manager,
 * sets its source id, starts it and then stores it. Stop(long) stops a stored manager and drops
 * it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.EventSources;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Server.EventCollectors
{
    public class EventsCollectorsManager : IEventsCollectorsManager, IControlAssembly
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDatabaseManager _databaseManager;

        /// <summary>
        /// Filled by Start(long) and emptied by Stop(long).
        /// </summary>
        private readonly IDictionary<long, IEventCollectorsManager> _eventCollectors = new ConcurrentDictionary<long, IEventCollectorsManager>();

        public EventsCollectorsManager(IDatabaseManager databaseManager)
        {
            _databaseManager = databaseManager;
        }

        public void Start()
        {
            _databaseManager.GetEventSourceIds().ForEach(Start);
        }

        public void Stop()
        {
            _eventCollectors.Keys.ForEach(Stop);
        }

        public EventCollector AddEventCollector(long eventSourceId, EventCollectorDescription collector)
        {
            Logger.Debug("Trying to add collector '{0}' to event source '{1}'", collector.Name, eventSourceId);
            // The indexer requires this event source to have been started here; otherwise it
            // throws before anything is added.
            return _eventCollectors[eventSourceId].AddCollector(collector);
        }

        public void DeleteEventCollector(long eventSourceId, long id)
        {
            Logger.Debug("Trying to delete collector '{0}' to event source '{1}'", id, eventSourceId);
            _eventCollectors[eventSourceId].DeleteCollector(id);
        }

        public void Start(long eventSourceId)
        {
            Logger.Debug("Starting collectors for event source '{0}'", eventSourceId);
            var eventSource = _databaseManager.GetEventSource(eventSourceId);
            // A new instance is created for each event source. EventSourceId is set before Start
            // because that method reads it.
            var eventCollectorsManager = IoC.Get<EventCollectorsManager>();
            eventCollectorsManager.EventSourceId = eventSource.Id;
            eventCollectorsManager.Start();
            // The manager is stored once its Start returns. A collector that fails to start does
            // not prevent this, because that Start logs each collector's error.
            _eventCollectors[eventSourceId] = eventCollectorsManager;
        }

        public void Stop(long eventSourceId)
        {
            Logger.Debug("Stopping collectors for event source '{0}'", eventSourceId);
            IEventCollectorsManager manager;
            // TryGetValue makes stopping an unknown or already stopped event source do nothing.
            _eventCollectors.TryGetValue(eventSourceId, out manager);
            if (manager != null)
            {
                manager.Stop();
                _eventCollectors.Remove(eventSourceId);
            }
        }
    }
}
