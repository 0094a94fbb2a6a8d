/*
 * Wraps a connection listener so that both directions pass through a context dispatcher. The state
 * calls (Connecting, Connected, Disconnected, session change, error) are handed to BeginInvoke
 * before they reach the wrapped listener. The wrapped listener's two events are caught here and
 * re-raised through the dispatcher with this wrapper as sender. Subscribers to the wrapper are
 * held in weak event stores, so subscribing does not keep them alive. Dispose must be called to
 * detach from the wrapped listener's events.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    using ClientCore;

    internal class DispatchingConnectionListener : IDispatchingConnectionListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IConnectionListener _listener;
        /// <summary>
        /// Weak, thread-safe store for handlers of the re-raised state event; handlers added
        /// through the public event land here, not on the wrapped listener.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>> _connectionStateChanged = new FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _connectionSessionChanged = new FastSmartWeakEventThreadSafe<EventHandler>();

        public DispatchingConnectionListener(IContextThreadDispatcher dispatcher, IConnectionListener listener)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            // These subscriptions keep the wrapper reachable from the wrapped listener until
            // Dispose removes them.
            listener.ConnectionStateChanged += OnConnectionStateChanged;
            listener.ConnectionSessionChanged += OnConnectionSessionChanged;
        }

        /// <summary>
        /// Read directly from the wrapped listener rather than dispatched, so the value reflects
        /// its state at the moment of the call.
        /// </summary>
        public bool IsOnline => _listener.IsOnline;

        public void Connecting()
        {
            _dispatcher.BeginInvoke(() => _listener.Connecting());
        }

        public void Connected()
        {
            _dispatcher.BeginInvoke(() => _listener.Connected());
        }

        public void Disconnected()
        {
            _dispatcher.BeginInvoke(() => _listener.Disconnected());
        }

        public void RaiseConnectionSessionChanged()
        {
            _dispatcher.BeginInvoke(() => _listener.RaiseConnectionSessionChanged());
        }

        public void ConnectionError(Exception e)
        {
            // The exception object is captured by the lambda and passed to the wrapped listener
            // when the dispatcher runs it.
            _dispatcher.BeginInvoke(() => _listener.ConnectionError(e));
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            _dispatcher.BeginInvoke(() =>
            {
                // The sender is the wrapper, not the wrapped listener, so subscribers see the
                // object they subscribed to.
                _connectionStateChanged.Raise(this, e);
            });
        }

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged
        {
            add => _connectionStateChanged.Add(value);
            remove => _connectionStateChanged.Remove(value);
        }

        private void OnConnectionSessionChanged(object sender, EventArgs e)
        {
            _dispatcher.BeginInvoke(() =>
            {
                _connectionSessionChanged.Raise(this, e);
            });
        }

        public event EventHandler ConnectionSessionChanged
        {
            add => _connectionSessionChanged.Add(value);
            remove => _connectionSessionChanged.Remove(value);
        }

        public void Dispose()
        {
            _listener.ConnectionStateChanged -= OnConnectionStateChanged;
            _listener.ConnectionSessionChanged -= OnConnectionSessionChanged;
        }
    }
}
