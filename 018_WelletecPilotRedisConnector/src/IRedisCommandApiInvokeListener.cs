/*
 * Callback for a server command invocation, receiving the command name, the request Guid and the
 * raw payload, the same three fields RedisCommandApiInvokeData carries.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCommandApiInvokeListener
    {
        void OnServerCommandInvoked(string commandName, Guid requestId, byte[] data);
    }
}
