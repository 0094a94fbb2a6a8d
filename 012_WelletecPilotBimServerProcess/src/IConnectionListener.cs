/*
 * Told of connection with database info, and of disconnection with an optional exception.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    public interface IConnectionListener
    {
        void Connected(DDatabaseInfo dbInfo);
        void Disconnected(Exception exception = null);
    }
}
