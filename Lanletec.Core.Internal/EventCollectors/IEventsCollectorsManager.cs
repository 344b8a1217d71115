/*
 * Starts, stops, adds and deletes collectors for the event source passed to each call, on top of
 * the parameterless Start and Stop from IControlAssembly.
 */
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.EventCollectors
{
    public interface IEventsCollectorsManager : IControlAssembly
    {
        void Start(long eventSourceId);
        void Stop(long eventSourceId);

        EventCollector AddEventCollector(long eventSourceId, EventCollectorDescription collector);

        void DeleteEventCollector(long eventSourceId, long id);
    }
}
