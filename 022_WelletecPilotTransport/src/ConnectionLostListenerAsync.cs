/*
 * Decorator that forwards connection-lost notifications to another listener on a newly started
 * task, so the caller returns without waiting for it.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.Transport
{
    internal class ConnectionLostListenerAsync : IConnectionLostListener
    {
        private readonly IConnectionLostListener _listener;

        public ConnectionLostListenerAsync(IConnectionLostListener listener)
        {
            _listener = listener;
        }

        public void ConnectionLost(Exception ex = null)
        {
            // The task is never awaited, so exceptions from the inner listener do not reach the
            // caller.
            new Task(() => _listener.ConnectionLost(ex)).Start();
        }
    }
}
