/*
 * Common base for Redis managers: connection state, endpoints, the node Guid, key and channel
 * cleanup, and disposal through IDisposable, shared by database and events managers.
 */
using System;
using System.Net;
using Welletec.Pilot.Common;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisManagerBase : IDisposable
    {
        bool IsConnected { get; }
        EndPoint[] EndPoints { get; }
        void DeleteKeys();
        void UnsubscribeChannels();
        Guid NodeId { get; }
    }
}
