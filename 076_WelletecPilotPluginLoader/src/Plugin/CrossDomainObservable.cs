/*
 * Passes subscriptions through to a wrapped IObservable, wrapping each observer in a
 * CrossDomainObserver so that notifications reach the subscriber through a proxy.
 */
using System;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.Plugin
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
            // The returned IDisposable is the inner observable's own subscription handle, passed
            // back unwrapped.
            return _observable.Subscribe(new CrossDomainObserver<T>(observer));
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
