/*
 * Event payload reporting a ConnectionState change, with an optional exception that is null when
 * the change carries no error.
 */
using System;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Common.Connection
{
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
