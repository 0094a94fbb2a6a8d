/*
 * Pairs a server command callback with a session's lifetime: command requests go to the wrapped
 * command callback, and Closed subscriptions attach directly to the session callback's Closed
 * event.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Transport;

namespace Welletec.Pilot.Server
{
    class ClosableServerCommandCallback : IClosableServerCommandCallback
    {
        readonly IServerCommandCallback _serverCommandCallback;
        readonly ISessionCallback _sessionCallback;

        public ClosableServerCommandCallback(IServerCommandCallback serverCommandCallback, ISessionCallback sessionCallback)
        {
            _serverCommandCallback = serverCommandCallback;
            _sessionCallback = sessionCallback;
        }

        public void NotifyCommandRequested(string commandName, Guid requestId, byte[] data)
        {
            _serverCommandCallback.NotifyCommandRequested(commandName, requestId, data);
        }

        public event EventHandler Closed
        {
            add
            {
                _sessionCallback.Closed += value;
            }
            remove
            {
                _sessionCallback.Closed -= value;
            }
        }
    }
}
