using System;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IServerCommandApi: a command with requestId for a name the client registered.
    /// </summary>
    public interface IServerCommandCallback
    {
        void NotifyCommandRequested(string commandName, Guid requestId, byte[] data);
    }
}
