/*
 * Publishes an internal event, and Publish returns a bool.
 */
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Internal
{
    public interface IEventPublisher
    {
        bool Publish(EventBase message);
    }
}
