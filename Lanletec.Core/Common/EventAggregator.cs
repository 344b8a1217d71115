/*
 * Keeps a locked list of subscriber objects and delivers messages to them by reflection. Publish
 * copies the list under the lock, then hands the whole delivery to a marshal action, which runs
 * outside the lock. For each subscriber, GetHandleMethods finds the Handle method of every
 * IHandler<T> it implements whose T accepts the message. A handler that throws is logged, and
 * delivery goes on with the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using Lanletec.Core.Internal.EventAggregator;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// Delivers each published message to every subscriber that implements IHandler of the
    /// message's type or of one of its base types or interfaces.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds strong references: a subscriber stays until Unsubscribe is called.
        /// </summary>
        private readonly List<object> _subscribers = new List<object>();

        public bool HandlerExistsFor(Type messageType)
        {
            lock (_subscribers)
            {
                // Checks types only; no handler is invoked.
                return _subscribers.Any(x => GetHandleMethods(x, messageType).Any());
            }
        }

        public void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }
            lock (_subscribers)
            {
                // The same subscriber added twice is kept once, so it does not get each message
                // twice.
                if (!_subscribers.Contains(subscriber))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }

        public void Publish(object message)
        {
            // The default marshal runs the delivery at once on the calling thread.
            Publish(message, action => action());
        }

        /// <summary>
        /// The marshal gets the whole delivery as one action, for example to run it on another
        /// thread.
        /// </summary>
        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            List<object> subscribers;
            lock (_subscribers)
            {
                // Because the delivery works on a copy, handlers run without the lock held, and
                // subscribing or unsubscribing during delivery does not change this publish.
                subscribers = _subscribers.ToList();
            }
            marshal(() =>
            {
                foreach (var subscriber in subscribers)
                {
                    foreach (var method in GetHandleMethods(subscriber, message.GetType()))
                    {
                        try
                        {
                            // Invoke wraps a handler's exception in TargetInvocationException;
                            // exceptions of any other type are not caught here.
                            method.Invoke(subscriber, new[] { message });
                        }
                        catch (TargetInvocationException ex)
                        {
                            // One failing handler does not keep the message from the others.
                            Logger.Error(ex.InnerException, "Handler '{0}' failed on '{1}'\n", subscriber.GetType(), message.GetType());
                        }
                    }
                }
            });
        }

        private static IEnumerable<MethodInfo> GetHandleMethods(object subscriber, Type messageType)
        {
            // A subscriber that implements both IHandler<Base> and IHandler<Derived> gets a
            // Derived message twice, once through each Handle.
            return subscriber.GetType().GetInterfaces()
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandler<>)
                            && x.GetGenericArguments()[0].IsAssignableFrom(messageType))
                .Select(x => x.GetMethod("Handle"));
        }
    }
}
