/*
 * Base contract shared by managers: connection state, endpoints, node id, key deletion, channel
 * unsubscribe and disposal.
 */
using System;
using System.Net;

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
