/*
 * Gets, adds and deletes event sources by id, and has a parameterless Update.
 */
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.EventSources
{
    public interface IEventSourceManager
    {
        EventSource Get(long id);
        EventSource Add(string name, EventSourceType type);
        void Delete(long id);
        void Update();
    }
}
