/*
 * Defines the connection states a client can report, and event arguments carrying one state plus
 * an optional exception that stays null when none is given.
 */
using System;

namespace Welletec.Pilot.Core
{
    public enum ConnectionState
    {
        Online,
        Offline,
        Connecting,
        Error,
    }

    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionState State { get; private set; }
        public Exception Error { get; private set; }

        public ConnectionStateEventArgs(ConnectionState state, Exception error = null)
        {
            State = state;
            Error = error;
        }
    }
}
