/*
 * An observer wrapper passed by reference between application domains. OnNext, OnError and
 * OnCompleted each forward straight to the wrapped observer, with no exception translation and no
 * ordering checks. CrossDomainObservable creates one for every subscription.
 */
using System;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginObjects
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
        /// A null lease keeps the observer reachable for as long as the subscription needs it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
