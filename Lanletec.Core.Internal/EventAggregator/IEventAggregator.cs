using System;

namespace Lanletec.Core.Internal.EventAggregator
{
    #region Usings

    #endregion

    /// <summary>
    ///     Enables loosely-coupled publication of and subscription to events.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Lets a publisher skip building a message when nothing subscribes to that message type.
        /// </summary>
        bool HandlerExistsFor(Type messageType);

        /// <summary>
        ///     Subscribes an instance to all events declared through implementations of <see cref="IHandler{TMessage}" />
        /// </summary>
        /// <param name="subscriber">The instance to subscribe for event publication.</param>
        void Subscribe(object subscriber);

        /// <summary>
        ///     Unsubscribes the instance from all events.
        /// </summary>
        /// <param name="subscriber">The instance to unsubscribe.</param>
        void Unsubscribe(object subscriber);

        /// <summary>
        ///     Publishes a message on the current thread.
        /// </summary>
        /// <param name="message">The message instance.</param>
        void Publish(object message);

        /// <summary>
        ///     Publishes a message.
        /// </summary>
        /// <param name="message">The message instance.</param>
        /// <param name="marshal">Allows the publisher to provide a custom thread marshaller for the message publication.</param>
        void Publish(object message, Action<Action> marshal);
    }
}
