using System;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// For command processors (e.g. the BIM server): registers the command names this client handles,
    /// which the server then forwards through IServerCommandCallback, and publishes each command's
    /// result.
    /// </summary>
    public interface IServerCommandApi
    {
        void RegisterCommandHandler(string commandName);
        void PublishCommandResult(Guid requestId, byte[] data, ServerCommandResult result);
    }
}
