/*
 * Routes event source requests to a manager chosen by the source's type and ties each source's
 * lifetime to its event collector. Lookups and deletions read the stored record first to learn its
 * type, and an unregistered id raises an exception before any per-type manager is called. Adding
 * stores the source through its type's manager and then starts its collector. Deleting stops the
 * collector before removing the record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.EventSources;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Server
{
    public class EventSourcesManager : IEventSourcesManager
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly IEventsCollectorsManager _eventsCollectorsManager;
        private readonly IDictionary<EventSourceType, IEventSourceManager> _eventSourceManagers;

        public EventSourcesManager(IDatabaseManager databaseManager, ComputerEventSourceManager computerEventSourceManager, IEventsCollectorsManager eventsCollectorsManager)
        {
            _databaseManager = databaseManager;

            _eventsCollectorsManager = eventsCollectorsManager;

            _eventSourceManagers = new ConcurrentDictionary<EventSourceType, IEventSourceManager>();
            // Only the Computer type is registered, so a request for any other type fails with
            // KeyNotFoundException from the dictionary indexer.
            _eventSourceManagers[EventSourceType.Computer] = computerEventSourceManager;
        }

        #region IEventSourcesManager Members

        public IEnumerable<Int64> GetEventSourceIds()
        {
            return _databaseManager.GetEventSourceIds();
        }

        public EventSource GetEventSource(Int64 id)
        {
            var eventSource = _databaseManager.GetEventSource(id);
            if (eventSource == null)
                throw new Exception(string.Format("Event source '{0}' not registered", id));

            return _eventSourceManagers[eventSource.Type].Get(id);
        }

        public EventSource AddEventSource(string name, EventSourceType type)
        {
            var eventSource = _eventSourceManagers[type].Add(name, type);
            // The collector is started with the id assigned when the record was stored, so this
            // call must come after the per-type Add returns.
            _eventsCollectorsManager.Start(eventSource.Id);
            return eventSource;
        }

        public void DeleteEventSource(Int64 id)
        {
            var eventSource = _databaseManager.GetEventSource(id);
            if (eventSource == null)
                throw new Exception(string.Format("Event source '{0}' not registered", id));

            // Collection for the source is stopped before its record is deleted.
            _eventsCollectorsManager.Stop(id);
            _eventSourceManagers[eventSource.Type].Delete(id);
        }

        #endregion

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
