using System;
using System.Linq;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;

namespace Lanletec.Core.Server.EventCollectors
{
    /// <summary>
    /// Builds the collector manager of the class bound under the collector's name.
    /// </summary>
    public static class CollectorManagersFactory
    {
        public static IEventCollectorManager Create(long eventSourceId, long collectorId)
        {
            var databaseManager = IoC.Get<IDatabaseManager>();
            var eventSource = databaseManager.GetEventSource(eventSourceId);
            // Single throws when the collector id is missing from this event source or appears
            // more than once.
            var eventCollector = eventSource.Collectors.Single(x => x.Id == collectorId);
            // The collector's name picks its class among the collectors bound under that name.
            var manager = IoC.Resolve<CysaNor.Core.Server.EventCollectors.EventsCollector>(eventCollector.Name);
            manager.EventSourceId = eventSourceId;
            manager.CollectorId = collectorId;
            manager.Server = eventSource.Name;
            return manager;
        }
    }
}
