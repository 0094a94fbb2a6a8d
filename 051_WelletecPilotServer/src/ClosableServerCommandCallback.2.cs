/*
 * Pairs an IServerCommandCallback with an ISessionCallback, forwarding command requests unchanged
 * to the first while the Closed event subscribes straight to the session's event.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Transport;

namespace Welletec.Pilot.Server
{
    internal class ClosableServerCommandCallback : IClosableServerCommandCallback
    {
        private readonly IServerCommandCallback _serverCommandCallback;
        private readonly ISessionCallback _sessionCallback;

        public ClosableServerCommandCallback(IServerCommandCallback serverCommandCallback, ISessionCallback sessionCallback)
        {
            _serverCommandCallback = serverCommandCallback;
            _sessionCallback = sessionCallback;
        }

        public void NotifyCommandRequested(string commandName, Guid requestId, byte[] data)
        {
            _serverCommandCallback.NotifyCommandRequested(commandName, requestId, data);
        }

        /// <summary>
        /// Subscription is delegated, so handlers fire whenever the session callback raises Closed.
        /// </summary>
        public event EventHandler Closed
        {
            add => _sessionCallback.Closed += value;
            remove => _sessionCallback.Closed -= value;
        }
    }
}
