/*
 * Rebuilds the license pool whenever a license change arrives through Redis. The constructor
 * subscribes the listener to the events manager. OnLicenseChangedAsync rereads the license
 * configuration from the config database, clears the holder and adds each license back as a
 * stream. Dispose ends the subscription.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core.gRPC.Events;

namespace Welletec.Pilot.Server.License
{
    public class RedisLicenseChangedListener : IRedisLicenseChangedListener
    {
        private readonly ILicenseConnectionPool _licensePool;
        private readonly IConfigDatabaseConnector _configDatabaseConnector;
        private readonly IDisposable _subscription;

        public RedisLicenseChangedListener(ILicenseConnectionPool licensePool, IConfigDatabaseConnector configDatabaseConnector, IRedisEventsManager redisEventsManager)
        {
            _licensePool = licensePool;
            _configDatabaseConnector = configDatabaseConnector;

            _subscription = redisEventsManager.Subscribe(this);
        }

        public async Task OnLicenseChangedAsync()
        {
            var licenseConfig = _configDatabaseConnector.ReadLicenseConfig();

            // Every license is removed before the new ones are added. An empty configuration
            // leaves the pool empty, and a failure partway through keeps only the licenses added
            // before it.
            await _licensePool.LicenseHolder.RemoveLicensesAsync();
            foreach (var license in licenseConfig)
            {
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(license.Item1);
                    // Flushing moves the writer's buffered text into the stream. Rewinding to 0
                    // lets AddLicenseAsync read it from the start.
                    await writer.FlushAsync();
                    stream.Position = 0;
                    await _licensePool.AddLicenseAsync(stream, license.Item2);
                }
            }
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
