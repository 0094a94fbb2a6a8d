/*
 * Callback for a processed server command, receiving the request Guid, the reply bytes and its
 * ServerCommandResult, the three fields of RedisCommandApiResultData, so a result can be tied to
 * its invocation by that Guid.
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
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCommandApiResultListener
    {
        void OnServerCommandProcessed(Guid requestId, byte[] data, ServerCommandResult result);
    }
}
