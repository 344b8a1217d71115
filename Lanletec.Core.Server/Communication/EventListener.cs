/*
 * Implements IEventListener by passing each received event to the injected IEventProcessor, adding
 * no logic of its own.
 */
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication
{
    public class EventListener : IEventListener
    {
        private readonly IEventProcessor _eventsProcessor;

        public EventListener(IEventProcessor eventsProcessor)
        {
            _eventsProcessor = eventsProcessor;
        }

        public bool Process(EventBase message)
        {
            // The processor's boolean result is returned unchanged, and a null message is passed
            // on without a check here.
            return _eventsProcessor.Process(message);
        }

    }
}
