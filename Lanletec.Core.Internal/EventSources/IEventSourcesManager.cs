/*
 * Lists event source ids and gets, adds or deletes event sources; a new source takes a name and a
 * type.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.EventSources
{
    public interface IEventSourcesManager
    {
        IEnumerable<long> GetEventSourceIds();

        EventSource AddEventSource(string name, EventSourceType type);

        EventSource GetEventSource(long id);

        void DeleteEventSource(long id);
    }
}
