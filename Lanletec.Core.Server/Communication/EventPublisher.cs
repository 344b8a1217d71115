/*
 * Passes each published event straight to the single listener given at construction, with no queue
 * or filtering in between.
 */
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication {
	public class EventPublisher : IEventPublisher{

		readonly IEventListener _eventsListener;

		public EventPublisher(IEventListener eventsListener) {
            _eventsListener = eventsListener;
		}

		public bool Publish(EventBase message) {
			// The caller gets back exactly what Process returns.
			return _eventsListener.Process(message);
		}
	}
}
