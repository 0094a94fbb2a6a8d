/*
 * Callback fired with the name of a server command whose handler was registered;
 * IRedisDatabaseManager offers a matching Subscribe overload and a NotifyCommandHandlerRegistered
 * method.
 */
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
    public interface IRedisCommandApiHandlerRegistered
    {
        void OnServerCommandHandlerRegistered(string commandName);
    }
}
