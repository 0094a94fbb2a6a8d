/*
 * Handles a named command with a request id and byte payload, reporting back through the given
 * result callback.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    public interface IServerCommandHandler
    {
        void HandleCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback);
    }
}
