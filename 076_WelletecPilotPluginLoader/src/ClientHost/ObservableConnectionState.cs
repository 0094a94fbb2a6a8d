/*
 * Turns connection state change events into an IObservable<bool> stream. Each Subscribe call
 * creates a private Unsubscriber that hooks the listener's ConnectionStateChanged event. It pushes
 * true when the new state is Online and false for any other state. No current value is sent at
 * subscription, so an observer hears only about later changes. Disposing a handle unhooks that one
 * observer, and disposing the whole object disposes the collection the handles were added to.
 */
using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    internal class ObservableConnectionState : NotifyingDisposable, IObservable<bool>
    {
        private readonly IConnectionListener _connectionListener;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableConnectionState(IConnectionListener connectionListener)
        {
            _connectionListener = connectionListener;
        }

        public IDisposable Subscribe(IObserver<bool> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _connectionListener));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable
        {
            private readonly IObserver<bool> _observer;
            private readonly IConnectionListener _connectionListener;

            public Unsubscriber(IObserver<bool> observer, IConnectionListener connectionListener)
            {
                _observer = observer;
                _connectionListener = connectionListener;
                _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            }

            private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
            {
                // Every state other than Online collapses into false.
                _observer.OnNext(e.State == ConnectionState.Online);
            }

            public override void Dispose()
            {
                base.Dispose();
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
            }
        }
    }
}
