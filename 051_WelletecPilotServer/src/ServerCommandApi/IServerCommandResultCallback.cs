/*
 * Receives a command result for a request id together with its data payload.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    public interface IServerCommandResultCallback
    {
        void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result);
    }
}
