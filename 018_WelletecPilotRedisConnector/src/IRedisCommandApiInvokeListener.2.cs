/*
 * Callback contract that receives a command name, a request id and a raw byte payload.
 */
using System;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCommandApiInvokeListener
    {
        void OnServerCommandInvoked(string commandName, Guid requestId, byte[] data);
    }
}
