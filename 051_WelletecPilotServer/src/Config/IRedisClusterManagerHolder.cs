/*
 * Exposes one IRedisClusterManager through a holder that is itself IDisposable.
 */
using System;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Config
{
  public interface IRedisClusterManagerHolder : IDisposable
  {
    IRedisClusterManager RedisClusterManager { get; }
  }
}
