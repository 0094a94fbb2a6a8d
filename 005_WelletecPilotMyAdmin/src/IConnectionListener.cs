/*
 * Callback contract for connection progress: connecting, connected with a login, disconnected, or
 * failed with an exception.
 */
using System;

namespace Welletec.Pilot.MyAdmin
{
    public interface IConnectionListener
    {
        void Connected(string login);
        void Connecting();
        void Disconnected();
        void ConnectionError(Exception e);
    }
}
