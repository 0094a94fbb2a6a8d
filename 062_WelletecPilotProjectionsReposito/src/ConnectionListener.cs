/*
 * Tracks whether the connection is online and publishes each transition through two event holders.
 * Every transition method first sets IsOnline and then raises ConnectionStateChanged, so handlers
 * that read IsOnline see the new value. Disconnected and ConnectionError pass their exception into
 * the event arguments. RaiseConnectionSessionChanged raises only the session event and leaves
 * IsOnline unchanged.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ConnectionListener : IConnectionListenerInvoker
    {
        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged
        {
            add => _connectionStateChangedEvent.Add(value);
            remove => _connectionStateChangedEvent.Remove(value);
        }

        public event EventHandler ConnectionSessionChanged
        {
            add => _connectionSessionChangedEvent.Add(value);
            remove => _connectionSessionChangedEvent.Remove(value);
        }

        /// <summary>
        /// True only between a Connected call and the next Connecting, Disconnected or
        /// ConnectionError call.
        /// </summary>
        public bool IsOnline { get; private set; } 

        private readonly FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>> _connectionStateChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _connectionSessionChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        public void Connecting()
        {
            // Set before raising, so a handler that queries IsOnline during the event gets the
            // state being announced.
            IsOnline = false;
            // ReSharper disable once ExplicitCallerInfoArgument
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Connecting, null));
        }

        public void Connected()
        {
            IsOnline = true;
            // ReSharper disable once ExplicitCallerInfoArgument
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Online, null));
        }

        public void Disconnected(Exception e)
        {
            IsOnline = false;
            // ReSharper disable once ExplicitCallerInfoArgument
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Offline, e));
        }

        public void ConnectionError(Exception e)
        {
            IsOnline = false;
            // ReSharper disable once ExplicitCallerInfoArgument
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Error, e));
        }

        /// <summary>
        /// Signals a session change independently of the online state.
        /// </summary>
        public void RaiseConnectionSessionChanged()
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            _connectionSessionChangedEvent.Raise(this, EventArgs.Empty);
        }
    }
}
