/*
 * Adds the methods that drive connection state (connecting, connected, disconnected, error) to the
 * listener and session-raising contracts.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface IConnectionListenerInvoker : IConnectionListener, IConnectionSessionListener, IConnectionSessionListenerInvoker
    {
        void Connecting();
        void Connected();
        void Disconnected(Exception e);
        void ConnectionError(Exception e);
    }
}
