/*
 * Same shape as IEventProcessor: Process takes an EventBase and returns a bool.
 */
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Internal
{
    public interface IEventListener
    {
        bool Process(EventBase message);
    }
}
