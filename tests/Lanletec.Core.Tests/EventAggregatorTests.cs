/*
 * Checks that an event aggregator delivers a message to a handler subscribed for a base message
 * type, including subclasses of that type, skips messages of unrelated types, and stops delivering
 * after Unsubscribe. The test handler records each message it gets, so the count can be asserted
 * after each publish.
 */
using System.Collections.Generic;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Messages;
using Xunit;

namespace Lanletec.Core.Tests
{
    public class EventAggregatorTests
    {
        private class TaskMessageHandler : IHandler<TaskMessage>
        {
            public readonly List<TaskMessage> Received = new List<TaskMessage>();
            public void Handle(TaskMessage message) => Received.Add(message);
        }

        [Fact]
        public void HandlerOfABaseMessageReceivesDerivedOnesUntilUnsubscribed()
        {
            var aggregator = new EventAggregator();
            var handler = new TaskMessageHandler();
            aggregator.Subscribe(handler);

            // A handler of TaskMessage counts as existing for the derived TaskFinishedMessage, but
            // nothing matches string.
            Assert.True(aggregator.HandlerExistsFor(typeof(TaskFinishedMessage)));
            Assert.False(aggregator.HandlerExistsFor(typeof(string)));
            aggregator.Publish(new TaskFinishedMessage());
            aggregator.Publish("not a task message");
            Assert.Single(handler.Received);

            aggregator.Unsubscribe(handler);
            aggregator.Publish(new TaskStartedMessage(), action => action());
            Assert.Single(handler.Received);
        }
    }
}
