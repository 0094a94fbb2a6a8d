/*
 * Publish-subscribe hub: objects subscribe and unsubscribe, and HandlerExistsFor checks a message
 * type. Publish optionally takes an Action<Action> marshaller, which has the same shape as
 * PublicationThreadMarshaller.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IEventAggregator
    {
        Action<Action> PublicationThreadMarshaller { get; }
        bool HandlerExistsFor(Type messageType);
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message);
        void Publish(object message, Action<Action> marshal);
    }
}
