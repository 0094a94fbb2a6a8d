/*
 * Makes an IObservable usable across application domains. Subscribe wraps each observer in a new
 * CrossDomainObserver before subscribing, so notifications travel through a reference proxy. The
 * inner subscription's IDisposable is returned as is.
 */
using System;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainObservable<T> : MarshalByRefObject, IObservable<T>
    {
        private readonly IObservable<T> _observable;

        public CrossDomainObservable(IObservable<T> observable)
        {
            _observable = observable;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _observable.Subscribe(new CrossDomainObserver<T>(observer));
        }

        /// <summary>
        /// A null lease means the proxy never expires by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
