/*
 * Callback contract that receives a request id, a raw result payload and a ServerCommandResult,
 * the same three values RedisCommandApiResultData carries.
 */
using System;

using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCommandApiResultListener
    {
        void OnServerCommandProcessed(Guid requestId, byte[] data, ServerCommandResult result);
    }
}
