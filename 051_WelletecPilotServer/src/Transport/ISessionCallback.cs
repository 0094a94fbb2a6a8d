/*
 * Receives raw byte callbacks and raises a Closed event.
 */
using System;

namespace Welletec.Pilot.Server.Transport
{
    public interface ISessionCallback
    {
        void Callback(byte[] data);
        event EventHandler Closed;
    }
}
