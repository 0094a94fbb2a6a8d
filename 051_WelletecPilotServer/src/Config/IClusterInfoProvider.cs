/*
 * Supplies the Redis configuration and the server Version, both read-only.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.Config
{
  public interface IClusterInfoProvider
  {
    RedisConfig RedisConfig { get; }
    Version ServerVersion { get; }
  }
}
