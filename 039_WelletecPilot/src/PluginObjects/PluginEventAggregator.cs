/*
 * Delivers published messages to subscribers that implement generic IHandle interfaces, and it
 * matches by assignability, so handlers for base types and interfaces also receive a message.
 * Subscribe wraps each subscriber in a Handler that holds it only weakly and maps each handled
 * message type to its Handle method. Publish copies the handler list under a lock and runs
 * delivery through a thread marshaller, then drops handlers whose subscribers were
 * garbage-collected. Both classes are MarshalByRefObjects with unlimited remoting leases, so code
 * in other application domains can call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// A simple pub/sub based event aggregator.
    /// </summary>
    [Export(typeof(IEventAggregator))]
    public class PluginEventAggregator : MarshalByRefObject, IEventAggregator
    {
        /// <summary>
        /// Subscribe, Unsubscribe and Publish guard this list by locking on the list itself, but
        /// HandlerExistsFor reads it without that lock.
        /// </summary>
        private readonly List<Handler> _handlers = new List<Handler>();

        public PluginEventAggregator()
        {
            // Copies the static default at construction time, so a later change to
            // DefaultPublicationThreadMarshaller affects only instances created afterwards.
            PublicationThreadMarshaller = DefaultPublicationThreadMarshaller;
        }

        /// <summary>
        /// Runs the delivery synchronously on the thread that publishes.
        /// </summary>
        public static Action<Action> DefaultPublicationThreadMarshaller = action => action();
        /// <summary>
        /// Receives each subscriber together with the non-null value its Handle method returned;
        /// the default discards both.
        /// </summary>
        public static Action<object, object> HandlerResultProcessing = (target, result) => { };

        /// <summary>
        /// Allows you to customize thread marshalling for message publication.
        /// Useful e.g. if you need all messages to be UI thread.
        /// It is initialized to <see cref="DefaultPublicationThreadMarshaller" />.
        /// </summary>
        public Action<Action> PublicationThreadMarshaller { get; set; }
        /// <summary>
        /// Returns true if some live subscriber handles message with this type
        /// </summary>
        public bool HandlerExistsFor(Type messageType)
        {
            // A collected subscriber does not count even while its Handler is still listed,
            // because dead handlers are removed only at the end of a publish.
            return _handlers.Any(handler => handler.Handles(messageType) && !handler.IsDead);
        }

        /// <summary>
        /// Subscribes an instance to all events declared through implementations of <see cref="IHandle{T}"/>
        /// </summary>
        /// <param name="subscriber">The instance to subscribe for event publication.</param>
        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            lock (_handlers)
            {
                // Matching is by reference, so subscribing the same instance twice keeps a single
                // Handler and delivers each message to it once.
                if (_handlers.Any(x => x.Matches(subscriber)))
                {
                    return;
                }

                _handlers.Add(new Handler(subscriber));
            }
        }

        /// <summary>
        /// Unsubscribes the instance from all events.
        /// </summary>
        /// <param name="subscriber">The instance to unsubscribe.</param>
        public virtual void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            lock (_handlers)
            {
                // Only the first match is removed, which is enough because Subscribe never adds
                // two Handlers for one instance; an unknown subscriber is ignored.
                var found = _handlers.FirstOrDefault(x => x.Matches(subscriber));

                if (found != null)
                {
                    _handlers.Remove(found);
                }
            }
        }

        /// <summary>
        /// Publishes a message.
        /// </summary>
        /// <param name="message">The message instance.</param>
        /// <remarks>
        /// Does not marshall the the publication to any special thread by default.
        /// </remarks>
        public virtual void Publish(object message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            Publish(message, PublicationThreadMarshaller);
        }

        /// <summary>
        /// Publishes a message.
        /// </summary>
        /// <param name="message">The message instance.</param>
        /// <param name="marshal">Allows the publisher to provide a custom thread marshaller for the message publication.</param>
        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (marshal == null)
            {
                throw new ArgumentNullException("marshal");
            }

            Handler[] toNotify;
            lock (_handlers)
            {
                // Delivery runs from this copy, outside the lock, so handlers can subscribe or
                // unsubscribe during delivery; such changes take effect at the next publish.
                toNotify = _handlers.ToArray();
            }

            marshal(() =>
            {
                var messageType = message.GetType();

                // Handle returns false only for a collected subscriber, and ToList forces delivery
                // to every handler before pruning. If a handler throws, MethodInfo.Invoke wraps
                // the exception in TargetInvocationException, which ends this action and skips the
                // remaining handlers and the pruning.
                var dead = toNotify.Where(handler => !handler.Handle(messageType, message)).ToList();

                if (dead.Any())
                {
                    lock (_handlers)
                    {
                        dead.Apply(x => _handlers.Remove(x));
                    }
                }
            });
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remote reference alive as long as its application domain
            // lives, instead of letting it expire after idle time.
            return null;
        }

        private class Handler : MarshalByRefObject
        {
            /// <summary>
            /// The reference is weak, so subscribing does not keep the subscriber alive; a
            /// subscriber that never unsubscribes can still be collected and is then pruned.
            /// </summary>
            private readonly WeakReference _reference;

            private readonly Dictionary<Type, MethodInfo> _supportedHandlers = new Dictionary<Type, MethodInfo>();

            public Handler(object handler)
            {
                _reference = new WeakReference(handler);

                // Only generic interfaces that are assignable to IHandle count, so a non-generic
                // IHandle adds no entry.
                var interfaces = handler.GetType().GetInterfaces()
                    .Where(x => typeof(IHandle).IsAssignableFrom(x) && x.IsGenericType);
                // Keys each entry on the first generic argument; for example, IHandle<string> maps
                // string to that interface's Handle method, and when a key repeats, the later
                // entry wins.
                var handlers = interfaces.Select(@interface => new { Type = @interface.GetGenericArguments()[0], Handler = @interface.GetMethod("Handle") });

                foreach (var supportedHandler in handlers)
                {
                    _supportedHandlers[supportedHandler.Type] = supportedHandler.Handler;
                }
            }

            public bool IsDead
            {
                get { return _reference.Target == null; }
            }

            public bool Matches(object instance)
            {
                return _reference.Target == instance;
            }

            public bool Handle(Type messageType, object message)
            {
                // The target is read into a local once, because it could be collected between two
                // reads; holding the local keeps it alive for this delivery.
                var target = _reference.Target;

                if (target == null)
                {
                    return false;
                }

                foreach (var pair in _supportedHandlers)
                {
                    // A message can match several entries; for example, both an object handler and
                    // a string handler run for a string message.
                    if (pair.Key.IsAssignableFrom(messageType))
                    {
                        var result = pair.Value.Invoke(target, new[] { message });
                        if (result != null)
                        {
                            HandlerResultProcessing(target, result);
                        }
                    }
                }

                return true;
            }

            public bool Handles(Type messageType)
            {
                return _supportedHandlers.Any(pair => pair.Key.IsAssignableFrom(messageType));
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item immediately and enumerates the source only once.
        /// </summary>
        public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
