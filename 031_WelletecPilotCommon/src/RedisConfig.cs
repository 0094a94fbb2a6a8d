/*
 * Holds Redis connection settings plus a database id, a cluster id and an optional license
 * expiration time.
 */
using System;

namespace Welletec.Pilot.Common
{
    public class RedisConfig
    {
        public RedisConnectionString ConnectionString { get; set; }
        public Guid DatabaseId { get; set; }
        public string ClusterId { get; set; }
        public TimeSpan? LicenseExpirationTime { get; set; }
    }
}
