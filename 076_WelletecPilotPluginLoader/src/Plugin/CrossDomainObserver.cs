/*
 * Relays OnNext, OnError and OnCompleted unchanged to a wrapped observer. As a MarshalByRefObject,
 * it lets an observable in one AppDomain call an observer that lives in another. No exception
 * wrapping is done here.
 */
using System;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    internal class CrossDomainObserver<T> : MarshalByRefObject, IObserver<T>
    {
        private readonly IObserver<T> _observer;

        public CrossDomainObserver(IObserver<T> observer)
        {
            _observer = observer;
        }

        public void OnNext(T value)
        {
            _observer.OnNext(value);
        }

        public void OnError(Exception error)
        {
            _observer.OnError(error);
        }

        public void OnCompleted()
        {
            _observer.OnCompleted();
        }

        /// <summary>
        /// A null lease means long-lived subscriptions are not cut off by lease expiry.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
