/*
 * Starts, stops, adds and deletes collectors for the one event source whose id is held in
 * EventSourceId.
 */
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.EventCollectors
{
    public interface IEventCollectorsManager
    {
        void Start();
        void Stop();

        EventCollector AddCollector(EventCollectorDescription collector);

        void DeleteCollector(long id);

        long EventSourceId { get; set; }
    }
}
