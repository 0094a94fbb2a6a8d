/*
 * Settable Redis connection settings; each new instance defaults to database number -1.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public class RedisConfig
    {
        public string ConnectionString { get; set; }
        public string NameSuffix { get; set; }
        /// <summary>
        /// Defaults to a fresh GUID string per instance, so unset consumer names differ.
        /// </summary>
        public string ConsumerName { get; set; } = Guid.NewGuid().ToString();
        public int DatabaseNo { get; set; } = -1;
    }

}
