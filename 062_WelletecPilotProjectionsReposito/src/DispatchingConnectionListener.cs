/*
 * Wraps a connection listener so that work in both directions passes through a dispatcher.
 * Incoming transition calls are queued with BeginInvoke and return before the wrapped listener
 * runs. Events raised by the wrapped listener are re-raised from this wrapper inside another
 * BeginInvoke, with this wrapper as the sender. The constructor subscribes to the wrapped
 * listener's events and Dispose detaches them.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DispatchingConnectionListener : IDisposableConnectionListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IConnectionListenerInvoker _listener;
        private readonly FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>> _connectionStateChanged = new FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _connectionSessionChanged = new FastSmartWeakEventThreadSafe<EventHandler>();

        public DispatchingConnectionListener(IContextThreadDispatcher dispatcher, IConnectionListenerInvoker listener)
        {
            // Both dependencies are required, and a missing one fails at construction rather than
            // later inside a queued call.
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            // These subscriptions are held until Dispose.
            listener.ConnectionStateChanged += OnConnectionStateChanged;
            listener.ConnectionSessionChanged += OnConnectionSessionChanged;
        }

        /// <summary>
        /// Reads the wrapped state directly and is not queued. Right after Connected() returns,
        /// this can still be false until the dispatcher runs the queued call.
        /// </summary>
        public bool IsOnline => _listener.IsOnline;

        public void Connecting()
        {
            // Deferred: the wrapped listener changes state only when the dispatcher runs this
            // action.
            _dispatcher.BeginInvoke(() => _listener.Connecting());
        }

        public void Connected()
        {
            _dispatcher.BeginInvoke(() => _listener.Connected());
        }

        public void Disconnected(Exception ex)
        {
            _dispatcher.BeginInvoke(() => _listener.Disconnected(ex));
        }

        public void RaiseConnectionSessionChanged()
        {
            _dispatcher.BeginInvoke(() => _listener.RaiseConnectionSessionChanged());
        }

        public void ConnectionError(Exception e)
        {
            _dispatcher.BeginInvoke(() => _listener.ConnectionError(e));
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // The original sender is replaced by this wrapper, and the same event-args instance is
            // passed on unchanged.
            _dispatcher.BeginInvoke(() =>
            {
                // ReSharper disable once ExplicitCallerInfoArgument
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

        /// <summary>
        /// Only detaches from the wrapped listener. Handlers added to this wrapper stay registered,
        /// and actions already queued can still raise events after Dispose.
        /// </summary>
        public void Dispose()
        {
            _listener.ConnectionStateChanged -= OnConnectionStateChanged;
            _listener.ConnectionSessionChanged -= OnConnectionSessionChanged;
        }
    }
}
