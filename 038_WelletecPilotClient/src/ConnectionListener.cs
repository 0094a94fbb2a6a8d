/*
 * Tracks whether the client is online and passes connection changes on to subscribers. Each of the
 * four state methods sets IsOnline before raising ConnectionStateChanged, so a handler that reads
 * IsOnline sees the new value; only Connected sets it to true. Session changes go out separately
 * through RaiseConnectionSessionChanged and carry no state.
 */
using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client
{
    public class ConnectionListener : IConnectionListener, IConnectionSessionListener
    {
        /// <summary>
        /// Both events are kept in FastSmartWeakEventThreadSafe holders rather than plain delegate
        /// fields, and the custom add and remove accessors below send subscriptions into them.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>> _connectionStateChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler<ConnectionStateEventArgs>>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _connectionSessionChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged
        {
            add { _connectionStateChangedEvent.Add(value); }
            remove { _connectionStateChangedEvent.Remove(value); }
        }

        public event EventHandler ConnectionSessionChanged
        {
            add
            {
                _connectionSessionChangedEvent.Add(value);
            }
            remove
            {
                _connectionSessionChangedEvent.Remove(value);
            }
        }

        public bool IsOnline { get; private set; }

        public void Connecting()
        {
            IsOnline = false;
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Connecting));
        }

        public void Connected()
        {
            IsOnline = true;
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Connected));
        }

        public void Disconnected()
        {
            IsOnline = false;
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Disconnected));
        }

        public void ConnectionError(Exception e)
        {
            IsOnline = false;
            // The exception reaches handlers inside the event args, together with the Error state.
            _connectionStateChangedEvent.Raise(this, new ConnectionStateEventArgs(ConnectionState.Error, e));
        }

        public void RaiseConnectionSessionChanged()
        {
            _connectionSessionChangedEvent.Raise(this, EventArgs.Empty);
        }
    }
}
