/*
 * Connection control that reports whether it is connected, connects, forces offline with an
 * optional cause, and hears about connection loss.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.BimServer.Process.Remote
{
    public interface IConnectionService : IConnectionLostListener
    {
        bool IsConnected { get; }
        void Connect();
        void ForceOffline(Exception exception = null);
    }
}
