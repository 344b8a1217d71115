/*
 * Same Process signature as IEventListener, taking an EventBase and returning a bool.
 */
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Internal
{
    public interface IEventProcessor
    {
        bool Process(EventBase message);
    }
}
